namespace StartupStar
{
    using System.ComponentModel;
    using System.Windows;
    using AbCommons.Models;
    using MinoDor;
    using StartupStar.View.Windows;
    using StartupStar.ViewModel.ViewModels;

    /// <summary>
    /// StartupStar on MinoDor's start sequence: AbstractApplication_Startup creates the app
    /// information, logger, settings and language, then the main window below.
    /// </summary>
    public partial class App : AbstractApplication
    {
        public App()
        {
            InitializeComponent();
        }

        /// <summary>A trial: the days count from the first start.</summary>
        protected override AppInformation CreateAppInformation()
        {
            return new AppInformation
            {
                AppId = 1,
                AppName = "StartupStar",
                Title = "StartupStar",
                CompanyName = "Obrotia",
                Version = 1.0,
                VersionString = "1.0",
                Year = 2026,
                BuildNumber = "1",
                PromoTag = "StartupStar",
                Purpose = Purpose.B2C,
                Features = new Features { Expires = true }
            };
        }

        /// <summary>
        /// The window comes first: it creates the tray icon that the guard, started by the view
        /// models, shows and hides.
        /// </summary>
        protected override Window CreateMainWindow()
        {
            var window = new MainWindow();
            window.DataContext = new MainViewModel();
            return window;
        }

        /// <summary>The translations and resources are merged by App.xaml; nothing else is needed.</summary>
        protected override void AppInitialization()
        {
        }

        /// <summary>A close the window cancelled (it went to the tray) neither stores the window nor shows the tip screen.</summary>
        protected override void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!e.Cancel)
                base.MainWindow_Closing(sender, e);
        }
    }
}
