/*
 * Shows the latest message through a MessagePageViewModel: a banner from Settings, bound labels, a
 * reload button and a busy indicator. The page reloads every time it appears. When the view
 * model's IsWorking turns false, the page refreshes the banner source and raises Message again, so
 * the bound label shows the downloaded text.
 */
using System.ComponentModel;
using CynoLia.ViewModels;
using SettingsLib;
using Xamarin.Forms;

namespace CynoLia.Views
{
    public class MessagePage : ContentPage
    {
        private readonly MessagePageViewModel _viewModel;
        private readonly Image _banner;

        public MessagePage()
        {
            Title = "Message";
            _viewModel = new MessagePageViewModel(new MessagesClient(), Settings.Instance);
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;

            // The height is read once here and not bound, so later changes to BannerRowHeight
            // don't resize the banner.
            _banner = new Image { Source = Settings.Instance.BannerUri, HeightRequest = _viewModel.BannerRowHeight };
            var messageLabel = new Label();
            messageLabel.SetBinding(Label.TextProperty, "MessageLabel");
            var message = new Label();
            message.SetBinding(Label.TextProperty, "Message");
            var reload = new Button { Text = Constants.RELOAD_BUTTON_TEXT, Command = _viewModel.ReloadCommand };
            var working = new ActivityIndicator();
            working.SetBinding(ActivityIndicator.IsRunningProperty, "IsWorking");

            Content = new StackLayout { Children = { _banner, messageLabel, message, reload, working } };
            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            _viewModel.ReloadCommand.Execute(null);
        }

        /// <summary>
        /// The shown message follows each download.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the change to not-working is handled; the start of a download is ignored.
            if (e.PropertyName == "IsWorking" && !_viewModel.IsWorking)
            {
                _banner.Source = Settings.Instance.BannerUri;
                _viewModel.NotifyPropertyChanged("Message");
            }
        }
    }
}
