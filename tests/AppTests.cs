/*
 * Exercises the launched Android app through the helpers in Phone: the start page and settings
 * after launch, the two-way binding between calling code, country and phone number, the validation
 * and status colours, the menu while a passcode is pending, and the licence and about pages. Most
 * tests first await Unprovisioned, so each one starts on the provisioning page of an unprovisioned
 * phone. The tests share one Application.Current, one Settings.Instance and one web service, and
 * the CYNOLIA_SERVICE_URL variable that Phone sets for the app.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using CynoLia;
using CynoLia.Controls;
using CynoLia.Droid;
using CynoLia.Views;
using SettingsLib;
using Xamarin.Forms;
using Xunit;
using static CynoLiaTests.Phone;

namespace CynoLiaTests
{
    public class AppTests
    {
        [Fact]
        public async Task LaunchingMainActivityStartsTheAppOnTheProvisioningPage()
        {
            // Unprovisioned launches the app if no application exists yet and unprovisions a
            // device that an earlier test left provisioned, so the launch below always starts from
            // the provisioning flow.
            await Unprovisioned();
            // Launch makes sure the web service is running before it starts MainActivity again,
            // and it returns the new root page.
            var root = Launch();

            Assert.Equal("1.0", Settings.Instance.AppVersion);
            Assert.Equal("1", Settings.Instance.AppBuild);
            Assert.False(Settings.Instance.NotificationHubRegistering);
            // This reads the channel that MainActivity registered under its ChannelId, so the test
            // fails if the channel was never created.
            Assert.Equal("All notifications from the Security: CynoLia Mobile app", new NotificationManager().GetNotificationChannel(MainActivity.ChannelId).Description);
            Assert.IsType<ProvisioningPage>(root.Detail);
            // An unprovisioned phone has three entries; ServiceTests shows that "Message" is added
            // in front of them only after provisioning.
            Assert.Equal(new[] { "Provision", "License Agreement", "About" }, MenuTitles);
        }

        [Fact]
        public async Task CountryAndCallingCodeFollowEachOther()
        {
            var viewModel = await Unprovisioned();
            // Views descends only into StackLayout children, so entries nested in those layouts
            // are found; Single throws unless exactly one entry has the placeholder.
            var entries = Views(((ContentPage)Root.Detail).Content).OfType<Entry>().ToList();
            var prefix = entries.Single(x => x.Placeholder == "Calling code");
            var number = entries.Single(x => x.Placeholder == "Phone number");

            // Setting the entry text goes through the binding into the view model, so the country
            // follows the prefix: 31 gives Netherlands.
            prefix.Text = "31";
            Assert.Equal("Netherlands", viewModel.PhoneNumberCountryName);
            Assert.True(viewModel.IsPhonePrefixValid);
            // The binding also works the other way: choosing a country rewrites the calling code,
            // here Germany to 49.
            viewModel.PhoneNumberCountryName = "Germany";
            Assert.Equal("49", prefix.Text);
            // Calling code 1 is shared, so the country is chosen from the number: 416… gives
            // Canada and 212… gives United States.
            prefix.Text = "1";
            number.Text = "4165550123";
            Assert.Equal("Canada", viewModel.PhoneNumberCountryName);
            number.Text = "2125550123";
            Assert.Equal("United States", viewModel.PhoneNumberCountryName);
            // 999 matches no country, so the prefix becomes invalid.
            prefix.Text = "999";
            Assert.False(viewModel.IsPhonePrefixValid);
        }

        [Fact]
        public async Task PhoneNumberValidatorMarksTheNumberEntry()
        {
            var viewModel = await Unprovisioned();
            var number = Views(((ContentPage)Root.Detail).Content).OfType<Entry>().Single(x => x.Placeholder == "Phone number");

            // A valid number leaves the entry in the default colour.
            number.Text = "612345678";
            Assert.True(viewModel.IsPhoneNumberValid);
            Assert.Equal(Color.Default, number.TextColor);
            // Null text counts as invalid, just like text with a letter in it.
            number.Text = null;
            Assert.False(viewModel.IsPhoneNumberValid);
            number.Text = "61234x";
            Assert.False(viewModel.IsPhoneNumberValid);
            Assert.Equal(Color.Red, number.TextColor);
        }

        [Fact]
        public async Task StatusIsColouredByItsState()
        {
            var viewModel = await Unprovisioned();
            viewModel.StatusMessage = "Unknown";
            // The label is found by its text, so a known message is set first; the same Label is
            // then checked for each state.
            var status = Views(((ContentPage)Root.Detail).Content).OfType<Label>().Single(x => x.Text == "Unknown");

            // Each status message is paired with the text colour it must give the label; "Queued"
            // uses a hex colour.
            foreach (var (message, color) in new[] { ("Sent", Color.Green), ("Sending...", Color.Black), ("Queued", Color.FromHex("FF6A00")), ("ErrorQueued", Color.Red) })
            {
                viewModel.StatusMessage = message;
                Assert.Equal(color, status.TextColor);
            }
        }

        [Fact]
        public void NoFullScreenEntryMovesOnToItsNextButtonsCommand()
        {
            var executed = 0;
            var canExecute = true;
            // The command counts its runs, and its can-execute result follows the local flag.
            var command = new Command(() => executed++, () => canExecute);
            var entry = new NoFullScreenEntry { Next = new Button { Command = command } };

            // The first completion runs the command. After the flag turns false and
            // ChangeCanExecute is raised, the second completion does not, so the count ends at 1.
            entry.InvokeCompleted();
            canExecute = false;
            command.ChangeCanExecute();
            entry.InvokeCompleted();
            Assert.Equal(1, executed);
        }

        [Fact]
        public async Task MenuFollowsTheProvisioningState()
        {
            var viewModel = await Unprovisioned();
            Assert.Equal(new[] { "Provision", "License Agreement", "About" }, MenuTitles);

            // While a passcode is requested, every menu item is disabled, and selecting the last
            // item (About) leaves the provisioning page shown.
            viewModel.IsOtpRequested = true;
            Assert.All(Menu.ItemsSource.Cast<MenuItem>(), x => Assert.False(x.Enabled));
            Menu.SelectedItem = Menu.ItemsSource.Cast<MenuItem>().Last();
            Assert.IsType<ProvisioningPage>(Root.Detail);

            // Once the request is cleared, the same selection opens AboutPage, and NavigateToStart
            // returns an unprovisioned phone to provisioning.
            viewModel.IsOtpRequested = false;
            Menu.SelectedItem = Menu.ItemsSource.Cast<MenuItem>().Last();
            Assert.IsType<AboutPage>(Root.Detail);
            Root.NavigateToStart();
            Assert.IsType<ProvisioningPage>(Root.Detail);
        }

        [Fact]
        public async Task LicensePageListsTheAndroidLicences()
        {
            await Unprovisioned();
            var texts = Views(new LicenseAgreementPage().Content).OfType<Label>().Select(x => x.Text).ToList();

            // Exactly five licence labels are expected; two are identified by their leading text.
            Assert.Equal(5, texts.Count);
            Assert.Contains(texts, x => x.StartsWith("PCLCrypto"));
            Assert.Contains(texts, x => x.StartsWith("Xamarin Google Play services"));
        }

        [Fact]
        public async Task AboutPageShowsVersionDeviceAndService()
        {
            await Unprovisioned();
            var texts = Views(new AboutPage().Content).OfType<Label>().Select(x => x.Text).ToList();

            // The service label shows the first URL the in-process service listens on, as Phone
            // wrote it into CYNOLIA_SERVICE_URL.
            Assert.Equal(new[] { "Version: 1.0", "Build: 1", $"Device id: {Settings.Instance.DeviceId}", $"Service: {Service.App.Urls.First()}/api/ (test)" }, texts);

            var serviceUrl = Environment.GetEnvironmentVariable("CYNOLIA_SERVICE_URL");
            // Without the variable, a new AboutPage shows its built-in address; the finally block
            // restores the variable so later tests still reach the in-process service.
            Environment.SetEnvironmentVariable("CYNOLIA_SERVICE_URL", null);
            try
            {
                Assert.Equal("Service: https://webservice.messageservice.example/api/", Views(new AboutPage().Content).OfType<Label>().Last().Text);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CYNOLIA_SERVICE_URL", serviceUrl);
            }
        }
    }
}
