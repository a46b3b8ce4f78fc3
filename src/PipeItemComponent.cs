using UnityEngine;

/// <summary>
/// The scene object of an item travelling in a pipe; the item is drawn by spriteRender.
/// </summary>
public class PipeItemComponent : EntityComponent
{
    public SpriteRenderer spriteRender;
}
