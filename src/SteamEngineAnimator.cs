/*
 * Rotates the wheel by progress times 360 degrees about local x with a fixed 90-degree y, and
 * records the piston's start position.
 */
using UnityEngine;

public class SteamEngineAnimator : EntityAnimator {

        public Transform wheel;
        public Transform piston;

        public Vector3 p1;

        protected void Awake() {
                p1 = piston.transform.localPosition;
        }

        protected override void UpdateDisplay() {
                wheel.transform.localRotation = Quaternion.Euler(progress * 360.0f, 90.0f, 0.0f);
        }
}
