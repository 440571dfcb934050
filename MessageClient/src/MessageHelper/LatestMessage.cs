/*
 * Fetches the device's newest message from the web service, decrypts it and caches it in settings.
 * GetLatestMessageAsync posts the app version with the stored access token to a device-specific
 * address and maps the response status to a result. On success it hands the body to
 * ReadMessageAsync. That method unwraps an RSA-encrypted AES key and IV with the device's key
 * pair, decrypts the payload, and writes the text, server time and logo address into settings.
 * Rejected credentials wipe provisioning state through ClearProvisioningInfo.
 */
using CynoLia.Client;
using EncryptionLib;
using Newtonsoft.Json.Linq;
using Plugin.Logging;
using SettingsLib;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using MessageClient;

namespace MessageHelper
{
    public class LatestMessage : MessageClientConstants
    {
        private readonly IHttpClient _client;
        private readonly ISettings _settings;
        private readonly ICrypto _crypto;
        
        /// <summary>
        /// Any dependency not supplied falls back to the shared wrapper, the shared settings or a
        /// new Crypto.
        /// </summary>
        public LatestMessage(IHttpClient httpClient = null, ISettings settings = null, ICrypto crypto = null)
        {
            _client = httpClient ?? HttpClientWrapper.Instance;
            _settings = settings ?? Settings.Instance;
            _crypto = crypto ?? new Crypto();
        }
        /// <summary>
        /// Built on each read, so it follows the current DeviceId.
        /// </summary>
        protected Uri LatestMessageUri => new Uri(string.Format(LatestMessageUrl, _settings.DeviceId));
        protected async Task<string> ReadMessageAsync(HttpResponseMessage httpResponse, bool onlyIfAutoDecrypt = false)
        {
            Logging.Debug("Reading message...");
            var jObject = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());
            // A missing or unparsable AutoDecrypt leaves autodecrypt false.
            bool.TryParse((string)jObject.SelectToken("AutoDecrypt"), out var autodecrypt);
            // Without Ticks, the local current time is stored as the server time.
            var ticks = jObject["Ticks"]?.Value<long>() ?? DateTime.Now.Ticks;
            var logoUrl = jObject["LogoUrl"]?.Value<string>() ?? "";
            var payload = (string)jObject.SelectToken("Payload");
            var key = (string)jObject.SelectToken("Key");
            string plainText;
            try
            {
                // A throw from the RSA step, bad Base64 or AES decryption lands in the catch and
                // becomes the stored message.
                var encodedKeyAndIv = _crypto.RsaDecrypt(key, _settings.PublicAndPrivateKeys);
                var keyAndIv = Convert.FromBase64String(encodedKeyAndIv);
                // With a 48-byte block, the first 32 bytes form the key and the remaining 16 the
                // IV; a shorter block gives a short or empty IV.
                var aesKey = keyAndIv.Take(_KEY_SIZE).ToArray();
                var aesIv = keyAndIv.Skip(_KEY_SIZE).ToArray();
                plainText = _crypto.AesDecrypt(payload, aesKey, aesIv);
                // Line breaks of each style are replaced with Environment.NewLine; a null result
                // stays null.
                plainText = plainText?.Replace("\r\n", Environment.NewLine).Replace("\r", Environment.NewLine).Replace("\n", Environment.NewLine);
                Logging.Debug("Decrypted message");
            }
            catch (Exception ex)
            {
                // The failure text plus the exception message replaces the plain text, so the
                // stored and returned message explains the failure.
                plainText = $"{FAILED_TO_DECRYPT}{Environment.NewLine}{Environment.NewLine}{ex.Message}";
            }
            // Settings are updated even when the result below is withheld.
            _settings.LatestMessage = plainText;
            _settings.LatestMessageServerTime = new DateTime(ticks);
            _settings.BannerUri = logoUrl;
            // With onlyIfAutoDecrypt, a message not flagged AutoDecrypt returns null even though
            // it was already stored.
            return (onlyIfAutoDecrypt && !autodecrypt) ? null : plainText;
        }
        /// <summary>
        /// Resets the tokens, provisioning flag, cached message and phone details so the device
        /// counts as unprovisioned; a settings failure is logged and swallowed.
        /// </summary>
        protected void ClearProvisioningInfo()
        {
            try
            {
                Logging.Debug("Clearing access token");
                _settings.AccessToken = string.Empty;
                _settings.RefreshToken = string.Empty;
                _settings.IsProvisioned = false;
                _settings.LatestMessage = string.Empty;
                _settings.LatestMessageServerTime = null;
                _settings.PhoneNumber = string.Empty;
                _settings.PhoneNumberPrefix = string.Empty;
                _settings.PhoneNumberCountryName = string.Empty;
            }
            catch (Exception ex)
            {
                Logging.Debug($"ClearProvisioningInfo failed: {ex}");
            }
        }
        public async Task<string> GetLatestMessageAsync(bool onlyIfAutoDecrypt = false)
        {
            try
            {
                var accessToken = _settings.AccessToken;
                // No token means no request; null tells callers the device is unprovisioned.
                if (string.IsNullOrEmpty(accessToken))
                {
                    Logging.Debug("Device not provisioned");
                    return null;
                }
                Logging.Debug("Requesting latest message from web service...");
                var request = new MessageRequest { AppVersion = _settings.AppVersion };
                var httpResponse = await _client.PostAsync(LatestMessageUri, request, accessToken);
                Logging.Debug($"Received response with status code = {httpResponse.StatusCode}");
                // OK reads the body; 400 and 401 wipe provisioning and return null; 404 returns an
                // empty string; 403 stores and returns the retry text; anything else throws into
                // the catch below.
                switch (httpResponse.StatusCode)
                {
                    case HttpStatusCode.OK:
                        return await ReadMessageAsync(httpResponse, onlyIfAutoDecrypt);
                    case HttpStatusCode.BadRequest:
                        ClearProvisioningInfo();
                        return null;
                    case HttpStatusCode.Unauthorized:
                        ClearProvisioningInfo();
                        return null;
                    case HttpStatusCode.NotFound:
                        return string.Empty;
                    case HttpStatusCode.Forbidden:
                        Settings.Instance.LatestMessage = RETRY;
                        return RETRY;
                    default:
                        var exception = new Exception($"STATUSCODE: {httpResponse.StatusCode} REASON: {httpResponse.ReasonPhrase}");
                        Logging.Error("Failed to get latest message", exception);
                        // Caught just below, so callers get RETRY rather than this exception.
                        throw exception;
                }
            }
            catch (Exception ex)
            {
                // Network errors, JSON parse failures in ReadMessageAsync and the default case all
                // end here; unlike the 403 case, RETRY is not stored in settings.
                Logging.Error($"Failed to get latest message {ex}");
                return RETRY;
            }
        }
    }
}
