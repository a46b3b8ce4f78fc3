/// <summary>
/// The pooled inventory cell Menu hands out; it can also show a linked natural resource.
/// </summary>
public class PlayerInventoryGridItem : PlayerInventoryItem
{
    public void LoadNaturalResource(NaturalResource resource, int resourceCount)
    {
        displayedSlot = null;
        showCount = true;
        loadedEntity = EntityId.FromNaturalResource(resource);
        count = resourceCount;
        itemTooltipStyle = ItemTooltipStyle.NaturalResource;
        SetSprite(IconManager.SpriteForNaturalResource(resource));
        if (null != textMeshProLabel)
        {
            TextDisplay.SetLocalizedNumber(textMeshProLabel, resourceCount);
        }
    }
}
