/*
 * Stores every setting as a key of one JObject, named after the property, loaded from a JSON file
 * and rewritten whole on each set. Getters and setters go through Get and Set, which use
 * CallerMemberName to turn the property name into the key. Both lock the JObject, so reads, writes
 * and file saves don't interleave. Instance gives one shared, lazily created object under the
 * local application data folder; the public constructor accepts any other path.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SettingsLib
{
    /// <summary>
    /// Settings kept in a JSON file, read at start and written on each change.
    /// </summary>
    public sealed class Settings : ISettings
    {
        /// <summary>
        /// ExecutionAndPublication makes sure only one Settings is created, even when several
        /// threads ask at once.
        /// </summary>
        private static readonly Lazy<Settings> _lazy = new Lazy<Settings>(() => new Settings(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CynoLia", "settings.json")), LazyThreadSafetyMode.ExecutionAndPublication);
        private readonly string _path;
        private readonly JObject _values;

        public static ISettings Instance { get { return _lazy.Value; } }

        public Settings(string path)
        {
            _path = path;
            // A missing file starts empty; a file that isn't valid JSON makes JObject.Parse throw,
            // here and so from Instance.
            _values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        public bool NotificationHubRegistering { get => Get<bool>(); set => Set(value); }
        public string AppVersion { get => Get<string>(); set => Set(value); }
        public string AppBuild { get => Get<string>(); set => Set(value); }
        public string AccessToken { get => Get<string>(); set => Set(value); }
        public string RefreshToken { get => Get<string>(); set => Set(value); }
        public bool IsProvisioned { get => Get<bool>(); set => Set(value); }
        public string LatestMessage { get => Get<string>(); set => Set(value); }
        public DateTime? LatestMessageServerTime { get => Get<DateTime?>(); set => Set(value); }
        public string BannerUri { get => Get<string>(); set => Set(value); }
        public string PhoneNumber { get => Get<string>(); set => Set(value); }
        public string PhoneNumberPrefix { get => Get<string>(); set => Set(value); }
        public string PhoneNumberCountryName { get => Get<string>(); set => Set(value); }
        public string PhoneNumberProvisioned { get => Get<string>(); set => Set(value); }
        public string PublicAndPrivateKeys { get => Get<string>(); set => Set(value); }
        public bool IsOtpRequested { get => Get<bool>(); set => Set(value); }
        public bool IsOpen { get => Get<bool>(); set => Set(value); }
        public string DeviceHandle { get => Get<string>(); set => Set(value); }
        public string NotificationPlatform { get => Get<string>(); set => Set(value); }

        public string DeviceId
        {
            get
            {
                // The lock is reentrant, so Get and Set can take it again inside; holding it
                // across both keeps two threads from making two different ids.
                lock (_values)
                {
                    var deviceId = Get<string>();
                    // The new GUID is stored under the key DeviceId, because CallerMemberName
                    // gives the enclosing property name.
                    if (string.IsNullOrEmpty(deviceId))
                        Set(deviceId = Guid.NewGuid().ToString());
                    return deviceId;
                }
            }
        }

        private T Get<T>([CallerMemberName] string key = null)
        {
            // A missing key gives default(T): null for strings and DateTime?, false for bools.
            lock (_values)
                return _values.TryGetValue(key, out var value) ? value.ToObject<T>() : default(T);
        }

        private void Set<T>(T value, [CallerMemberName] string key = null)
        {
            lock (_values)
            {
                // Null is stored as an explicit JSON null, not by removing the key.
                _values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                // The folder is created on every write, so the first save also works on a fresh
                // install.
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, _values.ToString());
            }
        }
    }
}
