using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the title song at launch and then the background songs in turn, with a quiet pause
/// between songs. Volume follows the master and music preferences.
/// </summary>
public class MusicPlayer : MonoBehaviour
{
	static private MusicPlayer instance;
	public static MusicPlayer Instance { get { return instance; } }

	public AudioSource audioSource;

	public Song titleSong;

	public List<Song> backgroundMusicSongs;

	/// <summary>
	/// Seconds of quiet between two songs.
	/// </summary>
	public float pauseBetweenSongs = 20f;

	public float fadeOutDuration = 3f;

	public MusicPlayerState state;

	Song currentSong;
	int currentIndex = -1;
	float countdown;
	float fade = 1f;

	void Awake()
	{
		instance = this;
		if (audioSource == null)
		{
			audioSource = GetComponent<AudioSource>();
		}
		if (audioSource == null)
		{
			audioSource = gameObject.AddComponent<AudioSource>();
		}
		audioSource.playOnAwake = false;
		audioSource.loop = false;
		if (backgroundMusicSongs == null)
		{
			backgroundMusicSongs = new List<Song>();
		}
		state = MusicPlayerState.Initialized;
	}

	/// <summary>
	/// The title song when there is one, otherwise the first background song.
	/// </summary>
	public void BeginForGameLaunch()
	{
		if (titleSong != null && titleSong.clip != null)
		{
			BeginPlaying(titleSong);
		}
		else
		{
			PlayNext();
		}
	}

	public void BeginPlaying(Song song)
	{
		if (song == null || song.clip == null)
		{
			state = MusicPlayerState.Initialized;
			return;
		}
		currentSong = song;
		int index = backgroundMusicSongs.IndexOf(song);
		if (index >= 0)
		{
			currentIndex = index;
		}
		fade = 1f;
		audioSource.clip = song.clip;
		UpdateVolume();
		audioSource.Play();
		state = MusicPlayerState.Playing;
	}

	/// <summary>
	/// Once a game is entered the title song fades out, and the background songs follow after the
	/// usual pause.
	/// </summary>
	public void TryFadeOutTitleSong()
	{
		if (currentSong != null && currentSong == titleSong && state == MusicPlayerState.Playing)
		{
			state = MusicPlayerState.FadingOut;
		}
	}

	public void Pause()
	{
		if (state == MusicPlayerState.Playing || state == MusicPlayerState.FadingOut)
		{
			audioSource.Pause();
			state = MusicPlayerState.Paused;
		}
	}

	public void Resume()
	{
		if (state == MusicPlayerState.Paused)
		{
			audioSource.UnPause();
			state = MusicPlayerState.Playing;
		}
	}

	/// <summary>
	/// Skips to the next background song that has a clip, wrapping round the list.
	/// </summary>
	public void PlayNext()
	{
		int count = backgroundMusicSongs.Count;
		for (int step = 1; step <= count; step++)
		{
			int index = (currentIndex + step) % count;
			Song song = backgroundMusicSongs[index];
			if (song != null && song.clip != null)
			{
				currentIndex = index;
				BeginPlaying(song);
				return;
			}
		}
		// Nothing to play: stay quiet.
		audioSource.Stop();
		state = MusicPlayerState.Initialized;
	}

	/// <summary>
	/// Restarts the current song, or goes to the one before it when the song has only just begun.
	/// </summary>
	public void Back()
	{
		if (currentSong != null && audioSource.time > 3f)
		{
			BeginPlaying(currentSong);
			return;
		}
		int count = backgroundMusicSongs.Count;
		for (int step = 1; step <= count; step++)
		{
			int index = ((currentIndex - step) % count + count) % count;
			Song song = backgroundMusicSongs[index];
			if (song != null && song.clip != null)
			{
				currentIndex = index;
				BeginPlaying(song);
				return;
			}
		}
	}

	/// <summary>
	/// Master and music volume, the song's own adjustment and the current fade.
	/// </summary>
	public void UpdateVolume()
	{
		float adjustment = currentSong != null ? 1f + currentSong.volumeAdjustment : 1f;
		audioSource.volume = Mathf.Clamp01(Preferences.masterVolume * Preferences.musicVolume * adjustment * fade);
	}

	void Update()
	{
		switch (state)
		{
			case MusicPlayerState.Playing:
				if (!audioSource.isPlaying)
				{
					StartCountdown();
				}
				break;
			case MusicPlayerState.FadingOut:
				fade -= Time.unscaledDeltaTime / Mathf.Max(fadeOutDuration, 0.01f);
				if (fade <= 0f)
				{
					fade = 0f;
					audioSource.Stop();
					StartCountdown();
				}
				UpdateVolume();
				break;
			case MusicPlayerState.CountingDown:
				countdown -= Time.unscaledDeltaTime;
				if (countdown <= 0f)
				{
					PlayNext();
				}
				break;
		}
	}

	void StartCountdown()
	{
		countdown = pauseBetweenSongs;
		state = MusicPlayerState.CountingDown;
	}
}
