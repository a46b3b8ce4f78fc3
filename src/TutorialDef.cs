/*
 * Groups a tutorial's map, localization key, sprite and file metadata together.
 */
using UnityEngine;

public class TutorialDef
{
	public TutorialMap map;

	public string localizationKey;

	public Sprite sprite;

	public FileMetadata fileMetadata;
}
