/*
 * A list button bound to one action entity: LoadAction sets its icon and, when the entity maps to
 * a player action, the hotkey action. Hovering shows the entity's label, followed by a locked note
 * or the bound key text. Clicking passes the entity to the build action panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActionCategoryButton : ListItem
{
	public PlayerActionMode hotkeyAction;

	[System.NonSerialized]
	public bool isTutorialHighlighted;

	public EntityId loadedEntity;

	public void LoadAction(EntityId actionEntity)
	{
		Menu.SetOrHideSprite(iconImage, IconManager.SpriteForEntity(actionEntity));
		loadedEntity = actionEntity;
		// When the entity is not a player action, hotkeyAction keeps whatever value it had before.
		if (actionEntity.TryAsPlayerAction(out var action))
		{
			hotkeyAction = action;
		}
	}

	public override void SetTutorialHighlightState(bool enable)
	{
		base.SetTutorialHighlightState(enable);
		isTutorialHighlighted = enable;
	}

	public override void OnHover()
	{
		base.OnHover();
		if (UnlockManager.GetAvailability(loadedEntity) == BuildObjectAvailability.LockedByRequirements)
		{
			Menu.Instance.ShowTooltip(TextDisplay.GetLabel(loadedEntity) + " (" + TextDisplay.Text("Locked") + ")");
		}
		else if (hotkeyAction != 0 && CustomCursor.Instance.userInput.IsMapped(hotkeyAction))
		{
			Menu.Instance.ShowTooltip(TextDisplay.GetLabel(loadedEntity) + " (" + CustomCursor.Instance.userInput.TextForBinding(hotkeyAction) + ")");
		}
		else
		{
			Menu.Instance.ShowTooltip(TextDisplay.GetLabel(loadedEntity));
		}
	}

	public override void OnClick()
	{
		Menu.Instance.buildActionPanel.OnActionPressed(loadedEntity);
		// After a pause or unpause the panel's pause icon is refreshed and OnHover reruns to
		// rebuild the tooltip.
		if (hotkeyAction == PlayerActionMode.Pause || hotkeyAction == PlayerActionMode.Unpause)
		{
			Menu.Instance.buildActionPanel.UpdatePauseIcon();
			OnHover();
		}
	}
}
