// Stand-in for cakeslice's Outline component: holds the outline settings that the outline effect would draw with (no drawing here).
using UnityEngine;

namespace cakeslice
{
    public class Outline : MonoBehaviour
    {
        /// <summary>Index into the effect's outline colors.</summary>
        public int color;

        public bool eraseRenderer;

        /// <summary>Set by the game on outlines of pooled standalone objects.</summary>
        public bool isTempStandalone;
    }
}
