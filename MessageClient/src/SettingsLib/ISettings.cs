/*
 * Declares the persisted app state shared by services and pages: version info, device id, auth
 * tokens, provisioning and phone-number fields, the latest message, keys and push registration
 * data.
 */
using System;

namespace SettingsLib
{
    /// <summary>
    /// The app's persisted settings.
    /// </summary>
    public interface ISettings
    {
        bool NotificationHubRegistering { get; set; }
        string AppVersion { get; set; }
        string AppBuild { get; set; }
        /// <summary>Made once on first use and kept.</summary>
        string DeviceId { get; }
        string AccessToken { get; set; }
        string RefreshToken { get; set; }
        /// <summary>
        /// RootPage uses this flag to choose between the message page and the provisioning page,
        /// and to choose the menu items.
        /// </summary>
        bool IsProvisioned { get; set; }
        string LatestMessage { get; set; }
        /// <summary>
        /// Null when no time is stored.
        /// </summary>
        DateTime? LatestMessageServerTime { get; set; }
        string BannerUri { get; set; }
        string PhoneNumber { get; set; }
        string PhoneNumberPrefix { get; set; }
        string PhoneNumberCountryName { get; set; }
        string PhoneNumberProvisioned { get; set; }
        string PublicAndPrivateKeys { get; set; }
        bool IsOtpRequested { get; set; }
        bool IsOpen { get; set; }
        string DeviceHandle { get; set; }
        string NotificationPlatform { get; set; }
    }
}
