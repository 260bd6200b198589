// Stand-in for the XNA Framework 3.1 gamer services (Microsoft.Xna.Framework.GamerServices):
// sign-in, presence, the Guide and the marketplace. XNA and Xbox LIVE are not served and do not
// run here. Pad One has one signed-in gamer named after the user's login; the others have none.
// The game is in trial mode (unpaid); only a test's own call may set SimulateTrialMode to false.
// The marketplace buys nothing. The storage device selector chooses the one device at once.
using System;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPresenceMode { None, AtMenu, Score, WatchingCredits }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public static class Guide
    {
        public static bool SimulateTrialMode { get; set; } = true;
        public static bool IsTrialMode { get { return SimulateTrialMode; } }
        public static bool IsVisible { get { return false; } }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.Out.WriteLine("[guide] marketplace");
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            DeviceSelection result = new DeviceSelection(state);
            if (callback != null)
                callback(result);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return new StorageDevice();
        }

        class DeviceSelection : IAsyncResult
        {
            public DeviceSelection(object state) { AsyncState = state; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class GamerProfile
    {
        readonly Texture2D picture = new Texture2D(null, 64, 64);
        public Texture2D GamerPicture { get { return picture; } }
    }

    public class GamerPresence
    {
        GamerPresenceMode mode;

        public GamerPresenceMode PresenceMode
        {
            get { return mode; }
            set
            {
                mode = value;
                Console.Out.WriteLine("[presence] " + value);
            }
        }

        public int PresenceValue { get; set; }
    }

    public class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();
        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }
        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        readonly GamerPrivileges privileges = new GamerPrivileges();
        readonly GamerProfile profile = new GamerProfile();
        readonly GamerPresence presence = new GamerPresence();

        internal SignedInGamer(string gamertag) { Gamertag = gamertag; }

        public GamerPrivileges Privileges { get { return privileges; } }
        public GamerPresence Presence { get { return presence; } }
        public GamerProfile GetProfile() { return profile; }
    }

    public class SignedInGamerCollection
    {
        readonly SignedInGamer one = new SignedInGamer(Environment.UserName);
        public SignedInGamer this[PlayerIndex index] { get { return index == PlayerIndex.One ? one : null; } }
    }
}
