using CynoLia.Services;
using Firebase.Iid;
using SettingsLib;
using Xamarin.Forms;
using Logging = Plugin.Logging.Logging;

[assembly: Dependency(typeof(CynoLia.Droid.Services.NotificationRegisterService))]
namespace CynoLia.Droid.Services
{
    public class NotificationRegisterService : INotificationRegisterService
    {
        /// <summary>
        /// Takes the Firebase token as the device handle; a provisioned phone sends it to the web service.
        /// </summary>
        public async void Register(ISettings settings)
        {
            // The token can be null before Firebase issues one; Provision keeps looping while
            // DeviceHandle is empty.
            settings.DeviceHandle = FirebaseInstanceId.Instance.Token;
            settings.NotificationPlatform = "fcm";
            // Clearing this flag ends the polling in WaitRegisteredOnHubAsync.
            settings.NotificationHubRegistering = false;
            // An unprovisioned device has no access token, so the server is only told about the
            // new handle after provisioning.
            if (settings.IsProvisioned)
            {
                var updated = await new MessagesClient(settings: settings).UpdateHandleAsync(settings.DeviceHandle);
                Logging.Debug($"Device handle {(updated ? "updated" : "not updated")}", nameof(Register));
            }
        }
    }
}
