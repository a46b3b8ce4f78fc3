// Stand-in for Facepunch.Steamworks' SteamUserStats and Steamworks.Data.Achievement: the user's stats and
// achievements live in the Steam client, and none runs here, so every call answers as the client's absence
// makes it: nothing is set or stored (false).
namespace Steamworks
{
    public static class SteamUserStats
    {
        public static bool SetStat(string name, int value) => false;

        public static bool AddStat(string name, int amount = 1) => false;

        public static bool StoreStats() => false;
    }
}

namespace Steamworks.Data
{
    public struct Achievement
    {
        readonly string identifier;

        public Achievement(string name)
        {
            identifier = name;
        }

        /// <summary>Unlocks the achievement and, with apply, stores it; false without a client.</summary>
        public bool Trigger(bool apply = true) => false;
    }
}
