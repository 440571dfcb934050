/*
 * Holds the shared test state. A module initializer points XDG_DATA_HOME at a new temporary folder
 * before any test runs. The Service property starts one in-process CynoLiaService on demand, with
 * one blacklisted number, and hands its address to the app through CYNOLIA_SERVICE_URL. Launch
 * starts MainActivity after the service is up. Unprovisioned, RequestPasscode and Provision build
 * on each other to bring the phone into a known state, and Until polls for the results of
 * asynchronous work. Because every test shares the service, Application.Current and
 * Settings.Instance, the assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using CynoLia;
using CynoLia.Droid;
using CynoLia.ViewModels;
using CynoLia.Views;
using Microsoft.Extensions.Hosting;
using SettingsLib;
using WebService;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CynoLiaTests
{
    /// <summary>The phone of the tests: the app launched as the example does, against the web-service stand-in.</summary>
    static class Phone
    {
        /// <summary>
        /// The service blacklists "+31" followed by this number, so RequestPasscode with it (prefix
        /// 31) reaches the blacklist.
        /// </summary>
        public const string BlacklistedNumber = "600000001";
        /// <summary>
        /// It is created on the first read of Service and kept for the rest of the run.
        /// </summary>
        static CynoLiaService _service;

        /// <summary>
        /// A module initializer runs before any other code in the test assembly, so anything that
        /// finds its data folder through XDG_DATA_HOME writes under a fresh temporary directory.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryDataFolder()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("cynolia").FullName);
        }

        public static CynoLiaService Service
        {
            get
            {
                if (_service == null)
                {
                    // Port 0 lets the OS choose a free port, and App.Urls gives the real address
                    // after Start.
                    _service = new CynoLiaService(new[] { "--urls", "http://127.0.0.1:0", "--blacklist", "+31" + BlacklistedNumber });
                    _service.App.Start();
                    // This must be set before the app reads it; Launch reads Service first for
                    // exactly that reason.
                    Environment.SetEnvironmentVariable("CYNOLIA_SERVICE_URL", _service.App.Urls.First() + "/api/");
                }
                return _service;
            }
        }

        public static RootPage Root => (RootPage)Application.Current.MainPage;

        public static ListView Menu => (ListView)((ContentPage)Root.Master).Content;

        public static IEnumerable<string> MenuTitles => Menu.ItemsSource.Cast<MenuItem>().Select(x => x.Title);

        public static RootPage Launch()
        {
            _ = Service;
            Activity.Launch<MainActivity>();
            return Root;
        }

        /// <summary>Answers the app's next question.</summary>
        public static void Answer(string answer) => Console.SetIn(new StringReader(answer + Environment.NewLine));

        /// <summary>
        /// The result lists the view first, then its StackLayout descendants depth first; the
        /// content of other container types is not searched.
        /// </summary>
        public static IEnumerable<View> Views(View view) =>
            new[] { view }.Concat((view as StackLayout)?.Children.SelectMany(Views) ?? Enumerable.Empty<View>());

        public static async Task Until(Func<bool> condition)
        {
            // It polls up to 400 times at 50 ms, about 20 seconds. The final assert makes a
            // timeout fail instead of returning silently.
            for (var i = 0; i < 400 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        /// <summary>The provisioning page's view model, on an unprovisioned phone.</summary>
        public static async Task<ProvisioningPageViewModel> Unprovisioned()
        {
            if (Application.Current == null)
                Launch();
            if (Settings.Instance.IsProvisioned)
                await new MessagesClient().UnprovisionDeviceAsync();
            // Whatever page was open, NavigateToStart shows the provisioning page, whose binding
            // context is returned.
            Root.NavigateToStart();
            return (ProvisioningPageViewModel)Root.Detail.BindingContext;
        }

        public static async Task<ProvisioningPageViewModel> RequestPasscode(string phoneNumber)
        {
            var viewModel = await Unprovisioned();
            viewModel.PhoneNumberPrefix = "31";
            viewModel.PhoneNumber = phoneNumber;
            // This assert ensures the prefix and number were accepted before the command runs.
            Assert.True(viewModel.ProvisionCommand.CanExecute(null));
            // The reply is queued before Execute, so it is waiting on Console.In when the command
            // asks its question.
            Answer("Yes");
            // Execute returns before the service replies, so callers wait with Until.
            viewModel.ProvisionCommand.Execute(null);
            return viewModel;
        }

        public static async Task<ProvisioningPageViewModel> Provision()
        {
            var viewModel = await RequestPasscode("612345678");
            // The passcode is read from the service's record for this device, and only after the
            // status shows "Sent".
            await Until(() => viewModel.StatusMessage == "Sent");
            viewModel.Passcode = Service.FindDevice(Settings.Instance.DeviceId).Passcode;
            viewModel.ValidateOtpCommand.Execute(null);
            // Provisioning has finished once the detail page becomes MessagePage.
            await Until(() => Root.Detail is MessagePage);
            return viewModel;
        }
    }
}
