/*
 * Builds a fixed About page with the app version and build from Settings, plus the device id and
 * service address from a new MessagesClient, marking a non-production service as test.
 */
using SettingsLib;
using Xamarin.Forms;

namespace CynoLia.Views
{
    public class AboutPage : ContentPage
    {
        public AboutPage()
        {
            Title = "About";
            IMessagesClient client = new MessagesClient();
            Content = new StackLayout
            {
                Children =
                {
                    new Label { Text = $"Version: {OrNotAvailable(Settings.Instance.AppVersion)}" },
                    new Label { Text = $"Build: {OrNotAvailable(Settings.Instance.AppBuild)}" },
                    new Label { Text = $"Device id: {client.DeviceId}" },
                    new Label { Text = $"Service: {client.BaseUrl}{(client.IsProductionEnvironment ? string.Empty : " (test)")}" }
                }
            };
        }

        private static string OrNotAvailable(string value)
        {
            // A null or empty setting shows Constants.NOT_AVAILABLE instead of a blank field.
            return string.IsNullOrEmpty(value) ? Constants.NOT_AVAILABLE : value;
        }
    }
}
