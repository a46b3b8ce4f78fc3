/*
 * Animates a water pump from the inherited progress value. The big wheel turns progress times 360
 * degrees about x. A sine of the same phase rocks the pivot up to 20 degrees and moves the two
 * pistons 0.15 units in opposite directions from the positions recorded in Awake.
 */
using UnityEngine;

public class WaterPumpAnimator : EntityAnimator {

        public Transform bigWheel;
        public Transform pivot;
        public Transform piston1;
        public Transform piston2;

        public Vector3 p1;
        public Vector3 p2;

        protected void Awake() {
                p1 = piston1.transform.localPosition;
                p2 = piston2.transform.localPosition;
        }

        protected override void UpdateDisplay() {
                // Movement for big wheel.
                bigWheel.transform.localRotation = Quaternion.Euler(progress * 360.0f, 0.0f, 0.0f);

                // Movement for pivot / pistons 1 and 2.
                float t = Mathf.Sin(progress * Mathf.PI * 2.0f);
                pivot.transform.localRotation = Quaternion.Euler(t * 20.0f, 0.0f, 0.0f);
                piston1.transform.localPosition = new Vector3(p1.x, p1.y - 0.15f * t, p1.z);
                piston2.transform.localPosition = new Vector3(p2.x, p2.y + 0.15f * t, p2.z);

                // Rotation for piston 1.
                float y = Mathf.Cos(progress * Mathf.PI * 2.0f);
                // The cosine runs a quarter cycle ahead of the sine. For example, progress 0 gives
                // t 0 and y 1, so piston 1 tilts -2 degrees while sitting at its start height.
                piston1.transform.localRotation = Quaternion.Euler(y * -2.0f, 0.0f, 0.0f);
        }
}
