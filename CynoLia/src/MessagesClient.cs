using Xamarin.Forms;  
using System;  
using System.Collections.Generic;
using System.Globalization;  
using System.Net.Http;  
using System.Net.Http.Headers;  
using System.Text;  
using System.Threading.Tasks;  
using CynoLia.Client;  
using CynoLia.Views;
using SettingsLib;  
using EncryptionLib;  
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using Plugin.Logging;

namespace CynoLia  {  
    /// <summary>  
    /// Main client that connects the Evrinix PCL application library with the communication
    /// used to interact with the associated web service (i.e. includes encryption etc.).  
    /// </summary>  
    public class MessagesClient : MessageHelper.LatestMessage, IMessagesClient {  

        #region Constructors

        /// <summary>  
        /// Public constructor that allows for injection of implementations used for both the HTTP client 
        /// used to call methods on the web service and the settings used to persist the other secondary 
        /// settings required to call the web service.  
        ///   
        /// Both parameters are optional.  If not provided instances of their respective defaults will be 
        /// used instead automatically.  
        /// </summary>  
        /// <param name="httpClient">Object implementing <see cref="IHttpClient"/>.</param>  
        /// <param name="settings">Object implementing <see cref="ISettings"/>.</param>  
        /// <param name="crypto">Object implementing <see cref="ICrypto"/>.</param>  
        public MessagesClient(IHttpClient httpClient = null, ISettings settings = null, ICrypto crypto = null) : base( 
            httpClient, settings, crypto) {  
            // The base class gets the raw arguments, which may be null, not these fallbacks.
            _settings = settings ?? Settings.Instance;  
            _client = httpClient ?? HttpClientWrapper.Instance;  
            // Captured once here and later folded into the client secret; the device type reads,
            // for example, "Phone - Android".
            _softwareVersion = _settings.AppVersion;
            _deviceType = $"{Device.Idiom} - {Device.RuntimePlatform}";

            _crypto = crypto ?? new Crypto();

        }

        #endregion Constructors  

        #region Public Methods

        /// <summary>
        /// When unprovisioned this does nothing. Otherwise every exception is logged and swallowed,
        /// and a null result is still stored, replacing the previous message.
        /// </summary>
        public async Task DownloadLatestMessageAsync()
        {
            // Do nothing if device not provisioned!
            if (!_settings.IsProvisioned)
            {
                return;
            }

            try
            {
                var message = await GetLatestMessageAsync(false);

                _settings.LatestMessage = message;

                if (message == null)
                {
                    // Navigation touches the UI, so it is marshalled to the main thread. MainPage
                    // must be a RootPage.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var rootPage = (RootPage)((App)Application.Current).MainPage;
                        rootPage.NavigateToStart();
                    });
                }
            }
            catch (Exception ex)
            {
                Logging.Error("Exception caught while downloading latest message", ex);
            }

        }

        /// <summary>  
        /// Registers the device with the web service so that it is able to make calls 
        /// that require authentication.  
        /// </summary>  
        /// <param name="phoneNumber">The MSISDN that is to be used when registering.</param>  
        /// <returns>  
        /// <see cref="MessageClientStatusCode.DEVICE_REGISTRATION_FAILED" /> for invalid credentials (i.e. The entered MSISDN has not been verified).  
        /// <see cref="MessageClientStatusCode.DEVICE_REGISTRATION_SUCCESS" /> when registration succeeds.
        /// <see cref="MessageClientStatusCode.BLACKLISTED"/> when device is blacklisted.
        /// </returns>
        /// <exception cref="Exception">Thrown on unexpected response status codes.</exception>  
        public async Task<MessageClientStatusCode> RegisterDeviceAsync(string phoneNumber) {  
            // The secret includes the server time and the device handle, so it is rebuilt for
            // every token request.
            var clientSecret = await GetClientSecretAsync(phoneNumber);
            var formContent = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("grant_type", "password")
            });

            // Basic credentials are "id:secret", UTF-8 encoded and then Base64 encoded.
            var byteArray = Encoding.UTF8.GetBytes(_CLIENT_ID + ":" + clientSecret);
            var header = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
            Logging.Debug("Registering device with web service...");

            HttpResponseMessage response = await _client.PostAsync(TokenEndpointUri, formContent, header);  
            Logging.Debug($"Received response with status code = {response.StatusCode}");
            // The body is read before branching because both the OK and BadRequest paths parse it.
            var json = await response.Content.ReadAsStringAsync();  
            switch (response.StatusCode) {  
                case HttpStatusCode.OK: {
                    SaveTokens(json);
                    return MessageClientStatusCode.DEVICE_REGISTRATION_SUCCESS;  
                }  
                case HttpStatusCode.BadRequest: {
                    if (CheckForBlacklisting(json))
                        return MessageClientStatusCode.BLACKLISTED;
                    else
                        return MessageClientStatusCode.DEVICE_REGISTRATION_FAILED;
                }  
                default:  
                    // Any other status escapes to the caller; Provision catches it and reports
                    // failure.
                    throw new Exception($"STATUSCODE: {response.StatusCode} REASON: {response.ReasonPhrase}");  
            }  
        }  

        /// <summary>  
        /// Validates the provided OTP with the web service.  
        /// </summary>  
        /// <param name="phoneNumber">The phone number.</param>
        /// <param name="passcode">The OTP.</param>  
        /// <param name="publicKey">Base64 encoded public key from the provisioned software certificate.</param>  
        /// <returns>True on valid OTP and renewed tokens.  False on an invalid OTP or refused token renewal.</returns>  
        /// <exception cref="Exception">Thrown on unexpected response status codes.</exception>  
        public async Task<bool> ValidateOtpAsync(string phoneNumber, string passcode, string publicKey) {  
            // Stored first because ValidateOtpUri formats the OTP into the URL.
            Otp = passcode;  
            var request = new ValidateOtpRequest {  
                PublicKey = publicKey  
            };  

            Logging.Debug("Validating OTP with web service...");
            var response = await _client.PostAsync(ValidateOtpUri, request, _settings.AccessToken);  
            Logging.Debug($"Received response with status code = {response.StatusCode}");

            switch (response.StatusCode) {  
                case HttpStatusCode.OK: {  
                    // The body is a JSON boolean. A valid OTP still fails overall when the token
                    // refresh fails.
                    bool valid = await RetrieveJsonObjectAsync<bool>(response);
                    if (valid) {
                        valid = await RefreshToken(phoneNumber);
                    }
                    return valid;
                }
                case HttpStatusCode.BadRequest: {
                    // OTP EXPIRED - REQUEST NEW TOKEN FROM WEBSERVICE
                    _settings.AccessToken = String.Empty;
                    return false;
                }
                default:
                    throw new Exception($"STATUSCODE: {response.StatusCode} REASON: {response.ReasonPhrase}");
            }
        }

        /// <summary>
        /// Gets a feedback specific for the provisioned device.
        /// </summary>
        /// <returns>The status feedback, or <c>null</c> when it could not be retrieved.</returns>
        public async Task<StatusFeedback> GetStatusFeedbackAsync() {
            // Every failure, including a non-OK status, becomes null; StartStatusRefresh treats
            // null as retry-or-fail.
            try {
                Logging.Debug("Requesting OTP status from web service...");

                var response = await _client.GetAsync(StatusFeedbackUri, _settings.AccessToken);
                Logging.Debug($"Received response with status code = {response.StatusCode}");
                if (response.StatusCode == HttpStatusCode.OK) {
                    return await RetrieveJsonObjectAsync<StatusFeedback>(response);
                }
                throw new Exception($"STATUSCODE: {response.StatusCode} REASON: {response.ReasonPhrase}");
            }
            catch {
                return null;
            }
        }  

        /// <summary>  
        /// Updates the device handle.  
        /// </summary>  
        /// <param name="handle">The new device handle to use.</param>  
        /// <returns><c>true</c> when successful otherwise <c>false</c>.</returns>  
        public async Task<bool> UpdateHandleAsync(string handle) {  
            var request = new HandleUpdateRequest {  
                Handle = handle  
            };  

            // This method never throws. 401 and other statuses both yield false, and only the
            // latter is logged.
            try {
                Logging.Debug("Updating device handle with web service...");
                HttpResponseMessage response = await _client.PutAsync(UpdateHandleUri, request, _settings.AccessToken);  
                Logging.Debug($"Received response with status code = {response.StatusCode}");
                switch (response.StatusCode) {  
                    case HttpStatusCode.OK: {  
                        return true;  
                    }  
                    case HttpStatusCode.Unauthorized: {  
                        return false;  
                    }  
                    default: {
                        Logging.Warning($"Invalid response received from web service with reason = {response.ReasonPhrase}");
                        return false;
                    }  
                }  
            } catch (Exception ex) {
                Logging.Error($"Exception caught while updating device handle", ex);
                return false;
            }  
        }  

        /// <summary>  
        /// Unprovisions the device.  
        /// </summary>  
        public async Task<bool> UnprovisionDeviceAsync() {  
            Logging.Debug("Unprovisioning device with web service...");
            // Network exceptions are not caught here and reach the caller. Local provisioning info
            // is cleared only on 200.
            var response = await _client.GetAsync(UnprovisionDeviceUri, _settings.AccessToken);

            Logging.Debug($"Received response with status code = {response.StatusCode}");
            switch (response.StatusCode) {  
                case HttpStatusCode.OK: {  
                    ClearProvisioningInfo();  
                    return true;  
                }  
                case HttpStatusCode.BadRequest: {  
                    return false;
                }
                case HttpStatusCode.Forbidden: 
                {
                    return false;
                }
                case HttpStatusCode.InternalServerError: 
                {
                    return false;
                }
            }
            // Any status not listed above also reports failure.
            return false;
        }

        /// <summary>
        /// Polls up to 30 times at 300 ms, about 9 s, for hub registration, then forces the flag
        /// off.
        /// </summary>
        public async Task<bool> WaitRegisteredOnHubAsync()
        {
            int retryCount = 30;
            while(_settings.NotificationHubRegistering && retryCount > 0)
            {
                retryCount--;
                await Task.Delay(300);
            }

            // The assigned value is returned, so the result is always false; Provision checks
            // DeviceHandle instead.
            return _settings.NotificationHubRegistering = false;
        }

        #endregion Public Methods

        #region Public Properties  

        /// <summary>  
        /// Determines whether the producs environments is being used.  
        /// False suggestions the development environment is being used.  
        /// </summary>  
        /// <value>  
        /// <c>true</c> if this instance is production environment; otherwise, <c>false</c>.  
        /// </value>  
        public bool IsProductionEnvironment {  
            get {  
                // Exact string comparison: any difference from the production URL counts as
                // non-production.
                return BaseUrl == _PRODUCTION_URL;  
            }  
        }  

        /// <summary>  
        /// Gets this device's ID.  Will be an empty string if device has not been provisioned.  
        /// </summary>  
        /// <value>  
        /// The device identifier.  
        /// </value>  
        public string DeviceId {  
            get {  
                return _settings.DeviceId;  
            }  
        }

        /// <summary>
        /// Gets the composed decryption error message.
        /// </summary>
        public string FailedToDecryptMessage {
            get {
                // MessagePageViewModel looks for this text inside the stored message to classify
                // it as an error.
                return FAILED_TO_DECRYPT;
            }
        }

        #endregion Public Properties  

        #region Private Methods

        /// <summary>
        /// Expects a JSON object with an "error" string; a missing field throws. The match ignores
        /// case.
        /// </summary>
        private bool CheckForBlacklisting(string jsonResponse)
        {
            var json = JObject.Parse(jsonResponse);

            string error = (string)json["error"];

            return (error.ToLower() == "blacklisted");
        }


        /// <summary>
        /// The secret goes in both the Basic header and the form body, together with the stored
        /// refresh token. On a non-OK status the stored tokens are left untouched.
        /// </summary>
        private async Task<bool> RefreshToken(string phoneNumber) {
            var clientSecret = await GetClientSecretAsync(phoneNumber);
            var formContent = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("grant_type", "refresh_token"),
                new KeyValuePair<string, string>("client_id", _CLIENT_ID),
                new KeyValuePair<string, string>("client_secret", clientSecret),
                new KeyValuePair<string, string>("refresh_token", _settings.RefreshToken)
            });

            var byteArray = Encoding.UTF8.GetBytes(_CLIENT_ID + ":" + clientSecret);
            var header = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));

            HttpResponseMessage response = await _client.PostAsync(TokenEndpointUri, formContent, header);
            if (response.StatusCode != HttpStatusCode.OK) {
                return false;
            }
            var json = await response.Content.ReadAsStringAsync();
            // The stored refresh token is cleared after use, so a second refresh would send an
            // empty one.
            return SaveTokens(json, clearRefreshToken: true);
        }


        private async Task<string> GetClientSecretAsync(string phoneNumber)
        {
            // Waits for hub registration so DeviceHandle and NotificationPlatform are settled
            // before they enter the secret.
            await WaitRegisteredOnHubAsync();
            // Local UTC time is used only when the server-time request is not OK; exceptions from
            // that request propagate.
            var timestamp = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);

            var response = await _client.GetAsync(ServertimeUri);
            if (response.StatusCode == HttpStatusCode.OK) {
                // The server returns a JSON string, so its surrounding quotes are stripped.
                timestamp =  (await response.Content.ReadAsStringAsync()).Trim('\"');
            }

            // Fields are joined with '#', e.g. "time#+31612345678#fcm#handle#id#version#Phone -
            // Android"; changing the order or separator changes every secret.
            var verificationStaticString = timestamp +
                    '#' + phoneNumber +
                    '#' + _settings.NotificationPlatform +
                    '#' + _settings.DeviceHandle +
                    '#' + _settings.DeviceId +
                    '#' + _softwareVersion +
                    '#' + _deviceType;

            var staticKey = Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_AES_KEY____");
            var ivKey = Encoding.UTF8.GetBytes("REPLACE_IV_16BYT");

            return _crypto.AesEncrypt(verificationStaticString, staticKey, ivKey);
        }

        /// <summary>
        /// Missing fields are stored as empty strings, never null. Returns true only when both
        /// tokens are present; with clearRefreshToken, only the access token matters.
        /// </summary>
        private bool SaveTokens(string json, bool clearRefreshToken = false) {
            var oauthJson = JObject.Parse(json);
            var accessToken = (string)oauthJson["access_token"];
            var refreshToken = clearRefreshToken ? String.Empty : (string)oauthJson["refresh_token"];

            _settings.RefreshToken = refreshToken ?? String.Empty;
            _settings.AccessToken = accessToken ?? String.Empty;

            return (accessToken != null && refreshToken != null);
        }

        private async Task<T> RetrieveJsonObjectAsync<T>(HttpResponseMessage response) {
            if (response == null) {
                throw new ArgumentNullException(nameof(response));
            }
            
            // A body that does not fit T throws from Json.NET.
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }

        #endregion Private Methods

        #region Private Properties  

        /// <summary>
        /// Holds the OTP between ValidateOtpAsync and building ValidateOtpUri.
        /// </summary>
        private string Otp { get; set; }  

        private Uri ServertimeUri {  
            get {  
                return new Uri(ServerTimeUrl);  
            }  
        }  

        private Uri StatusFeedbackUri {  
            get {  
                return new Uri(StatusFeedbackUrl);  
            }  
        }  

        private Uri ValidateOtpUri {  
            get {  
                // The OTP fills the {0} slot of ValidateOtpUrl, so Otp must be set first.
                return new Uri(string.Format(ValidateOtpUrl, Otp));  
            }  
        }  

        private Uri UpdateHandleUri {  
            get {  
                // Uses the stored DeviceId, which is empty before provisioning.
                return new Uri(string.Format(UpdateHandleUrl, _settings.DeviceId));  
            }  
        }  

        private Uri UnprovisionDeviceUri {  
            get {  
                return new Uri(UnprovisionDeviceUrl);  
            }  
        }  

        private Uri TokenEndpointUri {
            get {
                return new Uri(TokenUrl);
            }
        }

        #endregion Private Properties  

        #region Private Members  

        private readonly string _softwareVersion;
        private readonly string _deviceType;
        private readonly IHttpClient _client;
        private readonly ISettings _settings;  
        private readonly ICrypto _crypto;  

        #endregion Private Members  

        #region IMessagesClient Implementation  

        /// <summary>
        /// Explicitly implemented method property from IMessageClient
        /// <see cref="IMessagesClient"/>
        /// </summary>
        Task<string> IMessagesClient.GetLatestMessageAsync(bool onlyIfAutoDecrypt)
        {
            // Forwards the interface call to the MessageHelper.LatestMessage implementation.
            return base.GetLatestMessageAsync(onlyIfAutoDecrypt);
        }

        /// <summary>
        /// Explicitly implemented method property from IMessageClient 
        /// <see cref="IMessagesClient"/>
        /// </summary>
        string IMessagesClient.BaseUrl { get { return base.BaseUrl; } }

        #endregion IMessagesClient Implementation  
    }  
}  
