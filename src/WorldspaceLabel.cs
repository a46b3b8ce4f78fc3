/*
 * Shows a structure's text label floating above it. Show fills in and activates the label only for
 * a Structure that implements ILabelStructure and has a label; for anything else it does nothing.
 * The UpdateDisplay override only positions the label one unit above the followed point, with no
 * scaling or fading.
 */
using TMPro;
using UnityEngine.Rendering;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class WorldspaceLabel : WorldspaceAlert
{
    public GameObject header;
    public GameObject textContainer;
    public LayoutElement labelLayoutElement;
    public Text headerText;
    public Text labelText;
    public RectTransform anchor;
    float anchorHeight;
    public void Show(WorldEntity e)
    {
        Structure s = (e as Structure);
        if (s != null)
        {
            if (e is  ILabelStructure l && l.TryGetLabel(out PropertyItem<string> textProperty))
            {
             

                gameObject.SetActive(true);
                LoadFollowStateFromEntity(s);
                labelText.text = textProperty.value;

                // Sign posts get a narrow, centered label with no header; every other structure
                // shows its title as a header, with a wider, left-aligned label placed higher.
                if(s.type == StructureType.SignPost)
                {
                    header.SetActive(false);
                    labelText.alignment = TextAnchor.MiddleCenter;
                    labelLayoutElement.preferredWidth = 120;
                    anchorHeight = 10;

                }
                else
                {
                    headerText.text = e.Title();
                    header.SetActive(true);
                    labelText.alignment = TextAnchor.MiddleLeft;
                    labelLayoutElement.preferredWidth = 250;
                    anchorHeight = 20;
                }
                anchor.anchoredPosition = new Vector2(0, anchorHeight);
                // The label is positioned at once, so it does not show at a stale position before
                // its next Update.
                UpdateDisplay();
            }
        }
    }
    public void Hide()
    {
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Replaces the base behavior entirely: worldspaceOffset, scaling and alpha are ignored, and
    /// only the anchored position is set.
    /// </summary>
    public override void UpdateDisplay()
    {
        Vector3 worldPos;
        if (null != followTransform)
        {
            worldPos = followTransform.position;
        }
        else
        {
            worldPos = followVector;
        }

        var screenPos = Menu.GetScreenPosition(worldPos + new Vector3(0,1,0));
        rectTransform.anchoredPosition = new Vector2(screenPos.x, screenPos.y);
    }
}
