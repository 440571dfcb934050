// Stand-in for Xamarin.Android, Google Play services, Firebase and Xamarin.Forms.Platform.Android (none
// served here): only the members MainActivity and its services call. It stands for a plain phone with
// Play services, a Firebase token and API level O; the package name, version and strings are read
// from the app's own Properties/AndroidManifest.xml and Resources/values/strings.xml.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Android.Runtime
{
    enum Unused { }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes { O = 26 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; } = BuildVersionCodes.O;
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        /// <summary>
        /// Fixed values, 1920 pixels high at density 3, unlike Android, which reports the device's
        /// real display.
        /// </summary>
        public int HeightPixels { get; } = 1920;
        public float Density { get; } = 3;
    }
}

namespace Android.Telephony
{
    /// <summary>
    /// SimCountryIso here comes from the machine's current region, not from a SIM card as on
    /// Android.
    /// </summary>
    public class TelephonyManager
    {
        /// <summary>The SIM's country: this machine's region.</summary>
        public string SimCountryIso => RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLowerInvariant();
    }
}

namespace Android.Views
{
    public class View
    {
        public object WindowToken { get; }
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager
    {
        public bool HideSoftInputFromWindow(object windowToken, int flags) => true;
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";
        public const string TelephonyService = "phone";

        readonly object[] _services = { new NotificationManager(), new Views.InputMethods.InputMethodManager(), new Telephony.TelephonyManager() };

        public Resources Resources => new Resources(GetType().Assembly);

        /// <summary>
        /// An unknown service name gives index -1 and throws, unlike Android's getSystemService,
        /// which returns null for a name it doesn't know.
        /// </summary>
        public object GetSystemService(string name) => _services[Array.IndexOf(new[] { NotificationService, InputMethodService, TelephonyService }, name)];

        internal static XDocument ReadAppFile(string path) => XDocument.Load(Path.Combine(AppContext.BaseDirectory, path));
    }

    public class Resources
    {
        readonly System.Reflection.Assembly _app;

        internal Resources(System.Reflection.Assembly app) { _app = app; }

        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();

        /// <summary>The string of Resources/values/strings.xml whose Resource.String id is given.</summary>
        public string GetString(int id)
        {
            var name = _app.GetTypes().Single(t => t.FullName.EndsWith("Resource+String")).GetFields().Single(f => (int)f.GetValue(null) == id).Name;
            return Context.ReadAppFile("Resources/values/strings.xml").Root.Elements("string").Single(e => (string)e.Attribute("name") == name).Value;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum LaunchMode { SingleTop = 1 }

    public class PackageInfo : IDisposable
    {
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
        public void Dispose() { }
    }

    public class PackageManager
    {
        static readonly XNamespace _android = "http://schemas.android.com/apk/res/android";

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var manifest = Context.ReadAppFile("Properties/AndroidManifest.xml").Root;
            return new PackageInfo { VersionName = (string)manifest.Attribute(_android + "versionName"), VersionCode = (int)manifest.Attribute(_android + "versionCode") };
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public string Theme { get; set; }
    }

    public class Activity : Content.Context
    {
        public PackageManager PackageManager { get; } = new PackageManager();
        public string PackageName => (string)ReadAppFile("Properties/AndroidManifest.xml").Root.Attribute("package");

        /// <summary>Nothing is drawn here, so no view has focus.</summary>
        public Views.View CurrentFocus => null;

        /// <summary>What Android does to start an activity: creates it and calls OnCreate.</summary>
        public static TActivity Launch<TActivity>() where TActivity : Activity, new()
        {
            var activity = new TActivity();
            activity.OnCreate(null);
            return activity;
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
    }

    public enum NotificationImportance { High = 4 }

    public class NotificationChannel
    {
        /// <summary>
        /// Name and importance are ignored and only the id is kept, unlike Android, where the
        /// channel keeps both.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }

        public string Id { get; }
        public string Description { get; set; }
    }

    public class NotificationManager
    {
        static readonly System.Collections.Concurrent.ConcurrentDictionary<string, NotificationChannel> _channels = new System.Collections.Concurrent.ConcurrentDictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel) => _channels[channel.Id] = channel;

        public NotificationChannel GetNotificationChannel(string channelId) => _channels.TryGetValue(channelId, out var channel) ? channel : null;
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always reports success, unlike the real call, which checks the Play services installed
        /// on the device.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Content.Context context) => ConnectionResult.Success;
        public bool IsUserResolvableError(int errorCode) => false;
        public string GetErrorString(int errorCode) => $"Google Play services error {errorCode}";
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>This phone's push token, made once.</summary>
        public string Token { get; } = Guid.NewGuid().ToString("N");
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>The activity the app runs in.</summary>
        public static Android.Content.Context Context { get; private set; }

        public static void Init(Android.Content.Context activity, Bundle bundle)
        {
            Context = activity;
            Device.RuntimePlatform = Device.Android;
            DependencyService.Initialize(activity.GetType().Assembly);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : global::Android.App.Activity
    {
        /// <summary>Sets the application going.</summary>
        protected void LoadApplication(Application application) => application.SendStart();
    }
}
