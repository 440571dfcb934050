/*
 * Starts the Android host for the Xamarin.Forms app. On creation it checks Google Play Services
 * and records in the shared Settings whether an FCM token already exists. When the services are
 * available, it also registers a high-importance notification channel. It then initializes Forms,
 * stores the package's version name and code in Settings, and loads the App.
 */
using System;
using System.Globalization;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Gms.Common;
using Firebase.Iid;

using SettingsLib;
using Logging = Plugin.Logging.Logging;

namespace CynoLia.Droid
{
    /// <summary>
    /// Declaring orientation and screen-size changes keeps Android from recreating the activity on
    /// rotation, so OnCreate does not run again then.
    /// </summary>
    [Activity(MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Theme = "@style/CustomTheme")]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {
        public static string ChannelId { get; } = "SmsPasscodeChannelId";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Starts as true and is cleared only when Play Services are present and a non-blank
            // token exists; otherwise it stays true.
            Settings.Instance.NotificationHubRegistering = true;
            if (IsPlayServicesAvailable())
            {
                var token = FirebaseInstanceId.Instance.Token;
                Logging.Debug($"Current FCM token: {(String.IsNullOrWhiteSpace(token) ? "none" : "present")}", "OnCreate");
                if (!String.IsNullOrWhiteSpace(token))
                    Settings.Instance.NotificationHubRegistering = false;

                // The channel is created only when Play Services are available.
                CreateNotificationChannel(ChannelId);
            }

            // Forms must be initialized before App is constructed and loaded below.
            global::Xamarin.Forms.Forms.Init(this, bundle);
            using (var packageInfo = PackageManager.GetPackageInfo(PackageName, 0))
            {
                Settings.Instance.AppVersion = packageInfo.VersionName;
                // VersionCode is stored as its decimal string, for example 42 becomes "42".
                Settings.Instance.AppBuild = packageInfo.VersionCode.ToString();
            }
            PreventLinkerFromStrippingCommonLocalizationReferences();
            var app = new App();
            LoadApplication(app);
        }

        void CreateNotificationChannel(string channelId)
        {
            // Notification channels exist only from Android 8.0 (API 26); older versions skip
            // this.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel(channelId, "Default", NotificationImportance.High)
                {
                    Description = $"All notifications from the {Resources.GetString(Resource.String.app_label)} Mobile app"
                };

                (GetSystemService(Android.Content.Context.NotificationService) as NotificationManager)
                    .CreateNotificationChannel(channel);
            }
        }

        bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            // Any non-success code returns false. User-resolvable errors log the library's
            // message, while other errors log a fixed text.
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    Logging.Error(GoogleApiAvailability.Instance.GetErrorString(resultCode), "IsPlayServicesAvailable");
                }
                else
                {
                    Logging.Error("Google Play Services not available", "IsPlayServicesAvailable");
                }
                return false;
            }
            else
            {
                Logging.Debug("Google Play Services available", "IsPlayServicesAvailable");
                return true;
            }
        }

        void PreventLinkerFromStrippingCommonLocalizationReferences()
        {
            // The instance is discarded; only the reference to the type matters.
            new ThaiBuddhistCalendar();
        }

    }
}
