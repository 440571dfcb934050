/*
 * Backs a message page by exposing the latest stored message from settings, a reload command that
 * downloads through the messages client, and flags the view binds to. Reading Message also sets
 * MessageLabel and ShowMessageStatus, so the label and status visibility follow whatever the last
 * read found. Change notifications go through NotifyPropertyChanged, inherited from ViewModel.
 */
using System;
using System.Windows.Input;
using CynoLia.Services;
using EncryptionLib;
using SettingsLib;
using Xamarin.Forms;

namespace CynoLia.ViewModels
{
    public class MessagePageViewModel : ViewModel
    {
        private bool _isWorking;

        private readonly IMessagesClient _client;
        private readonly ISettings _settings;
        private readonly Command _reloadCommand;
        private bool _showMessageStatus;
        private string _messageLabel;
        private ICrypto _crypto;

        public event Action ProvisionRequired;

        public MessagePageViewModel(IMessagesClient client, ISettings settings)
        {
            if (client == null)
                throw new ArgumentNullException("client");
            if (settings == null)
                throw new ArgumentNullException("settings");

            _client = client;
            _settings = settings;
            // IsWorking is set before the awaited download and cleared after it, so a bound busy
            // indicator covers the download.
            _reloadCommand = new Command(async () => {
                IsWorking = true;
                await _client.DownloadLatestMessageAsync();
                IsWorking = false;
            });
            ShowMessageStatus = true;
        }

        public ICommand ReloadCommand
        {
            get { return _reloadCommand; }
        }

        public double BannerRowHeight
        {
            get
            {
                // This is ten percent of the screen height reported by the platform
                // IScreenService, so a height of 800 gives 80. It is recomputed on each read.
                return DependencyService.Get<IScreenService>().Height * 0.1;
            }
        }

        public bool IsProvisioned
        {
            get { return _settings.IsProvisioned; }
        }

        public ICrypto Crypto
        {
            // A Crypto is created on first read unless one was assigned. The getter is private, so
            // only this class can read it.
            private get { return _crypto ?? (_crypto = new Crypto()); }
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

                // The text counts as a normal message only when it is non-blank and lacks the
                // client's decryption-failure marker. Otherwise the label becomes the error title
                // and the status is hidden.
                if (!string.IsNullOrWhiteSpace(message) && !message.Contains(_client.FailedToDecryptMessage))
                {
                    ShowMessageStatus = true;
                    MessageLabel = Constants.MESSAGE_TITLE_MESSAGES;
                }
                else
                {
                    MessageLabel = Constants.MESSAGE_TITLE_ERROR;
                    ShowMessageStatus = false;
                }

                // A blank message overrides the error title set above. Null or whitespace ends
                // with the status title, the status still hidden, and the no-message placeholder
                // returned.
                if (string.IsNullOrWhiteSpace(message))
                {
                    MessageLabel = Constants.MESSAGE_TITLE_STATUS;
                    return Constants._NO_MESSAGE;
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
                // Unlike the other setters, this raises a change notification even when the value
                // is unchanged.
                _isWorking = value;
                NotifyPropertyChanged("IsWorking");
            }
        }

        public ISettings Settings { get { return _settings; } }
    }
}
