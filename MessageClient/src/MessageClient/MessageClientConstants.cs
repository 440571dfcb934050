/*
 * Holds what derived clients such as LatestMessage share: the service base address with the
 * endpoint paths built on it, the client identifier, the AES key length and the user-facing error
 * texts.
 */
namespace MessageClient
{
    public class MessageClientConstants
    {
        protected const string _PRODUCTION_URL = "https://webservice.messageservice.example/api/";
        protected const string _CLIENT_ID = "App";
        /// <summary>
        /// Byte count of the AES key at the start of the decrypted key-and-IV block; everything
        /// after it is the IV.
        /// </summary>
        protected const int _KEY_SIZE = 32;
        protected const string RETRY = "Failed to download message, please retry";
        protected const string FAILED_TO_DECRYPT = "Failed to decrypt!";
        /// <summary>
        /// When set, the CYNOLIA_SERVICE_URL environment variable replaces the production address;
        /// it must end with a slash because each path is appended directly.
        /// </summary>
        public string BaseUrl => System.Environment.GetEnvironmentVariable("CYNOLIA_SERVICE_URL") ?? _PRODUCTION_URL;
        /// <summary>
        /// LatestMessage fills {0} with the device id.
        /// </summary>
        protected string LatestMessageUrl => BaseUrl + "messages/latest/{0}";
        protected string TokenUrl => BaseUrl + "token";
        protected string ServerTimeUrl => BaseUrl + "provisionings/servertime";
        protected string StatusFeedbackUrl => BaseUrl + "provisionings/statusfeedback";
        protected string ValidateOtpUrl => BaseUrl + "provisionings/validation/{0}";
        protected string UnprovisionDeviceUrl => BaseUrl + "provisionings/unprovisiondevice";
        protected string UpdateHandleUrl => BaseUrl + "handle/{0}";
    }
}
