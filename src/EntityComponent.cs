/*
 * A Unity component paired one-to-one with a WorldEntity: LinkToWorldEntity sets the references on
 * both sides, RemoveLink clears both, and ToString joins the runtime type with the instance id.
 */
using UnityEngine;

[SelectionBase]
public class EntityComponent : MonoBehaviour {

        public WorldEntity worldEntity { get; private set; }

        public virtual void LinkToWorldEntity(WorldEntity entity) {
                worldEntity = entity;
                entity.entityComponent = this;
        }

        public void RemoveLink() {
                worldEntity.entityComponent = null;
                worldEntity = null;
        }

        public override string ToString() {
                return GetType() + "".ToString() + GetInstanceID();
        }
}
