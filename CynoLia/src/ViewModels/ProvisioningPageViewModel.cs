/*
 * Drives phone-number provisioning: the user picks a country or prefix and enters a number,
 * Provision waits for hub registration and registers the device, and the resulting OTP request is
 * tracked by a status polling loop and a countdown timer. ValidateOtp sends the passcode with a
 * fresh public key, and Unprovision reverses provisioning after a confirmation. IsProvisioned,
 * IsOtpRequested and the saved number live in ISettings, so a cold start or app resume can restart
 * polling for a pending OTP. IsWorking gates all three commands, and each setter that affects a
 * command refreshes its CanExecute. Country name and prefix are kept in step by helpers that write
 * backing fields directly.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Logging;
using Xamarin.Forms;
using CynoLia.Services;
using EncryptionLib;
using SettingsLib;
using CynoLia.Utils;

namespace CynoLia.ViewModels
{
	public class ProvisioningPageViewModel : ViewModel, IDisposable
	{
		/// <summary>
		/// Used both as the pause between status polls and as the tick of the countdown timer.
		/// </summary>
		const int REFRESH_MESSAGE_STATUS_INTERVAL_IN_MS = 300;
        /// <summary>
        /// Null status responses keep being retried until this long after the first null one.
        /// </summary>
        const int REFRESH_MESSAGE_STATUS_RETRY_PERIOD_IN_MS = 1000;

		string _statusMessage = string.Empty;
        string _remainingTimeMessage = string.Empty;
        string _passcode = string.Empty;

        ICrypto _crypto;
        ITelephonyService _telephonyService;

		bool _isPhoneNumberValid;
		bool _isPhonePrefixValid;
		string _phoneNumber;
		string _phoneNumberPrefix;
		string _phoneNumberCountryName;
		bool _isWorking;
        bool _showUnprovisionButton;
		readonly ISettings _settings;
        readonly IMessagesClient _messagesClient;
        DateTime _statusRemainingTimeStart;
        TimeSpan _statusRemainingTime;
        /// <summary>
        /// DateTime.MinValue means no null response has been seen yet; ShouldRetry stamps it on the
        /// first one.
        /// </summary>
        DateTime _initialRefreshMessageTime;

		readonly Command _provisionCommand;
		readonly Command _validateOtpCommand;
		readonly Command _unprovisionCommand;

        public event Action<bool> OnProvisionFinished;
        public event Action OnProvisionChanged;
        public event Action<bool> OnDisableMenu;
        public event Action OnDeviceBlacklisted;
        public event Func<Task<bool>> OnUnprovisionRequest;
        /// <summary>
        /// Handlers return true to retry hub registration; no handler counts as false.
        /// </summary>
        public event Func<Task<bool>> OnHubRegisteringFailed;
        public event Action<bool> OnUnprovisionFinished;

        /// <summary>
        /// Throws ArgumentNullException for either missing argument. The Resumed subscription keeps
        /// this instance reachable from the App until Dispose removes it.
        /// </summary>
        public ProvisioningPageViewModel(IMessagesClient messagesClient, ISettings settings)
		{
			if (messagesClient == null)
			{
				throw new ArgumentNullException("messagesClient");
			}

			if (settings == null)
            {
                throw new ArgumentNullException("settings");
			}

            ((App)Application.Current).Resumed += OnAppResumed;

            _messagesClient = messagesClient;
			_settings = settings;
			// The commands are not created yet, which is why the Passcode setter calls
			// ChangeCanExecute with a null check.
			Passcode = string.Empty;
			_phoneNumber = settings.PhoneNumber;
            ShowUnprovisionButton = true;
			_isWorking = false;
            _statusRemainingTimeStart = DateTime.UtcNow;
            _statusRemainingTime = TimeSpan.Zero;

			_provisionCommand = new Command(Provision, () => IsPhoneNumberValid && IsPhonePrefixValid && !IsOtpRequested && !IsWorking);
			_validateOtpCommand = new Command(ValidateOtp, () => !string.IsNullOrWhiteSpace(Passcode) && IsOtpRequested && !IsWorking);
            _unprovisionCommand = new Command(Unprovision, () => IsProvisioned && !IsWorking);

            CountryNames = CountryUtil.Countries.Select(x => x.CountryName).ToArray();

            // The TelephonyService setter reads _settings and _phoneNumber, so it must run after
            // both are assigned.
            TelephonyService = DependencyService.Get<ITelephonyService>();

			// For cold-start case, if we're awaiting validation, do so
			if (((App)Application.Current).IsColdStarted && IsOtpRequested)
            {
				StartStatusRefresh();
			}
		}

        void OnAppResumed(object sender, EventArgs e)
        {
            // Skips restarting while a countdown is running, so only one polling loop or timer is
            // active.
            if (IsOtpRequested && !IsStatusTimerStarted)
            {
                StartStatusRefresh();
            }
        }

        public void Dispose()
        {
            ((App)Application.Current).Resumed -= OnAppResumed;
        }

		public ITelephonyService TelephonyService
		{
			get
			{
				return _telephonyService;
			}

			set
			{
				_telephonyService = value;
				// A saved prefix wins; otherwise the prefix comes from the telephony service's ISO
				// country code, and is null when no country matches.
				PhoneNumberPrefix = string.IsNullOrEmpty(_settings.PhoneNumberPrefix)
					? TryGetPhonePrefixFromCountryCode(_telephonyService.IsoCountryCode)
					: _settings.PhoneNumberPrefix;
			}
		}

        public string[] CountryNames { get; }

        public ICrypto Crypto
        {
            private get
            {
                // Creates a default Crypto on first use when none was injected.
                return _crypto ?? (_crypto = new Crypto());
            }
            set
            {
                _crypto = value;
            }
        }
			
        public bool IsPhoneNumberValid
		{
			get
			{
				return _isPhoneNumberValid;
			}

			set
			{
				_isPhoneNumberValid = value;
				NotifyPropertyChanged("IsPhoneNumberValid");
				_provisionCommand.ChangeCanExecute();
			}
		}

		public bool IsPhonePrefixValid
		{
			get
			{
				return _isPhonePrefixValid;
			}

			set
			{
				_isPhonePrefixValid = value;
				NotifyPropertyChanged("IsPhonePrefixValid");
				_provisionCommand.ChangeCanExecute();
			}
		}

        public bool IsProvisioned
		{
			get
			{
				return _settings.IsProvisioned;
			}

			set
			{
				// Persisting first lets OnProvisionChanged handlers read the new value.
				// PhoneNumber and PhoneNumberPrefix are also announced because Unprovision changes
				// their backing fields without notifying.
				_settings.IsProvisioned = value;
				OnProvisionChanged?.Invoke();

				NotifyPropertyChanged("IsProvisioned");
				NotifyPropertyChanged("PhoneNumber");
				NotifyPropertyChanged("PhoneNumberPrefix");
			}
		}

		public string PhoneNumberProvisioned
		{
			get
			{
				return _settings.PhoneNumberProvisioned;
			}

			set
			{
				_settings.PhoneNumberProvisioned = value;
				NotifyPropertyChanged();
			}
		}

		public string PhoneNumber
		{
			get
			{
				return _phoneNumber;
			}

			set
			{
				_phoneNumber = value;
                // Changing the number can change the resolved country and, through it, the prefix.
                UpdateCountryNameAndNotify(_phoneNumberPrefix, _phoneNumber, _phoneNumberCountryName);
				NotifyPropertyChanged();
			}
		}

		public string PhoneNumberPrefix
		{
			get
			{
				return _phoneNumberPrefix;
			}

			set
            {
                _phoneNumberPrefix = value;
                UpdateCountryNameAndNotify(_phoneNumberPrefix, _phoneNumber, _phoneNumberCountryName);
				NotifyPropertyChanged();
			}
		}

		public string PhoneNumberCountryName
		{
			get
			{
				return _phoneNumberCountryName;
			}

			set
            {
                _phoneNumberCountryName = value;
                // Choosing a country replaces the prefix with that country's calling code.
                UpdatePhonePrefixAndNotify(value);
				NotifyPropertyChanged();
			}
		}

		public string Passcode
		{
			get
			{
				return _passcode;
			}

			set
			{
				_passcode = value;
				NotifyPropertyChanged();
				_validateOtpCommand?.ChangeCanExecute();
			}
		}

		public string StatusMessage
		{
			get
			{
				return _statusMessage;
			}

			set
			{
				_statusMessage = value;
				NotifyPropertyChanged();
			}
		}

        public string RemainingTimeMessage
        {
            get
            {
                return _remainingTimeMessage;
            }

            set
            {
                _remainingTimeMessage = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsWorking
		{
			get
			{
				return _isWorking;
			}

			set
			{
				_isWorking = value;
				NotifyPropertyChanged();

				_provisionCommand.ChangeCanExecute();
				_validateOtpCommand.ChangeCanExecute();
				_unprovisionCommand.ChangeCanExecute();
			}
		}

        public bool ShowUnprovisionButton
        {
            get
            {
                return _showUnprovisionButton;
            }

            set
            {
                _showUnprovisionButton = value;
                NotifyPropertyChanged();
            }
        }

		public bool IsOtpRequested
		{
			get
			{
				return _settings.IsOtpRequested;
			}

			set
			{
				// Acts only on an actual change, so OnDisableMenu fires once per transition.
				if (value != _settings.IsOtpRequested)
				{
					_settings.IsOtpRequested = value;
					OnDisableMenu?.Invoke(value);
					NotifyPropertyChanged();
					_provisionCommand.ChangeCanExecute();
                    _validateOtpCommand.ChangeCanExecute();
				}
			}
		}

		public ICommand ProvisionCommand
		{
			get
			{
				return _provisionCommand;
			}
		}

		public ICommand ValidateOtpCommand
		{
			get
			{
				return _validateOtpCommand;
			}
		}

		public ICommand UnprovisionCommand
		{
			get
			{
				return _unprovisionCommand;
			}
        }
		
		/// <summary>
		/// True while the countdown timer runs; clearing it makes the timer stop on its next tick.
		/// </summary>
		bool IsStatusTimerStarted { get; set; }

		/// <summary>
		/// Ends any OTP wait and clears the passcode, whatever the outcome.
		/// </summary>
		void SetProvisionResult(bool success)
		{
			Passcode = string.Empty;
			IsProvisioned = success;
			IsOtpRequested = false;
		}

		void ShowProvisioningResult(bool success)
		{
			OnProvisionFinished?.Invoke(success);
        }

        void SetBlacklistedResult()
        {
            OnDeviceBlacklisted?.Invoke();
        }

		/// <summary>
		/// Runs as async void from the command; every exception is caught here, and finally always
		/// clears IsWorking.
		/// </summary>
		async void Provision()
		{
			HideKeyboard();
			try
			{
				IsWorking = true;
                await _messagesClient.WaitRegisteredOnHubAsync();

                // An empty DeviceHandle means hub registration did not complete. IsWorking is
                // dropped while the user is asked, and a refusal or missing handler returns early.
                while (string.IsNullOrWhiteSpace(_settings.DeviceHandle))
                {
                    IsWorking = false;
                    if (await RetryHubRegistrationAsync())
                    {
                        IsWorking = true;
                        DependencyService.Get<INotificationRegisterService>().Register(_settings);
                        await _messagesClient.WaitRegisteredOnHubAsync();
                    }
                    else
                    {
                        return;
                    }
                }

                // Leading zeros are dropped before the prefix is added, so prefix "31" with
                // "0612345678" becomes "+31612345678".
                PhoneNumber = PhoneNumber.TrimStart('0');
                string phoneNumberStr = "+" + PhoneNumberPrefix + PhoneNumber;

                // Any other status code leaves the state unchanged apart from IsWorking.
                switch (await _messagesClient.RegisterDeviceAsync(phoneNumberStr))
                {
                    case MessageClientStatusCode.DEVICE_REGISTRATION_SUCCESS:
                        _settings.PhoneNumber = PhoneNumber;
                        _settings.PhoneNumberPrefix = PhoneNumberPrefix;
                        _settings.PhoneNumberCountryName = PhoneNumberCountryName;

                        IsOtpRequested = true;
                        // Starts a fresh retry window for null status responses in this polling
                        // session.
                        _initialRefreshMessageTime = DateTime.MinValue;
                        StartStatusRefresh();
                        break;
                    case MessageClientStatusCode.BLACKLISTED:
                        SetBlacklistedResult();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logging.Error("Could not provision", ex, nameof(Provision));
                ShowProvisioningResult(false);
            }
			finally
			{
				IsWorking = false;
			}
		}

        void ShowUnprovisionResult()
        {
            OnUnprovisionFinished?.Invoke(!IsProvisioned);
        }

        async Task<bool> RetryHubRegistrationAsync()
        {
            // With no subscriber the result is false; with several, only the last handler's task
            // is awaited.
            var task = OnHubRegisteringFailed?.Invoke();
            return task != null && await task;
        }

        async void ValidateOtp()
        {
            HideKeyboard();
            var isValidated = false;

            try
            {
                IsWorking = true;
                await Task.Delay(50);
                // Makes the countdown timer stop on its next tick. IsOtpRequested will be false by
                // then, so the timer does not restart polling.
                IsStatusTimerStarted = false;
                string publicKey;
                string privateKey;
                // A new key pair is made for each attempt; only the public key is sent, and the
                // private key is stored only when validation succeeds.
                Crypto.GenerateKeys(out publicKey, out privateKey);
                isValidated = await _messagesClient.ValidateOtpAsync("+" + PhoneNumberPrefix + PhoneNumber, Passcode, publicKey);
                if (isValidated)
                {
                    PhoneNumberProvisioned = "+" + PhoneNumberPrefix + " " + PhoneNumber;
                    _settings.PublicAndPrivateKeys = privateKey;
                }
            }
            catch
            {
            }
            finally
            {
                // Any exception leaves isValidated false, so a failed attempt clears
                // IsOtpRequested and IsProvisioned and the number must be provisioned again.
                SetProvisionResult(isValidated);
                ShowProvisioningResult(isValidated);
                IsWorking = false;
            }
        }

        async void Unprovision()
        {
            bool answer = false;
            // A snapshot of the event, so the same handlers receive both the disable call and the
            // re-enable call.
            var disableMenuEvent = OnDisableMenu;
            bool isUnprovisioned = false;

            try
            {
                ShowUnprovisionButton = false;

                // Without a confirmation handler, the request counts as declined.
                answer = (OnUnprovisionRequest != null) && await OnUnprovisionRequest();
                if (answer)
                {
                    IsWorking = true;
                    disableMenuEvent?.Invoke(true);

                    isUnprovisioned = await _messagesClient.UnprovisionDeviceAsync();

                    if (isUnprovisioned)
                    {
                        PhoneNumberProvisioned = string.Empty;
                        // Backing fields are written directly so the setters do not re-resolve the
                        // country. The notifications come later from the IsProvisioned setter in
                        // SetProvisionResult.
                        _phoneNumber = string.Empty;
                        _phoneNumberPrefix = TryGetPhonePrefixFromCountryCode(_telephonyService.IsoCountryCode);
                        Settings.Instance.BannerUri = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Error("Could not unprovision", ex, nameof(Unprovision));
            }
            finally
            {
                try
                {
                    // A declined or failed request sets IsProvisioned back to true. The inner try
                    // keeps an exception from a handler from escaping this async void method.
                    SetProvisionResult(!isUnprovisioned);
                    ShowUnprovisionButton = true;
                    disableMenuEvent?.Invoke(false);
                    IsWorking = false;
                    if (answer)
                    {
                        ShowUnprovisionResult();
                    }
                }
                catch (Exception ex)
                {
                    Logging.Error("Could not unprovision", ex, nameof(Unprovision));
                }
            }
        }

        /// <summary>
        /// Returns true while no more than 1000 ms have passed since the first null response. With
        /// instant calls at 300 ms spacing, nulls at 0, 300, 600 and 900 ms retry and the one at
        /// 1200 ms stops.
        /// </summary>
        bool ShouldRetry()
        {
            if (_initialRefreshMessageTime == DateTime.MinValue)
            {
                _initialRefreshMessageTime = DateTime.UtcNow;
            }

            bool retry = _initialRefreshMessageTime >= DateTime.UtcNow.AddMilliseconds(-REFRESH_MESSAGE_STATUS_RETRY_PERIOD_IN_MS);

            Logging.Debug(retry ? "Retrying..." : "Not retrying...", nameof(ShouldRetry));
            return retry;
        }

        /// <summary>
        /// Resolves a country for a prefix in stages: a country whose sub-code begins the number,
        /// then one with an empty sub-code, then the current country, and finally the first country
        /// for the prefix. Returns an empty string when the prefix is blank or matches no country.
        /// </summary>
        string GetCountryNameFromPhoneNumber(string prefix, string phoneNumber, string currentCountryName)
        {
            string countryName = string.Empty;
            var callingCountries = string.IsNullOrWhiteSpace(prefix) ? null : CountryUtil.Countries.Where(x => x.CallingCode == prefix).ToList();

            // Match with prefix was found.
            if (callingCountries != null && callingCountries.Any())
            {
                string countryCode = string.Empty;
                // The emptiness check reads the PhoneNumber property, while the matching below
                // uses the phoneNumber parameter.
                if (!string.IsNullOrWhiteSpace(PhoneNumber))
                {
                    // Try to determine which phone number is being entered.
                    bool found = false;
                    foreach (var country in callingCountries)
                    {
                        // The break only leaves the current country's sub-code list, so when
                        // several countries match, the last one in list order is kept.
                        foreach (var subCode in country.SubCallingCode)
                        {
                            if (!string.IsNullOrWhiteSpace(subCode) && phoneNumber.StartsWith(subCode))
                            {
                                countryCode = country.CountryCode;
                                countryName = country.CountryName;
                                found = true;
                                break;
                            }
                        }
                    }

                    // Sub country code not found, set before empty.
                    if (!found)
                    {
                        foreach (var country in callingCountries)
                        {
                            foreach (var subCode in country.SubCallingCode)
                            {
                                if (string.IsNullOrWhiteSpace(subCode))
                                {
                                    countryCode = country.CountryCode;
                                    countryName = country.CountryName;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Use previous country because the value resolved above is either a)prefix b)prefix+number
                if (string.IsNullOrWhiteSpace(countryCode) && !string.IsNullOrWhiteSpace(currentCountryName))
                {
                    countryCode = CountryUtil.GetCountryCodeFromName(currentCountryName);
                    countryName = currentCountryName;
                }

                // This last valiidation is to ensure given prefix is valid otherwise choose first in this regions list.
                if (callingCountries.All(x => x.CountryCode != countryCode))
                {
                    countryName = callingCountries.First().CountryName;
                }
            }

            return countryName;
        }

        CountryUtil.CountryPair GetCountryPair(string countryName)
        {
            return CountryUtil.Countries.FirstOrDefault(x => x.CountryName == countryName);
        }

        CountryUtil.CountryPair GetCountryPairFromCountryCode(string countryCode)
        {
            // Upper-cases the input so a lower-case ISO code still matches; a null code throws
            // here.
            return CountryUtil.Countries.FirstOrDefault(x => x.CountryCode == countryCode.ToUpper());
        }

        string TryGetPhonePrefixFromCountryCode(string countryCode)
        {
            // Null when no country has that code.
            return GetCountryPairFromCountryCode(countryCode)?.CallingCode;
        }

        /// <summary>
        /// Sets the field and raises the notification instead of using the PhoneNumberCountryName
        /// setter, which would call UpdatePhonePrefixAndNotify a second time.
        /// </summary>
        void UpdateCountryNameAndNotify(string phoneNumberPrefix, string phoneNumber, string currentCountryName)
        {
            var countryName = GetCountryNameFromPhoneNumber(phoneNumberPrefix, phoneNumber, currentCountryName);
            if (countryName != currentCountryName)
            {
                _phoneNumberCountryName = countryName;
                NotifyPropertyChanged(nameof(PhoneNumberCountryName));
            }
            UpdatePhonePrefixAndNotify(countryName);
        }

        void UpdatePhonePrefixAndNotify(string countryName)
        {
            if (!string.IsNullOrWhiteSpace(countryName))
            {
                var prefix = GetCountryPair(countryName).CallingCode;
                // Notifies only on a real change, so assigning the same prefix causes no extra
                // update.
                if (prefix != _phoneNumberPrefix)
                {
                    _phoneNumberPrefix = prefix;
                    NotifyPropertyChanged(nameof(PhoneNumberPrefix));
                }
            }
        }

        /// <summary>
        /// Runs as async void. It polls delivery status until a final state, and a null response is
        /// retried within the ShouldRetry window before the attempt is failed. Each pass ends by
        /// showing the received status.
        /// </summary>
        async void StartStatusRefresh()
        {
			bool keepPolling;
			do
			{
				var statusFeedback = await _messagesClient.GetStatusFeedbackAsync();

                if (statusFeedback == null)
                {
                    Logging.Debug("Response received with status = null", nameof(StartStatusRefresh));
                    if (ShouldRetry())
                    {
                        keepPolling = true;
                        StatusMessage = string.Empty;
                        RemainingTimeMessage = string.Empty;
                        await Task.Delay(REFRESH_MESSAGE_STATUS_INTERVAL_IN_MS);
                        // In a do-while, continue jumps to the loop test, so keepPolling must be
                        // set first.
                        continue;
                    }

                    SetProvisionResult(false);
                    ShowProvisioningResult(false);
                    break;
                }

                Logging.Debug($"Response received with status = {statusFeedback.Status}", nameof(StartStatusRefresh));
                switch (statusFeedback.Status)
				{
					case Client.Status.None:
					case Client.Status.Skipped:
						keepPolling = false;
						break;
                    case Client.Status.ErrorQueued:
						keepPolling = false;
						break;
					case Client.Status.Unknown:
					case Client.Status.Queued:
					case Client.Status.Sending:
						// The message is still in flight: the status is shown before the pause and
						// shown again after it.
						keepPolling = true;
                        UpdateStatus(statusFeedback.Status);
                        await Task.Delay(REFRESH_MESSAGE_STATUS_INTERVAL_IN_MS);
						break;
					case Client.Status.Sent:
						keepPolling = false;
                        Logging.Debug($"Remaining time = {statusFeedback.RemainingTime} seconds", nameof(StartStatusRefresh));

                        // A positive remaining time starts the countdown; zero or less means the
                        // OTP is already unusable, so the attempt fails.
                        if (statusFeedback.RemainingTime > 0)
                        {
                            IsStatusTimerStarted = true;
                            _statusRemainingTimeStart = DateTime.UtcNow;
                            _statusRemainingTime = TimeSpan.FromSeconds(statusFeedback.RemainingTime);
                            // Device.StartTimer calls UpdateRemainingTime on the main thread every
                            // 300 ms until it returns false.
                            Device.StartTimer(TimeSpan.FromMilliseconds(REFRESH_MESSAGE_STATUS_INTERVAL_IN_MS), UpdateRemainingTime);
                        }
                        else
                        {
                            SetProvisionResult(false);
                            ShowProvisioningResult(false);
                        }
                        break;
                    default:
						keepPolling = false;
                        Logging.Error($"Invalid '{statusFeedback.Status}' value returned", nameof(StartStatusRefresh));
						break;
				}

                UpdateStatus(statusFeedback.Status);
            } while (keepPolling);
		}

        void UpdateStatus(Client.Status status)
        {
            // For example, Sending shows as "Sending..." and Queued as "Queued".
            StatusMessage = status.ToString() + (status == Client.Status.Sending ? "..." : string.Empty);
        }

        bool UpdateRemainingTime()
        {
            if (!_settings.IsOpen)
            {
                IsStatusTimerStarted = false;
                return false;
            }

            // Time left is the received period minus the time elapsed since it arrived. Example:
            // 120 s received and 30.5 s elapsed gives 89.5 s, shown as "01:29".
            var remainingTime = (_statusRemainingTime - (DateTime.UtcNow - _statusRemainingTimeStart)).TotalSeconds;
            Logging.Verbose($"{nameof(IsStatusTimerStarted)} = {IsStatusTimerStarted}. Remaining time: {remainingTime} seconds", nameof(UpdateRemainingTime));

            if (IsStatusTimerStarted && remainingTime > 0)
            {
                RemainingTimeMessage = string.Format("{0:mm':'ss}", TimeSpan.FromSeconds(remainingTime));
                return true;
            }
            else
            {
                // When the time runs out while an OTP is still awaited, polling starts again to
                // fetch a new status.
                if (IsOtpRequested && remainingTime <= 0)
                {
                    Logging.Verbose("Time's up!", nameof(UpdateRemainingTime));
                    IsStatusTimerStarted = false;
                    StartStatusRefresh();
                }

                return false;
            }
        }

		static void HideKeyboard()
		{
			// Runs on the main thread because the keyboard service works on the UI.
			Device.BeginInvokeOnMainThread(() => DependencyService.Get<IKeyboardService>().HideKeyboard());
		}
	}
}
