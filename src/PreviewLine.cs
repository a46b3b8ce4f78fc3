/*
 * Sets up a LineRenderer for several preview looks through static helpers. Each helper sets width,
 * texture mode, facing and transform placement, then takes a material from MaterialManager. SetArc
 * calls FormatArc and then fills the positions with a raised curve between two points.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

public class PreviewLine : MonoBehaviour
{
    public LineRenderer lineRenderer;

    public static void FormatFacingUp(LineRenderer r, bool overlay, bool useArrows)
    {
        r.startWidth = 1f;
        r.endWidth = 1f;
        r.textureMode = LineTextureMode.RepeatPerSegment;
        // Euler(90,0,0) turns the transform's forward axis straight down, so with TransformZ
        // alignment the line lies flat and faces up.
        r.alignment = LineAlignment.TransformZ;

        if (overlay)
        {
            // Overlay lines sit at height 2, above the 0.25 used for the normal look.
            r.transform.SetPositionAndRotation(new Vector3
            {
                x = 0,
                y = 2f
            }, Quaternion.Euler(90, 0, 0));
            
            MaterialManager.SetLineRendererOverlay(r);
        }
        else
        {
            r.transform.SetPositionAndRotation(new Vector3
            {
                x = 0,
                y = 0.25f,
            }, Quaternion.Euler(90, 0, 0));

            if (useArrows)
            {
                MaterialManager.SetLineRendererNormal(r);
            }
            else
            {
                MaterialManager.SetLineRendererNormalNoArrow(r);
            }
        }
    }

    public static void FormatSky(LineRenderer r)
    {
        r.startWidth = 0.5f;
        r.endWidth = 0.5f;
        r.textureMode = LineTextureMode.RepeatPerSegment;
        // View alignment keeps the line turned toward the camera from any angle.
        r.alignment = LineAlignment.View;

        r.transform.SetPositionAndRotation(new Vector3
        {
            x = 0,
            y = 0.25f,
        }, Quaternion.identity);
        
        MaterialManager.SetLineRendererNormal(r);
    }

    public static void FormatArc(LineRenderer r)
    {
        r.startWidth = 0.85f;
        r.endWidth = 0.85f;
        r.textureMode = LineTextureMode.Tile;
        r.alignment = LineAlignment.View;

        r.transform.SetPositionAndRotation(new Vector3
        {
            x = 0,
            y = 0,
        }, Quaternion.identity);

        MaterialManager.SetLineRendererAnimated(r);
    }

    public static void SetArc(LineRenderer r, Vector3 start, Vector3 end, Color color)
    {
        FormatArc(r);
        r.startColor = color;
        r.endColor = color;

        float distance = Vector3.Distance(start, end);
        // Example: points 40 apart give a peak of 4 and ceil(8)=8 vertices, raised to the minimum
        // of 10. Points 200 apart give a peak capped at 6 and 25 vertices.
        float maxHeight = Mathf.Clamp(distance * 0.1f, 1, 6);
        int vertexCount = Mathf.Clamp(Mathf.CeilToInt(distance / 5), 10, 25);
        r.positionCount = vertexCount;

        for (int i = 0; i < vertexCount; i++)
        {
            // t runs from 0 to 1 inclusive, and with at least 10 vertices the divisor is never
            // zero. The sine is zero at both ends, so the curve starts and ends on the two points
            // and peaks midway.
            float t = i / (vertexCount - 1f);
            Vector3 pos = Vector3.Lerp(start, end, t);
            float height = Mathf.Sin(t * Mathf.PI) * maxHeight;
            r.SetPosition(i, pos + new Vector3(0, height, 0));
        }
    }
}
