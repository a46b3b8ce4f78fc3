/*
 * A MonoBehaviour with a render texture, a material and an inspector "Generate" command.
 */
using UnityEngine;

public class IconGenerator : MonoBehaviour {
    public RenderTexture renderTexture;
    Material edgeDetectMaterial;

    [ContextMenu("Generate")]
    public void Generate() {

    }

}
