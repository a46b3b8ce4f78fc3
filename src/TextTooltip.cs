/*
 * Positions a tooltip by moving a cursor anchor to a screen point and setting the tooltip's pivot
 * and offset relative to that anchor. The element overload reads the element's screen rect and
 * picks either its top centre or its left or right middle. It converts that point to world space
 * with the main camera, then flips the pivot when the tooltip would leave the screen. The point
 * overload only picks a side.
 */
using UnityEngine;

public class TextTooltip: MonoBehaviour {
    public RectTransform tooltipAnchor;
    public RectTransform cursorAnchor;
    public TMPro.TextMeshProUGUI label; 

    public void SetPosition(RectTransform rt, bool useVertical) {
        var controller_position = rt.position;

        // The canvas scale factor turns the tooltip's rect sizes into screen pixels, so they can
        // be compared with Screen.width and Screen.height.
        var uiScale = Menu.Instance.canvas.scaleFactor;
        var rect = Menu.Instance.GetScreenSpaceRect(rt);
        
        Vector3 targetPos;

        if (useVertical) {
            targetPos = new Vector3(rect.x + (rect.width * 0.5f), rect.y + rect.height, 0);
            var tooltipWidth = tooltipAnchor.rect.width * uiScale;

            // This is positive when a tooltip centred on the target would pass the right edge. For
            // example, target x 1000 with width 200 on a 1080-wide screen gives 20, so the pivot
            // moves to the bottom-right and the tooltip extends leftward.
            var centerOverflow = targetPos.x + (tooltipWidth * 0.5f) - Screen.width;
            var inPortrait = centerOverflow > 0;

            var wPos = StartupManager.Instance.mainCamera.ScreenToWorldPoint(targetPos);

            // The screen point was built with z 0, so the element's own depth replaces it to keep
            // the anchor on the element's plane.
            wPos.z = controller_position.z;

            cursorAnchor.position = wPos;

            if (inPortrait) {
                tooltipAnchor.pivot = new Vector2(1, 0);
            } else {
                tooltipAnchor.pivot = new Vector2(0.5f, 0);
            }

            tooltipAnchor.anchoredPosition = new Vector2(0, 5);
        } else {
            // An element left of world x zero gets its tooltip at its right edge, pivoted on the
            // tooltip's left side.
            if (controller_position.x < 0) {
                targetPos = new Vector3(rect.x + rect.width, rect.y + (rect.height * 0.5f), 0);
                var wPos = StartupManager.Instance.mainCamera.ScreenToWorldPoint(targetPos);

                wPos.z = controller_position.z;

                cursorAnchor.position = wPos;

                tooltipAnchor.pivot = new Vector2(0, 0.5f);
                tooltipAnchor.anchoredPosition = new Vector2(5, 0);
            } else {
                targetPos = new Vector3(rect.x, rect.y + (rect.height * 0.5f), 0);
                var wPos = StartupManager.Instance.mainCamera.ScreenToWorldPoint(targetPos);

                wPos.z = controller_position.z;

                cursorAnchor.position = wPos;

                tooltipAnchor.pivot = new Vector2(1, 0.5f);
                tooltipAnchor.anchoredPosition = new Vector2(-5, 0);
            }
        }

        // check if we overflow out the top or bottom of the screen and realign vertically
        var p = StartupManager.Instance.mainCamera.WorldToScreenPoint(tooltipAnchor.transform.position);

        var height = tooltipAnchor.rect.height * uiScale;

        // The margins are 20 units scaled by the canvas. At scale 2 on a 1920-high screen, target
        // y 1850 and height 200 give 1850 + 100 - 1880 = 70, so the tooltip is pivoted at its top.
        var heightOverflow = (targetPos.y + height * 0.5f) - (Screen.height - 20f * uiScale);
        var heightOverflowLow = (targetPos.y - height * 0.5f) - 20f * uiScale;

        if (heightOverflow > 0) {
            tooltipAnchor.pivot = new Vector2(tooltipAnchor.pivot.x, 1);
            tooltipAnchor.anchoredPosition = new Vector2(tooltipAnchor.anchoredPosition.x, 0);
        } else if ( heightOverflowLow < 0 ) {
            tooltipAnchor.pivot = new Vector2(tooltipAnchor.pivot.x, 0);
            tooltipAnchor.anchoredPosition = new Vector2(tooltipAnchor.anchoredPosition.x, 1);
        }
    }

    public void SetPosition(Vector3 p) {
        cursorAnchor.position = p;

        if (cursorAnchor.anchoredPosition.x < 0) {
            tooltipAnchor.pivot = new Vector2(0f, 0.5f);
            tooltipAnchor.anchoredPosition = new Vector2(5f, 0f);
        } else {
            tooltipAnchor.pivot = new Vector2(1f, 0.5f);
            tooltipAnchor.anchoredPosition = new Vector2(-5f, 0f);
        }
    }
}
