/*
 * Runs the app end to end against the in-process service. The tests cover push registration and
 * passcode provisioning, a wrong passcode, a stale refresh token, the blacklisted number,
 * publishing and decrypting messages, unprovisioning with a confirmation step, and resending the
 * push handle. Each test reaches its starting state through the helpers in Phone. It then compares
 * Settings.Instance with the service's device record, which FindDevice returns.
 */
using System.Linq;
using System.Threading.Tasks;
using CynoLia;
using CynoLia.Services;
using CynoLia.ViewModels;
using CynoLia.Views;
using EncryptionLib;
using SettingsLib;
using Xamarin.Forms;
using Xunit;
using static CynoLiaTests.Phone;

namespace CynoLiaTests
{
    public class ServiceTests
    {
        [Fact]
        public async Task NewInstallRegistersForPushThenProvisionsByPasscode()
        {
            await Unprovisioned();
            Settings.Instance.DeviceHandle = null;
            var viewModel = await RequestPasscode("612345678");

            // The test waits for "Sent" and for the remaining-time text to begin with "01:".
            await Until(() => viewModel.StatusMessage == "Sent" && viewModel.RemainingTimeMessage.StartsWith("01:"));
            Assert.NotNull(Settings.Instance.DeviceHandle);
            Assert.All(Menu.ItemsSource.Cast<MenuItem>(), x => Assert.False(x.Enabled));
            // The passcode the service issued to this device is entered, so validation should
            // succeed.
            viewModel.Passcode = Service.FindDevice(Settings.Instance.DeviceId).Passcode;
            viewModel.ValidateOtpCommand.Execute(null);

            await Until(() => Root.Detail is MessagePage);
            Assert.True(Settings.Instance.IsProvisioned);
            // The stored number is the prefix with "+", a space, then the number.
            Assert.Equal("+31 612345678", Settings.Instance.PhoneNumberProvisioned);
            Assert.NotNull(Settings.Instance.PublicAndPrivateKeys);
            Assert.Equal(Settings.Instance.DeviceHandle, Service.FindDevice(Settings.Instance.DeviceId).Handle);
            // After provisioning, "Message" comes first in the menu.
            Assert.Equal(new[] { "Message", "Provision", "License Agreement", "About" }, MenuTitles);
        }

        [Fact]
        public async Task WrongPasscodeLeavesThePhoneUnprovisioned()
        {
            var viewModel = await RequestPasscode("612345678");
            await Until(() => viewModel.StatusMessage == "Sent");
            // Whichever of the two codes differs from the issued passcode is entered, so the guess
            // is always wrong.
            viewModel.Passcode = Service.FindDevice(Settings.Instance.DeviceId).Passcode == "000000" ? "111111" : "000000";
            viewModel.ValidateOtpCommand.Execute(null);

            // A failed validation clears the passcode request and ends the work. The service then
            // holds no public key for the device.
            await Until(() => !viewModel.IsOtpRequested && !viewModel.IsWorking);
            Assert.False(Settings.Instance.IsProvisioned);
            Assert.Null(Service.FindDevice(Settings.Instance.DeviceId).PublicKey);
        }

        [Fact]
        public async Task RefusedTokenRenewalLeavesThePhoneUnprovisionedWithItsTokens()
        {
            var viewModel = await RequestPasscode("612345678");
            await Until(() => viewModel.StatusMessage == "Sent");
            // The refresh token is replaced with a value the service does not accept; the access
            // token is saved to show that it stays unchanged.
            Settings.Instance.RefreshToken = "stale";
            var accessToken = Settings.Instance.AccessToken;
            viewModel.Passcode = Service.FindDevice(Settings.Instance.DeviceId).Passcode;
            viewModel.ValidateOtpCommand.Execute(null);

            await Until(() => !viewModel.IsOtpRequested && !viewModel.IsWorking);
            Assert.False(Settings.Instance.IsProvisioned);
            Assert.Equal(accessToken, Settings.Instance.AccessToken);
        }

        [Fact]
        public async Task BlacklistedNumberLeavesOnlyLicenseAndAbout()
        {
            // For the blacklisted number, the menu drops to two entries and no passcode is
            // requested.
            var viewModel = await RequestPasscode(BlacklistedNumber);

            await Until(() => MenuTitles.SequenceEqual(new[] { "License Agreement", "About" }));
            Assert.False(viewModel.IsOtpRequested);
        }

        [Fact]
        public async Task PublishedMessagesShowDecrypted()
        {
            await Provision();
            var viewModel = (MessagePageViewModel)Root.Detail.BindingContext;
            // The first load has to finish before messages are published, or its result could
            // overwrite the reload below.
            await Until(() => !viewModel.IsWorking);

            foreach (var message in new[] { "First message", "Second message" })
            {
                // Each published message becomes the latest one; a reload fetches it and shows it
                // decrypted under the label "Message".
                Service.Publish(message);
                viewModel.ReloadCommand.Execute(null);
                await Until(() => viewModel.Message == message);
                Assert.Equal("Message", viewModel.MessageLabel);
            }

            // Swapping in a newly generated key pair means the keys in settings no longer match
            // the device's registered public key, so the reload shows the failure text under
            // "Error".
            new Crypto().GenerateKeys(out _, out var otherKeys);
            Settings.Instance.PublicAndPrivateKeys = otherKeys;
            viewModel.ReloadCommand.Execute(null);
            await Until(() => viewModel.Message.StartsWith("Failed to decrypt!"));
            Assert.Equal("Error", viewModel.MessageLabel);
        }

        [Fact]
        public async Task UnprovisioningAsksFirst()
        {
            await Provision();
            Menu.SelectedItem = Menu.ItemsSource.Cast<MenuItem>().Single(x => x.Title == "Provision");
            var viewModel = (ProvisioningPageViewModel)Root.Detail.BindingContext;

            // Answering "No" keeps the phone provisioned and shows the unprovision button again.
            Answer("No");
            viewModel.UnprovisionCommand.Execute(null);
            await Until(() => viewModel.ShowUnprovisionButton);
            Assert.True(Settings.Instance.IsProvisioned);

            Answer("Yes");
            viewModel.UnprovisionCommand.Execute(null);
            await Until(() => !Settings.Instance.IsProvisioned && viewModel.ShowUnprovisionButton);
            // A confirmed unprovision leaves the number and access token empty rather than null,
            // and it deletes the device from the service.
            Assert.Empty(Settings.Instance.PhoneNumber);
            Assert.Empty(Settings.Instance.AccessToken);
            Assert.Null(Service.FindDevice(Settings.Instance.DeviceId));
        }

        [Fact]
        public async Task ProvisionedPhoneSendsItsNewHandle()
        {
            await Provision();
            var device = Service.FindDevice(Settings.Instance.DeviceId);
            // The handle is cleared on the service's record only; Register is expected to send the
            // phone's handle again until the two match.
            device.Handle = null;

            DependencyService.Get<INotificationRegisterService>().Register(Settings.Instance);
            await Until(() => device.Handle == Settings.Instance.DeviceHandle);
        }
    }
}
