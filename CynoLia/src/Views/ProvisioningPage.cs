/*
 * Builds the provisioning screen over ProvisioningPageViewModel. While the phone is unprovisioned,
 * the screen shows country, calling code and phone number, a provision button, and a passcode
 * entry that appears once an OTP is requested, with status and remaining time below. Once
 * provisioned, it shows the number and a reset button. The view model reports outcomes through
 * events. This page turns those events into alerts and into menu changes on the RootPage that is
 * the app's MainPage. Provisioning and unprovisioning, whether they succeed or fail, both end by
 * showing the start page again.
 */
using System.Linq;
using CynoLia.Controls;
using CynoLia.Converters;
using CynoLia.Utils;
using CynoLia.Validator;
using CynoLia.ViewModels;
using SettingsLib;
using Xamarin.Forms;

namespace CynoLia.Views
{
    public class ProvisioningPage : ContentPage
    {
        private readonly ProvisioningPageViewModel _viewModel;

        public ProvisioningPage()
        {
            Title = "Provision";
            _viewModel = new ProvisioningPageViewModel(new MessagesClient(), Settings.Instance);
            // Success and failure both go through ShowResult and differ only in the text.
            _viewModel.OnProvisionFinished += success => ShowResult("Provision", success ? "This phone is provisioned." : "Provisioning failed, please try again.");
            _viewModel.OnUnprovisionFinished += success => ShowResult(Constants.RESET_BUTTON_TEXT, success ? "This phone is no longer provisioned." : "Unprovisioning failed, please try again.");
            _viewModel.OnProvisionChanged += () => Root.UpdateMenu();
            _viewModel.OnDisableMenu += disable => Root.DisableMenu(disable);
            _viewModel.OnDeviceBlacklisted += OnDeviceBlacklisted;
            // DisplayAlert with Yes and No buttons returns the choice as a Task<bool>, true for
            // Yes.
            _viewModel.OnUnprovisionRequest += () => DisplayAlert(Constants.RESET_BUTTON_TEXT, "Unprovision this phone? It will no longer receive messages.", "Yes", "No");
            _viewModel.OnHubRegisteringFailed += () => DisplayAlert("Notifications", "Registering for notifications failed. Try again?", "Yes", "No");

            var country = new Picker { Title = "Country", ItemsSource = _viewModel.CountryNames };
            country.SetBinding(Picker.SelectedItemProperty, "PhoneNumberCountryName");

            var prefix = new NoFullScreenEntry { Placeholder = "Calling code" };
            // The calling code is valid only when it exactly equals a CallingCode in
            // CountryUtil.Countries, so surrounding spaces make it invalid; this runs on every
            // text change.
            prefix.TextChanged += (sender, e) => _viewModel.IsPhonePrefixValid = CountryUtil.Countries.Any(x => x.CallingCode == e.NewTextValue);
            prefix.SetBinding(Entry.TextProperty, "PhoneNumberPrefix");

            var validator = new PhoneNumberValidatorBehavior();
            // OneWayToSource: the behavior's IsValid flows into the view model's
            // IsPhoneNumberValid and never back.
            validator.SetBinding(PhoneNumberValidatorBehavior.IsValidProperty, "IsPhoneNumberValid", BindingMode.OneWayToSource);
            var phoneNumber = new NoFullScreenEntry { Placeholder = "Phone number" };
            phoneNumber.Behaviors.Add(validator);
            phoneNumber.SetBinding(Entry.TextProperty, "PhoneNumber");

            var provision = new Button { Text = "Provision", Command = _viewModel.ProvisionCommand };
            prefix.Next = phoneNumber;
            phoneNumber.Next = provision;

            var passcode = new NoFullScreenEntry { Placeholder = "Passcode" };
            passcode.SetBinding(Entry.TextProperty, "Passcode");
            var validate = new Button { Text = "Validate", Command = _viewModel.ValidateOtpCommand };
            passcode.Next = validate;
            var otp = new StackLayout { Children = { passcode, validate } };
            // The passcode entry and Validate button stay hidden until the view model sets
            // IsOtpRequested.
            otp.SetBinding(IsVisibleProperty, "IsOtpRequested");

            var status = new Label();
            status.SetBinding(Label.TextProperty, "StatusMessage");
            // StatusMessage drives both the text and, through StatusColorConverter, its colour.
            status.SetBinding(Label.TextColorProperty, "StatusMessage", converter: new StatusColorConverter());
            var remainingTime = new Label();
            remainingTime.SetBinding(Label.TextProperty, "RemainingTimeMessage");

            var unprovisioned = new StackLayout { Children = { country, prefix, phoneNumber, provision, otp, status, remainingTime } };
            // This section binds IsProvisioned through BooleanInvertConverter, while the
            // provisioned section below binds it directly.
            unprovisioned.SetBinding(IsVisibleProperty, "IsProvisioned", converter: new BooleanInvertConverter());

            var provisionedNumber = new Label();
            provisionedNumber.SetBinding(Label.TextProperty, "PhoneNumberProvisioned");
            var reset = new Button { Text = Constants.RESET_BUTTON_TEXT, Command = _viewModel.UnprovisionCommand };
            reset.SetBinding(IsVisibleProperty, "ShowUnprovisionButton");
            var provisioned = new StackLayout { Children = { new Label { Text = "Provisioned number" }, provisionedNumber, reset } };
            provisioned.SetBinding(IsVisibleProperty, "IsProvisioned");

            var working = new ActivityIndicator();
            working.SetBinding(ActivityIndicator.IsRunningProperty, "IsWorking");

            Content = new StackLayout { Children = { unprovisioned, provisioned, working } };
            BindingContext = _viewModel;
        }

        private static RootPage Root
        {
            // The cast assumes MainPage is the RootPage that App sets; any other page throws
            // InvalidCastException.
            get { return (RootPage)Application.Current.MainPage; }
        }

        protected override void OnDisappearing()
        {
            _viewModel.Dispose();
        }

        private async void ShowResult(string title, string message)
        {
            // Navigation to the start page waits until the user dismisses the alert.
            await DisplayAlert(title, message, "OK");
            Root.NavigateToStart();
        }

        private async void OnDeviceBlacklisted()
        {
            // Unlike ShowResult, this handler changes the menu first and doesn't navigate
            // afterwards, so the page stays on screen.
            Root.ShowBlacklistedMenu();
            await DisplayAlert("Provision", "This phone number can't be provisioned.", "OK");
        }
    }
}
