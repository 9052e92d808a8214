/*
 * Builds the shared settings view model base from this application's information, its settings
 * store, log and language service, and the value returned by PrinoTiaFacade.GetUserEmail(),
 * passing null as the final constructor argument; it adds no members of its own.
 */
using MinoDor;
using MinoDor.ViewModel.ViewModels.Settings;
using PrinoTia;
using StartupStar.Model;

namespace StartupStar.ViewModel.ViewModels
{
    public class SettingsViewModel : SettingsViewModelBase
    {
        #region Constructor

        /// <summary>
        /// The public constructor for the SettingsViewModel object
        /// </summary>
        public SettingsViewModel() : base
            (
                AbstractApplication.AppInformation, 
                App.Settings, 
                AbstractApplication.Log, 
                AbstractApplication.Language,
                PrinoTiaFacade.GetUserEmail(),
                null
            )
        {
        }

        #endregion Constructor
    }
}
