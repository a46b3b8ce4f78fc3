/*
 * The victory screen. Show pins the panel, sets the upper-cased victory text, resets both
 * animations, hides the confirm button and blurs the camera. Update then runs two phases in
 * sequence: a 0.3-second text fade and scale, followed by a 1-second confirm-button fade. The
 * panel cannot be dismissed. Pressing the button routes either to the campaign victory options or
 * to the campaign map. Hide clears the camera blur.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Globalization;

public class VictoryPanel : MenuPanel
{
    public TextMeshProUGUI victoryText;
    public GameObject confirmButtonRegion;
    public Image coverImage;

    public bool isAnimatingIn;
    public float appearAnimation;

    public bool isAnimatingButton;
    public float buttonAppearAnimation;

    public CanvasGroup parentCanvasGroup;
    public CanvasGroup buttonCanvasGroup;

    public Selectable confirmButton;

    protected void Awake()
    {
        blocksWorldCursor = true;
    }

    protected void Update()
    {
        if(isAnimatingIn)
        {
            float timeToAppear = 0.3f;  // time for text animation
            if (GameUtility.ModifyNormalizedProgress( ref appearAnimation, timeToAppear ))
            {
                isAnimatingIn = false;
                isAnimatingButton = true;
            }
            UpdateDisplay();
        }
        else if(isAnimatingButton)
        {
            confirmButtonRegion.SetActive(true);
            float timeToAppear = 1f;  // time for confirm button animation
            if (GameUtility.ModifyNormalizedProgress( ref buttonAppearAnimation, timeToAppear ))
            {
                isAnimatingButton = false;
            }

            // With directional navigation, focus is set on the confirm button each frame of the
            // button phase.
            if( c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation )
                c.SetSelectedMenuElement(confirmButton.gameObject);

            UpdateDisplay();
        }
    }

    void UpdateDisplay()
    {
        // The panel alpha runs four times faster than the text, so at appearAnimation 0.25 it is
        // already 1. Meanwhile the text scales from half size to full size along a smoothstep, and
        // the cover image fades out.
        parentCanvasGroup.alpha = appearAnimation * 4f;
        
        float ease = Mathf.SmoothStep( 0, 1f, appearAnimation );
        float scale = Mathf.Lerp( 0.5f, 1f, ease );
        victoryText.transform.localScale = new Vector3(scale, scale, scale);
        victoryText.alpha = appearAnimation;
        coverImage.color = new Color(1f, 1f, 1f, 1f - appearAnimation);
        // The button stays invisible for the first half of its phase, then fades in: 0.75 gives
        // alpha 0.5.
        buttonCanvasGroup.alpha = Mathf.Clamp01((buttonAppearAnimation - 0.5f) * 2f);
    }

    public override void Hide()
    {
        CameraManager.Instance.forceBlurry = false;
        base.Hide();
    }

    public override void Show()
    {
        SetPinnedState(true);

        // always use the current UI culture when the string is displayed, even though this 
        // will ultimately messup screenshots when they are republished.
        victoryText.text = TextDisplay.Text("Victory").ToUpper(CultureInfo.CurrentUICulture);
        victoryText.enabled = true;

        isAnimatingIn = true;
        appearAnimation = 0f;

        isAnimatingButton = false;
        buttonAppearAnimation = 0f;
        confirmButtonRegion.SetActive(false);

        UpdateDisplay();

        CameraManager.Instance.forceBlurry = true;
        

        base.Show();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusivePermanent;
    }

    public void OnButtonPressed()
    {
        victoryText.enabled = false;
        confirmButtonRegion.SetActive(false);

        // A positive campaignNum opens the campaign victory options; otherwise play returns to the
        // campaign map.
        if (MenuPanel.gm.campaignNum > 0)
        {
            Menu.Instance.basicMenu.ShowMenu(MenuFunction.CampaignVictoryOptions);
        }
        else
        {
            MenuPanel.gm.ContinueCampaignMap();
        }
    }

    public override bool TryDismiss()
    {
        // don't allow unpin
        return false;
    }
}
