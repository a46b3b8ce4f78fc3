/*
 * Shows a worker's visuals: skin, shirt, a hair mesh that can be swapped, and a carried item.
 * UpdateCustomization applies the look of the linked PersonAgent.
 */
using UnityEngine;

public class Person : EntityComponent
{
    [System.NonSerialized] public PhysicalItemRender carriedItem;
    public MeshRenderer skinRenderer;
    public MeshRenderer shirtRenderer;
    public Transform hairTransformRoot;

    [System.NonSerialized] private MeshRenderer hairRenderer;

    public void SetHairModel(WorkerHairStyle style)
    {
        if(null != hairRenderer)
        {
            // The entity's outlines are cleared before the old hair is destroyed, and the emptied
            // list makes the next SetToColor rebuild them.
            OutlineManager.ClearOutlines(worldEntity);
            hairRenderer.transform.SetParent(null);
            GameObject.Destroy(hairRenderer.gameObject);
        }

        // Style 1 maps to prefab 0. Clamping sends any value outside the range to the first or
        // last prefab.
        int modelIndex = (int)style - 1;
        modelIndex = Mathf.Clamp(modelIndex, 0, PrefabManager.Instance.hairPrefabs.Count - 1);
        var newHair = GameObject.Instantiate(PrefabManager.Instance.hairPrefabs[modelIndex], hairTransformRoot);
        hairRenderer = newHair.GetComponent<MeshRenderer>();
    }

    public void UpdateCustomization()
    {
        PersonAgent pa = (PersonAgent)worldEntity;
        MaterialManager.Instance.AssignWorkerSkin(skinRenderer, pa.skin);
        SetHairModel(pa.hairStyle);
        // The hair color is applied after SetHairModel, because that call replaces hairRenderer.
        MaterialManager.Instance.AssignHairColor(hairRenderer, pa.hairColor);
        MaterialManager.Instance.AssignWorkerShirt(shirtRenderer, pa.shirt);
    }
}
