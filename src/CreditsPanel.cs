/*
 * Shows a credits panel. On creation it fills a text element with a fixed thank-you list. Closing
 * it, by the close button or by back navigation, hides the panel and reopens the welcome menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CreditsPanel : MenuPanel
{
    public Text specialThanksText;

    // Use this for initialization
    void Awake ()
    {
        // Filled once in Awake; specialThanksText must be assigned or this line throws a null
        // reference.
        specialThanksText.text =
            "Special Thanks To: " +
            "Jonas Perrelt, " +
            "Woolly Walrus, " +
            "Venrik, " +
            "RiskyDrum, " +
            "Moo Goo, " +
            "Talpiv, " +
            "CrumbleCake, " +
            "Bennix, " +
            "Lortan, " +
            "Skyrune, " +
            "Qbel, " +
            "Zbel, " +
            "Crooked, " +
            "MarigoldRiver, " +
            "Quarry Guild, " +
            "PvomE, " +
            "Lemvaro, " +
            "XKMelted, " +
            "Hydra2093, " +
            "Brannok, " +
            "falmidorn, " +
            "spoon_kun, " +
            "DuMarrel, " +
            "Qwo, " +
            "Rui Menkolt, " +
            "and all of the beta testers!";
    }
	
	public void OnClosePressed()
    {
        Hide();
        // The panel hides first and the welcome screen shows second, so the basic menu is left as
        // the visible panel.
        Menu.Instance.basicMenu.ShowMenu(MenuFunction.Welcome);
    }

    public override void NavigateBack()
    {
        // Back navigation takes the same path as the close button.
        OnClosePressed();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusivePermanent;
    }
}
