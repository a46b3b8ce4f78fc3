/// <summary>
/// Holds at most one child entity for a parent and reports changes through onChildModified, passing
/// true on attach and false on detach. AddChild ignores re-adding the current child; otherwise it
/// detaches the old child with a false callback before attaching the new one with a true callback.
/// RemoveChild acts only when given the current child. RemoveChild and Clear call back only when
/// notifyChild is true and a callback is set.
/// </summary>
public class EntityLink<T, U> where T : WorldEntity where U : WorldEntity {

        public delegate void OnChildModified(U modifiedChild, bool nextState);
        public OnChildModified onChildModified;

        public T parent { get; private set; }
        public U child { get; private set; }

        public EntityLink(T parent) {
                this.parent = parent;
        }

        public bool IsLinked() {
                return child != null;
        }

        public void AddChild(U childToAdd) {
                if (child != null) {
                        if (childToAdd == child) {
                                return;
                        }
                        RemoveChild(child, true);
                }
                child = childToAdd;
                if (onChildModified != null) {
                        onChildModified(childToAdd, true);
                }
        }

        public void RemoveChild(U childToRemove, bool notifyChild) {
                if (childToRemove == child) {
                        child = null;
                        if (notifyChild && onChildModified != null) {
                                onChildModified(childToRemove, false);
                        }
                }
        }

        public void Clear(bool notifyChild) {
                U previousChild = child;
                child = null;
                if (notifyChild && previousChild != null && (onChildModified != null)) {
                        onChildModified(previousChild, false);
                }
        }
}
