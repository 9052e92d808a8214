/*
 * Exposes a Language for data binding: CurrentLanguage reads and sets the selection, Languages
 * lists the choices, and PropertyChanged tells bindings to re-read them. A selection is applied
 * asynchronously through Language.SetLanguage, and the getter reports it once LanguageChanged
 * fires and raises PropertyChanged for CurrentLanguage.
 */
using LordaNia.Model;
using AbLog.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace LordaNia.ViewModels
{
    public class LanguageViewModel : INotifyPropertyChanged
    {
        readonly Language _language;
        private readonly IAbLog _logger;

        #region Construction

        public LanguageViewModel(IAbLog logger, Language language)
        {
            _logger = logger;
            _language = language;
            // The handler ignores its argument and only raises a notification, so bindings re-read
            // SelectedLanguage.
            _language.LanguageChanged += ReferenceOnLanguageChanged;
            UpdateLanguages();
            UpdateCurrentLanguage();
        }
        #endregion

        #region Translation
        private void ReferenceOnLanguageChanged(LanguageMeta newLanguage)
        {
            UpdateCurrentLanguage();
        }
        #endregion

        #region Fields and Properties

        private void UpdateLanguages()
        {
            OnPropertyChanged("Languages");
        }

        private void UpdateCurrentLanguage()
        {
            OnPropertyChanged("CurrentLanguage");
        }

        public LanguageMeta? CurrentLanguage
        {
            get
            {
                return _language?.SelectedLanguage;
            }
            set
            {
                if (value == null)
                    return;

                // The task isn't awaited, so the setter returns before the switch; choosing the
                // active language raises no LanguageChanged and so no notification.
                _language?.SetLanguage(value.LanguageName)
                    .ContinueWith(result =>
                    {
                        // Only faults reach here; the AggregateException is logged, not rethrown.
                        if (result.Exception != null)
                            _logger?.Error("Error while setting language in LanguageViewModel.", result.Exception);
                    }, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// XmlIgnore keeps XmlSerializer from writing this list; the value is read through on every
        /// access.
        /// </summary>
        [XmlIgnore]
        public List<LanguageMeta>? Languages => _language?.Languages;

        #endregion

        #region NotifyPropertyChanged
        /// <summary>
        /// This event is raised if a property changes its value.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The Method to raise the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The property that changed.</param>
        protected virtual void OnPropertyChanged(string? propertyName)
        {
            // Copying to a local keeps an unsubscribe on another thread from clearing the handler
            // between the null check and the call.
            PropertyChangedEventHandler? handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
