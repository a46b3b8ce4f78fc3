/// <summary>
/// Pairs an entity id with an integer of flags, which start at zero when no flags are given.
/// </summary>
public class EntityFilter {

        public EntityId entityId;
        public int flags;

        public EntityFilter(EntityId id) {
                entityId = id;
                flags = 0;
        }
        public EntityFilter(EntityId id, int flags) {
                entityId = id;
                this.flags = flags;
        }
}
