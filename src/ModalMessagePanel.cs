/*
 * Shows a modal message with an optional set of buttons built from ButtonFunction entries. Each
 * button does one of three things: hides this panel and runs a menu function through the basic
 * menu, calls its own delegate, or just hides the panel. With no entries the button grid is
 * hidden.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModalMessagePanel : MenuPanel
{
    public TextMeshProUGUI messageLabel;
    public GridLayoutGroup buttonGrid;

    public Menu.OnSelected onSelectedDelegate;

    public void ShowMessage(string text)
    {
        // Null is passed as the params array itself, which takes the no-buttons branch.
        ShowMessage(text, null);
    }

    public void ShowMessage(string text, params ButtonFunction[] buttonFunctions)
    {
        Show();

        messageLabel.text = text;

        if (buttonFunctions == null)
        {
            buttonGrid.gameObject.SetActive(false);
        }
        else
        {
            buttonGrid.gameObject.SetActive(true);
            // Buttons from a previous message are removed before new ones are added.
            Menu.ClearGrid(buttonGrid);

            foreach (var bf in buttonFunctions)
            {
                var newButton = Instantiate(Menu.Instance.basicMenu.listItemPrefab, buttonGrid.transform);
                var newButtonScript = newButton.GetComponent<BasicMenuListItem>();

                newButtonScript.label.text = bf.label;

                // script-defined actions
                if (bf.linkedFunction != MenuFunction.None)
                {
                    newButtonScript.linkedFunction = bf.linkedFunction;
                    newButtonScript.onSelectedDelegate = DismissAndRunFunction;
                }
                else if (bf.onSelectedDelegate != null)
                {
                    // A custom delegate is assigned as given, so the panel stays open unless that
                    // delegate hides it.
                    newButtonScript.onSelectedDelegate = bf.onSelectedDelegate;
                }
                else
                {
                    newButtonScript.onSelectedDelegate += Dismiss;
                }
            }
        }
    }

    void DismissAndRunFunction(InteractiveMenuElement sender)
    {
        // Only BasicMenuListItem senders are handled. The panel hides before the basic menu runs
        // the linked function.
        if (sender is BasicMenuListItem basicMenuListItem)
        {
            Hide();
            Menu.Instance.basicMenu.OnSelectedItemElement(sender);
        }
    }

    void Dismiss(InteractiveMenuElement sender)
    {
        Hide();
    }

    public void ShowOKMessage(string message, MenuFunction buttonFunction)
    {
        var buttonFunctions = new ButtonFunction[]
        {
            new ButtonFunction(TextDisplay.Text("OK"), buttonFunction)
        };
        ShowMessage(message, buttonFunctions);
    }

    public void ShowOKMessage(string message, InteractiveMenuElement.InteractiveMenuDelegate customDelegate)
    {
        var buttonFunctions = new ButtonFunction[]
        {
            new ButtonFunction(TextDisplay.Text("OK"), customDelegate)
        };
        ShowMessage(message, buttonFunctions);
    }

    public override MenuClassification IsModal()
    {
        // Always classified as a modal overlay.
        return MenuClassification.ModalOverlay;
    }

    public void ShowConfirmMessage()
    {
    }
}
