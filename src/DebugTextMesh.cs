/*
 * Counts autoDestroy down in menu time and returns this text mesh to the nav manager's pool when
 * it reaches zero; a value of zero or less means no countdown.
 */
using UnityEngine;

public class DebugTextMesh : MonoBehaviour
{
    public TextMesh textMesh;
    public float autoDestroy;

    private void Update()
    {
        if (autoDestroy > 0f)
        {
            autoDestroy -= TimeManager.deltaMenuTime;
            if (autoDestroy <= 0f)
            {
                autoDestroy = 0f;
                NavManager.Instance.debugTextMeshPool.TryReturnToPool(this);
            }
        }
    }
}
