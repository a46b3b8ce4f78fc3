/*
 * Runs the home menu panel: Awake sets the version labels and wires the buttons to their handlers,
 * and each Show decides which optional regions are visible. A collapsible group of outside-link
 * buttons appears only on Steam or standalone platforms, and its collapsed state is kept in
 * PlayerPrefs by whether a key exists, not by its value.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HomePanel : MenuPanel
{
	public Text versionNotesLabel;
	public TextMeshProUGUI versionNewLabel;
	
	public GameObject offlineModeRegion;

	public InteractiveMenuElement versionNotesButton, discordButton, ftIdleButton, ft2Button, miscPanelCollapseButton;

	public RectTransform miscPanelTransform;
	public Image panelCollapseImage;

	public void Awake()
	{
		versionNotesLabel.text = string.Format("{0} {1}", TextDisplay.Text("CurrentVersion"), ChangeNotes.VersionString);
		versionNewLabel.text = TextDisplay.Text("MessageNew");
		versionNewLabel.enabled = false;
		versionNotesButton.onSelectedDelegate = OnVersionNotesPressed;
		discordButton.onSelectedDelegate = OnDiscordButtonPressed;
		ftIdleButton.onSelectedDelegate = OnFTIdleButtonPressed;
		ft2Button.onSelectedDelegate = OnFT2ButtonPressed;
		miscPanelCollapseButton.onSelectedDelegate = OnMiscCollapsePressed;
	}

	public override void Show ()
	{
		base.Show ();

		if (Platform.Instance is PlatformSteam || Platform.Instance is PlatformStandalone)
		{
			miscPanelTransform.gameObject.SetActive(true);
			SetMiscPanelCollapseState(PlayerPrefs.HasKey("CollapseHomePageMiscButtons"));
		}
		else
		{
			miscPanelTransform.gameObject.SetActive(false);
		}

		// The new-version marker appears only when the stored version float is lower than the
		// current one; the current version is then stored, so the marker shows on the first Show
		// after an update and not on later ones.
		if (PlayerPrefs.HasKey("LastLaunchedVersion"))
		{
			float lastVersion = PlayerPrefs.GetFloat("LastLaunchedVersion");
			if (ChangeNotes.GameVersionFloat > lastVersion)
			{
				versionNewLabel.enabled = true;
			}
		}
		PlayerPrefs.SetFloat("LastLaunchedVersion", ChangeNotes.GameVersionFloat);

		offlineModeRegion.SetActive(Platform.isOfflineMode);
	}

	public void OnSteamButtonPressed()
	{
		Application.OpenURL("https://store.steampowered.com/app/YOUR_STEAM_APP_ID");
	}

	public void OnMiscCollapsePressed(InteractiveMenuElement sender)
	{
		bool collapseState = PlayerPrefs.HasKey("CollapseHomePageMiscButtons");

		SetMiscPanelCollapseState(!collapseState);
	}

	/// <summary>
	/// Collapsing hides the three link buttons, stores the key, shows the up caret and shrinks the
	/// panel to 38; expanding deletes the key and restores 320 with the down caret.
	/// </summary>
	public void SetMiscPanelCollapseState(bool nextState)
	{
		ftIdleButton.gameObject.SetActive(!nextState);
		ft2Button.gameObject.SetActive(!nextState);
		discordButton.gameObject.SetActive(!nextState);

		if (nextState)
		{
			PlayerPrefs.SetInt("CollapseHomePageMiscButtons", 1);

			panelCollapseImage.sprite = IconManager.Instance.caratUp;

			miscPanelTransform.SetHeight(38);
		}
		else
		{
			PlayerPrefs.DeleteKey("CollapseHomePageMiscButtons");

			panelCollapseImage.sprite = IconManager.Instance.caratDown;

			miscPanelTransform.SetHeight(320);
		}
	}

	public void OnFTIdleButtonPressed(InteractiveMenuElement sender)
	{
		string url = "https://store.steampowered.com/app/YOUR_IDLE_GAME_APP_ID/Factory_Town_Idle/?utm_source=ft";

		// On the Steam platform the page is opened through PlatformSteam.OpenGamePageURL,
		// elsewhere through Application.OpenURL.
		PlatformSteam steam = Platform.Instance as PlatformSteam;
		if (steam != null)
		{
			steam.OpenGamePageURL(url);
		}
		else
		{
			Application.OpenURL(url);
		}
	}

	public void OnFT2ButtonPressed(InteractiveMenuElement sender)
	{
		string url = "https://store.steampowered.com/app/YOUR_SEQUEL_APP_ID/Factory_Town_2_Paradise/?utm_source=ft";

		PlatformSteam steam = Platform.Instance as PlatformSteam;
		if (steam != null)
		{
			steam.OpenGamePageURL(url);
		}
		else
		{
			Application.OpenURL(url);
		}
	}

	public void OnDiscordButtonPressed(InteractiveMenuElement sender)
	{
		Application.OpenURL("https://discord.gg/YOUR_INVITE_CODE");
	}

	public void OnVersionNotesPressed(InteractiveMenuElement sender)
	{
		// The marker stays hidden on later Shows because Show has already stored the current
		// version.
		versionNewLabel.enabled = false;
		Application.OpenURL("https://store.steampowered.com/news/?appids=YOUR_STEAM_APP_ID");
	}

	public void OnMiscButtonPressed()
	{
	}

	/// <summary>
	/// Hides this panel and the basic menu before showing the credits panel.
	/// </summary>
	public void OnCreditsButtonPressed()
	{
		Hide();
		Menu.Instance.basicMenu.Hide();
		Menu.Instance.creditsPanel.Show();
	}
}
