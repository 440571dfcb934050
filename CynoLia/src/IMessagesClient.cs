/*
 * Defines the codes a device registration can return, plus the asynchronous client contract. It
 * covers registering a device by phone number, validating a passcode with a public key, fetching,
 * downloading and tracking messages, updating a handle and unprovisioning the device.
 */
using System.Threading.Tasks;

namespace CynoLia
{
    public enum MessageClientStatusCode
    {
        NONE,

        DEVICE_REGISTRATION_SUCCESS,

        DEVICE_REGISTRATION_FAILED,

        BLACKLISTED
    };

    public interface IMessagesClient
    {
        Task<string> GetLatestMessageAsync(bool onlyIfAutoDecrypt);
        Task<MessageClientStatusCode> RegisterDeviceAsync(string phoneNumber);
        Task<bool> ValidateOtpAsync(string phoneNumber, string passcode, string publicKey);
        Task DownloadLatestMessageAsync();
        Task<Client.StatusFeedback> GetStatusFeedbackAsync();
        Task<bool> UpdateHandleAsync(string handle);
        Task<bool> UnprovisionDeviceAsync();
        Task<bool> WaitRegisteredOnHubAsync();
        string FailedToDecryptMessage { get; }
        bool IsProductionEnvironment { get; }
        string BaseUrl { get; }
        string DeviceId { get; }
    }
}
