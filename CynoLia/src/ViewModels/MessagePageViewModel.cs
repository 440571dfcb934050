namespace CynoLia.ViewModels
{
    public class MessagePageViewModel : ViewModel
    {
        private bool _isWorking;

        private readonly IMessagesClient _client;
        private readonly SettingsLib.ISettings _settings;
        private readonly Xamarin.Forms.Command _reloadCommand;
        private bool _showMessageStatus;
        private string _messageLabel;
        private EncryptionLib.ICrypto _crypto;

        public event System.Action ProvisionRequired;

        public MessagePageViewModel(IMessagesClient client, SettingsLib.ISettings settings)
        {
            if (client == null)
                throw new System.ArgumentNullException("client");
            if (settings == null)
                throw new System.ArgumentNullException("settings");

            _client = client;
            _settings = settings;
            _reloadCommand = new Xamarin.Forms.Command(async () => {
                IsWorking = true;
                await _client.DownloadLatestMessageAsync();
                IsWorking = false;
            });
            ShowMessageStatus = true;
        }

        public System.Windows.Input.ICommand ReloadCommand
        {
            get { return _reloadCommand; }
        }

        public double BannerRowHeight
        {
            get
            {
                return Xamarin.Forms.DependencyService.Get<Services.IScreenService>().Height * 0.1;
            }
        }

        public bool IsProvisioned
        {
            get { return _settings.IsProvisioned; }
        }

        public EncryptionLib.ICrypto Crypto
        {
            private get { return _crypto ?? (_crypto = new EncryptionLib.Crypto()); }
            set { _crypto = value; }
        }

        public bool ShowMessageStatus
        {
            get { return _showMessageStatus; }
            set
            {
                if (_showMessageStatus != value)
                {
                    _showMessageStatus = value;
                    NotifyPropertyChanged("ShowMessageStatus");
                }
            }
        }

        public string Message
        {
            get
            {
                string message = _settings.LatestMessage;

                if (!string.IsNullOrWhiteSpace(message) && !message.Contains(_client.FailedToDecryptMessage))
                {
                    ShowMessageStatus = true;
                    MessageLabel = "Message";
                }
                else
                {
                    MessageLabel = "Error";
                    ShowMessageStatus = false;
                }

                if (string.IsNullOrWhiteSpace(message))
                {
                    MessageLabel = "Status";
                    return "No message available yet.";
                }
                return message;
            }
        }

        /// <summary>
        /// Label the Message text as an Error or a Message
        /// </summary>
        public string MessageLabel
        {
            get { return _messageLabel; }
            set
            {
                if (_messageLabel != value)
                {
                    _messageLabel = value;
                    NotifyPropertyChanged("MessageLabel");
                }
            }
        }

        public bool IsWorking
        {
            get { return _isWorking; }
            set
            {
                _isWorking = value;
                NotifyPropertyChanged("IsWorking");
            }
        }

        public SettingsLib.ISettings Settings { get { return _settings; } }
    }
}
