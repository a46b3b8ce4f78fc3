// Stand-in for Facepunch.Steamworks' SteamClient: no Steam client runs here, so Init throws as the real one does then and IsValid stays false.
using System;

namespace Steamworks
{
    public static class SteamClient
    {
        public static bool IsValid { get; private set; }

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            throw new Exception("SteamApi_Init returned false for app " + appid + ": Steam isn't running");
        }
    }
}
