// Stand-in for Galaxy.Api's GalaxyInstance and peer interfaces: no GOG Galaxy client runs here, so Init and every call fail with GalaxyInstance.Error.
using System;

namespace Galaxy.Api
{
    public static class GalaxyInstance
    {
        public class Error : Exception
        {
            public Error(string message) : base(message)
            {
            }
        }

        private static Error NoPeer() => new Error("Galaxy peer is not initialized");

        /// <summary>
        /// Always throws, whatever the parameters, unlike the SDK's Init, which starts the peer
        /// when a Galaxy client is running.
        /// </summary>
        public static void Init(InitParams initParams)
        {
            throw new Error("Galaxy peer could not be started for client " + initParams.clientID + ": no GOG Galaxy client is running");
        }

        /// <summary>Listeners register with the peer.</summary>
        internal static void RegisterListener(GalaxyListener listener) => throw NoPeer();

        /// <summary>
        /// Throws even after Init. The SDK returns a working interface once Init has succeeded.
        /// </summary>
        public static IUser User() => throw NoPeer();

        public static IApps Apps() => throw NoPeer();

        public static IStorage Storage() => throw NoPeer();

        public static IStats Stats() => throw NoPeer();

        /// <summary>Delivers the peer's pending callbacks to listeners; without a peer none are ever pending.</summary>
        public static void ProcessData()
        {
        }

        /// <summary>Stops the peer; none was started.</summary>
        public static void Shutdown(bool unloadModule)
        {
        }
    }

    public class InitParams
    {
        public readonly string clientID;
        public readonly string clientSecret;

        public InitParams(string clientID, string clientSecret)
        {
            this.clientID = clientID;
            this.clientSecret = clientSecret;
        }
    }

    public class GalaxyID
    {
        private readonly ulong id;

        public GalaxyID(ulong id)
        {
            this.id = id;
        }

        public ulong ToUint64() => id;

        public override string ToString() => id.ToString();
    }

    public interface IUser
    {
        void SignInGalaxy();
        void SignOut();
        bool SignedIn();
        bool IsLoggedOn();
        GalaxyID GetGalaxyID();
    }

    public interface IApps
    {
        string GetCurrentGameLanguage(ulong productID);
    }

    public interface IStorage
    {
        void FileWrite(string fileName, byte[] data, uint dataSize);
        uint FileRead(string fileName, byte[] data, uint dataSize);
        void FileDelete(string fileName);
        bool FileExists(string fileName);
        uint GetFileSize(string fileName);
        uint GetFileTimestamp(string fileName);
        uint GetFileCount();
        string GetFileNameByIndex(uint index);
    }

    public interface IStats
    {
        void RequestUserStatsAndAchievements();
        int GetStatInt(string name);
        void SetStatInt(string name, int value);
        void SetAchievement(string name);
        void StoreStatsAndAchievements();
    }
}
