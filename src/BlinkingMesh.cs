/*
 * Flashes this renderer's material green for about one second of menu time after Show: alpha ramps
 * up, holds at full, fades, and then the object deactivates itself.
 */
using UnityEngine;

public class BlinkingMesh : MonoBehaviour
{
    public MeshRenderer meshRenderer;
    Material attachedMaterial;
    float timer;

    void Awake()
    {
        // Reading .material gives this renderer its own material instance, so the colour changes
        // below do not touch other renderers that share the asset.
        attachedMaterial = meshRenderer.material;
    }

    public void Show()
    {
        timer = 0f;
        gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        timer += TimeManager.deltaMenuTime;

        float alpha = 1f;
        // For example, timer 0.1 gives alpha 0.5, and timer 0.9 gives (1 - 0.9) / 2 = 0.05.
        if (timer < 0.2f)
        {
            alpha = timer * 5f;
        }
        else if (timer > 0.8f)
        {
            alpha = (1f - timer) / 2f;
        }

        attachedMaterial.color = new Color(0f, 1f, 0f, alpha);
        if (timer > 1f)
        {
            gameObject.SetActive(false);
        }
    }
}
