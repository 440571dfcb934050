// Stand-in for the CynoLia back-end web service (not to be had here): the endpoints the app calls,
// working, in memory, on loopback. The SMS gateway is not rebuilt: the passcode is written to the console.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace WebService
{
    public class CynoLiaService
    {
        // The static key and IV the app encrypts its client secret with (MessagesClient.GetClientSecretAsync)
        private static readonly byte[] _secretKey = Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_AES_KEY____");
        private static readonly byte[] _secretIv = Encoding.UTF8.GetBytes("REPLACE_IV_16BYT");
        private static readonly IResult _invalidGrant = Results.BadRequest(new { error = "invalid_grant" });

        private readonly ConcurrentDictionary<string, Device> _devices = new ConcurrentDictionary<string, Device>();
        private readonly string[] _blacklist;
        private readonly int _otpSeconds;
        private Tuple<string, long> _latestMessage;

        public class Device
        {
            public string DeviceId, PhoneNumber, Handle, Passcode, PublicKey, AccessToken, RefreshToken;
            public DateTime PasscodeExpiry;
            public int StatusPolls;
        }

        public record KeyRequest(string PublicKey);
        public record HandleRequest(string Handle);

        /// <summary>Options: --urls, --blacklist +31600000001,+44..., --otp-seconds N, --message "text".</summary>
        public CynoLiaService(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
            App = builder.Build();
            _blacklist = (App.Configuration["blacklist"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries);
            _otpSeconds = int.Parse(App.Configuration["otp-seconds"] ?? "120");
            if (App.Configuration["message"] != null)
                Publish(App.Configuration["message"]);

            var api = App.MapGroup("/api");
            api.MapGet("provisionings/servertime", () => Results.Json(DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)));
            api.MapPost("token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (form["grant_type"] == "refresh_token")
                {
                    var provisioned = _devices.Values.FirstOrDefault(d => d.PublicKey != null && d.RefreshToken == form["refresh_token"]);
                    return provisioned == null ? _invalidGrant : NewTokens(provisioned);
                }
                var secret = ReadClientSecret(request);
                if (secret == null || !DateTime.TryParse(secret[0], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var time)
                    || Math.Abs((DateTime.UtcNow - time).TotalMinutes) > 5)
                    return _invalidGrant;
                if (_blacklist.Contains(secret[1]))
                    return Results.BadRequest(new { error = "blacklisted" });

                var device = new Device
                {
                    PhoneNumber = secret[1], Handle = secret[3], DeviceId = secret[4],
                    Passcode = RandomNumberGenerator.GetInt32(1000000).ToString("D6"), PasscodeExpiry = DateTime.UtcNow.AddSeconds(_otpSeconds)
                };
                _devices[device.DeviceId] = device;
                Console.WriteLine($"SMS to {device.PhoneNumber}: {device.Passcode}");
                return NewTokens(device);
            });
            api.MapGet("provisionings/statusfeedback", (HttpRequest request) =>
            {
                var device = Authorized(request);
                if (device == null)
                    return Results.Unauthorized();
                var polls = Interlocked.Increment(ref device.StatusPolls);
                var remainingTime = Math.Max(0, (device.PasscodeExpiry - DateTime.UtcNow).TotalSeconds);
                return Results.Json(new { Status = polls == 1 ? "Queued" : polls == 2 ? "Sending" : "Sent", RemainingTime = remainingTime });
            });
            api.MapPost("provisionings/validation/{passcode}", (string passcode, KeyRequest body, HttpRequest request) =>
            {
                var device = Authorized(request);
                if (device == null)
                    return Results.Unauthorized();
                if (DateTime.UtcNow > device.PasscodeExpiry)
                    return Results.BadRequest();
                if (passcode != device.Passcode)
                    return Results.Json(false);
                device.PublicKey = body.PublicKey;
                return Results.Json(true);
            });
            api.MapPut("handle/{deviceId}", (string deviceId, HandleRequest body, HttpRequest request) =>
            {
                var device = Authorized(request);
                if (device == null || device.DeviceId != deviceId)
                    return Results.Unauthorized();
                device.Handle = body.Handle;
                return Results.Ok();
            });
            api.MapGet("provisionings/unprovisiondevice", (HttpRequest request) =>
            {
                var device = Authorized(request);
                return device != null && _devices.TryRemove(device.DeviceId, out _) ? Results.Ok() : Results.BadRequest();
            });
            api.MapPost("messages/latest/{deviceId}", (string deviceId, HttpRequest request) =>
            {
                var device = Authorized(request);
                if (device?.PublicKey == null || device.DeviceId != deviceId)
                    return Results.Unauthorized();
                var message = _latestMessage;
                return message == null ? Results.NotFound() : Results.Json(Encrypt(message.Item1, message.Item2, device.PublicKey));
            });
        }

        public WebApplication App { get; }

        public Device FindDevice(string deviceId) => _devices.TryGetValue(deviceId, out var device) ? device : null;

        /// <summary>The latest message, for every provisioned device.</summary>
        public void Publish(string message)
        {
            _latestMessage = Tuple.Create(message, DateTime.UtcNow.Ticks);
            Console.WriteLine($"Published: {message}");
        }

        private Device Authorized(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") ? _devices.Values.FirstOrDefault(d => d.AccessToken == header.Substring("Bearer ".Length)) : null;
        }

        private static IResult NewTokens(Device device)
        {
            device.AccessToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            device.RefreshToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            return Results.Json(new { access_token = device.AccessToken, refresh_token = device.RefreshToken, token_type = "bearer" });
        }

        /// <summary>timestamp#phone#platform#handle#deviceId#version#deviceType, or null when it can't be read.</summary>
        private static string[] ReadClientSecret(HttpRequest request)
        {
            try
            {
                var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(request.Headers.Authorization.ToString().Substring("Basic ".Length)));
                if (!credentials.StartsWith("App:"))
                    return null;
                using (var aes = Aes.Create())
                {
                    aes.Key = _secretKey;
                    var fields = Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(credentials.Substring("App:".Length)), _secretIv)).Split('#');
                    return fields.Length == 7 ? fields : null;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>AES-256 encrypts the text; the key is base64(key + IV), RSA PKCS#1 encrypted with the device's CAPI public key.</summary>
        private static object Encrypt(string text, long ticks, string publicKey)
        {
            using (var aes = Aes.Create())
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportCspBlob(Convert.FromBase64String(publicKey));
                var keyAndIv = Convert.ToBase64String(aes.Key.Concat(aes.IV).ToArray());
                return new
                {
                    Payload = Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV)),
                    Key = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(keyAndIv), RSAEncryptionPadding.Pkcs1)),
                    AutoDecrypt = true,
                    Ticks = ticks,
                    LogoUrl = string.Empty
                };
            }
        }
    }
}
