/*
 * Lists input key hints for the current cursor state, as rows of key label and action name, in a
 * background overlay. ShowForSelection fills the rows from the selection and the cursor tool. It
 * shows the panel only when at least one row was added. Every row is created through AddLabelItem.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ContextTipMenu : MenuListPanel
{
	public bool isStale;

	GameActionSet actionSet
	{
		get
		{
			return c.userInput.gameActionSet;
		}
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.BackgroundOverlay;
	}

	void ShowForSelection()
	{
		var selectedEntity = c.selectedWorldEntities.SingleSelectedEntity();

		if ( null != selectedEntity )
		{
			header.headerText.text = selectedEntity.Title();
		}

		// For an item agent at most one targeting action is listed, and the primary one takes
		// precedence.
		if ( selectedEntity is ItemAgent )
		{
			if ( c.primaryAction != null && c.primaryAction.isTargetingAction )
			{
				AddItem( actionSet.PrimaryAction, c.primaryAction.Label() );
			} else if ( c.secondaryAction != null && c.secondaryAction.isTargetingAction )
			{
				AddItem( actionSet.SecondaryAction, c.secondaryAction.Label() );
			}
		}

		if ( c.IsSelectionRotateable() )
		{
			AddItem( actionSet.ObjectRotate );
			AddItem( actionSet.ObjectRotateReverse );
		}

		// Delete is offered for deletable selections under any tool except Move.
		if ( c.cursorTool != CursorTool.Move && c.IsSelectionDeletable() )
		{
			AddItem( actionSet.Delete );
		}

		if ( c.cursorTool == CursorTool.Select && c.selectedWorldEntities.worldEntities.Count > 0 )
		{
			AddItem( actionSet.Help );
		}

		if ( null != listItems && listItems.Count > 0 )
		{
			Show();
		} else {
			Hide();
		}
	}

	public void CalcVisibility()
	{
	}

	public void Minimize()
	{
	}

	public override void Close()
	{
		base.Close();
		Preferences.SetBoolValue( "PrefInterfaceKeyContextCommands", false );
	}

	public void ShowForCurrentCursor()
	{
	}

	public void AddItem( InControl.PlayerAction playerAction )
	{
		AddItem( playerAction, TextDisplay.LabelForGameAction( playerAction.Name ) );
	}

	void AddOverrideItem()
	{
		// Shows Alt plus the primary action key as the shortcut for the remove-block tool.
		AddLabelItem( TextDisplay.Text( "InputBindingAlt" ) + "+" + InputDisplay.RichLabelForAction( actionSet.PrimaryAction ),
			TextDisplay.LabelForCursorTool( CursorTool.RemoveBlock ) );
	}

	void AddCameraControls()
	{
		// The four camera movement keys are joined into one row instead of four.
		var sb = new System.Text.StringBuilder();
		sb.Append( InputDisplay.RichLabelForAction( actionSet.CameraMoveForward ) );
		sb.Append( InputDisplay.RichLabelForAction( actionSet.CameraMoveLeft ) );
		sb.Append( InputDisplay.RichLabelForAction( actionSet.CameraMoveBack ) );
		sb.Append( InputDisplay.RichLabelForAction( actionSet.CameraMoveRight ) );

		AddLabelItem( sb.ToString(), TextDisplay.Text( "PlayerActionCameraMove" ) );

		AddItem( actionSet.CameraLookMode ); 
		AddItem( actionSet.CameraPanMode );
		AddItem( actionSet.TogglePause );
	}

	ContextMenuItem AddItem( InControl.PlayerAction playerAction, string keyText )
	{
		// An action with no bindings adds no row and returns null, so callers must allow for null.
		if ( playerAction.Bindings.Count > 0 )
		{
			var inputLabel = InputDisplay.RichLabelForAction( playerAction );
			return AddLabelItem( inputLabel, keyText );
		}
		return null;
	}

	ContextMenuItem AddLabelItem( string keyText, string valueText )
	{
		// The cast throws if the list's button prefab is not a ContextMenuItem.
		var newItem = (ContextMenuItem)GetListButton();
		newItem.buttonText.text = valueText;
		newItem.inputKeyLabel.text = keyText;

		return newItem;
	}
}
