/*
 * Visual component for a pipe transmitter: connector meshes and two sprites showing direction.
 * When it links to an entity, both sprites get MaterialManager's shared defaultSpriteModified
 * material through sharedMaterial, so no copy of the material is made.
 */
using UnityEngine;

public class PipeItemTransmitter : EntityComponent
{
    public MeshRenderer domeConnector;
    public MeshRenderer circleConnector;
    public MeshRenderer forwardConnector;
    public MeshRenderer rearConnector;
    public SpriteRenderer forwardDirectionalSprite;
    public SpriteRenderer rearDirectionalSprite;

    public override void LinkToWorldEntity(WorldEntity entity)
    {
        base.LinkToWorldEntity(entity);
        forwardDirectionalSprite.sharedMaterial = MaterialManager.Instance.defaultSpriteModified;
        rearDirectionalSprite.sharedMaterial = MaterialManager.Instance.defaultSpriteModified;
    }
}
