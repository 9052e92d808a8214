/*
 * Base for purchase-style screens. The constructor checks the price-information input, takes its
 * Language, and builds Buy and Close commands. Subscribing to the language's change event routes
 * every language switch to the derived LanguageChanged. CurrentPrice and DefaultPrice are compared
 * to expose IsPriceOffer. Derived classes supply Buy, LanguageChanged and
 * RetrievePriceInformation, and use the shared response fields and culture for formatting.
 */
using AbCommons.Commands;
using AbCommons.Helper;
using AbCommons.ViewModels;
using MinoDor.Model.Interfaces;
using MinoDor.Model.Pricing.Remote.Models;
using LordaNia;
using AbLog.Commons.Interfaces;
using System;
using System.Globalization;
using System.Windows.Input;

namespace MinoDor.ViewModel.ViewModels
{
    public abstract class PriceInformationBaseViewModel : BaseViewModel
    {
        protected readonly IAbLog _log;
        protected readonly IPriceInformation _priceInformation;
        protected OfferPriceInformationResponse _offerPriceInformationResponse;
        protected PriceInformationResponse _priceInformationResponse;
        /// <summary>
        /// The culture used by derived classes when formatting prices as currency.
        /// </summary>
        protected CultureInfo _cultureInfo = new CultureInfo("de-DE");

        private Language _language;
        /// <summary>
        /// The setter detaches the handler from the previous language before attaching it to the
        /// new one. This keeps at most one subscription from this view model, even when the same
        /// instance is assigned twice.
        /// </summary>
        public Language Language
        {
            get => _language;
            set
            {
                if (_language != null)
                {
                    _language.LanguageChanged -= LanguageChanged;
                }

                _language = value;

                if (_language != null)
                {
                    _language.LanguageChanged += LanguageChanged;
                }
            }
        }

        private double _currentPrice = 0.0;
        public double CurrentPrice
        {
            get => _currentPrice;
            set
            {
                // IsPriceOffer is derived from both prices, so it is re-announced whenever either
                // one changes.
                SetProperty(ref _currentPrice, value);
                InvokePropertyChanged(nameof(IsPriceOffer));
            }
        }

        private double _defaultPrice = 0;
        public double DefaultPrice
        {
            get => _defaultPrice;
            set
            {
                SetProperty(ref _defaultPrice, value);
                InvokePropertyChanged(nameof(IsPriceOffer));
            }
        }

        /// <summary>
        /// True only when both prices are set and differ. For example, current 49.99 against
        /// default 59.99 gives true, while a current price of 0 gives false.
        /// </summary>
        public bool IsPriceOffer => CurrentPrice != 0 && DefaultPrice != 0 && CurrentPrice != DefaultPrice;

        public ICommand BuyCommand { get; }
        public ICommand CloseCommand { get; }

        public event EventHandler OnClose;

        protected abstract void Buy(object obj);
        protected abstract void LanguageChanged(LordaNia.Model.LanguageMeta newLanguage);
        protected abstract void RetrievePriceInformation();

        public PriceInformationBaseViewModel(IAbLog log, IPriceInformation priceInformation)
        {
            // These checks run before any field is assigned. The Language setter below subscribes
            // to priceInformation.Language, which therefore has to exist.
            Guard.ThrowIfNull(priceInformation, nameof(priceInformation));
            Guard.ThrowIfNull(priceInformation.AppInformation, nameof(priceInformation.AppInformation));
            Guard.ThrowIfNull(priceInformation.Language, nameof(priceInformation.Language));

            _log = log;
            _priceInformation = priceInformation;
            // Assigning through the property subscribes the abstract LanguageChanged. From this
            // point a language change calls the derived override, even before the derived
            // constructor has run.
            Language = _priceInformation.Language;

            InitCultureInfo();

            BuyCommand = new RelayCommand(Buy);
            CloseCommand = new RelayCommand(Close);
        }

        /// <summary>
        /// Returns the EUR amount of the matching price entry. An enum value outside the three
        /// handled types throws NotSupportedException.
        /// </summary>
        protected static double GetPriceForLicenseType(Model.Pricing.Remote.Models.LicenseTypePriceInfo info, Model.Pricing.Remote.Enums.LicenseType licenseType)
        {
            switch (licenseType)
            {
                case Model.Pricing.Remote.Enums.LicenseType.CurrentVersion:
                    return info.CurrentVersion.EUR;
                case Model.Pricing.Remote.Enums.LicenseType.SubscriptionYearly:
                    return info.SubscriptionYearly.EUR;
                case Model.Pricing.Remote.Enums.LicenseType.Lifetime:
                    return info.Lifetime.EUR;
                default:
                    throw new NotSupportedException("Unknown pricing license type provided");
            }
        }

        /// <summary>
        /// This overload matches the RelayCommand delegate signature. The parameterless Close
        /// raises OnClose and does nothing when no handler is attached.
        /// </summary>
        protected void Close(object obj)
        {
            Close();
        }

        protected void Close()
        {
            OnClose?.Invoke(this, EventArgs.Empty);
        }

        private void InitCultureInfo()
        {
        }
    }
}
