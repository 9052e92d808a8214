/*
 * Settings page that fills the language list from AbSettings, shows the year and app version, and
 * opens the translation editor, update check, or contact link. Choosing a language sets
 * AbSettings.G.Language. The resulting CurrentLanguageChanged event refreshes the list so its
 * items are drawn again under the new language.
 */
namespace StartupStar.Pages {

	using AbFlexTrans;
	using GuiUtils;
	using StartupStar.Controls;
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	public partial class SettingsPage : UserControl {

		#region Constructors

		public SettingsPage() {
			InitializeComponent();

			m_languageList.Items.Clear();
			foreach (LanguageInfo s in AbSettings.G.GetLanguages()) {
				m_languageList.Items.Add(s);
			}
			m_version.Text = string.Format("{0} ({1})", AbSettings.G.S.Year, AbSettings.G.S.AppVersion);
			m_languageList.SelectedItem = AbSettings.G.Language;
			// Bindings in the page resolve against the "static_C" resource, not against the page
			// itself.
			this.DataContext = this.FindResource("static_C");
			AbSettings.G.CurrentLanguageChanged += LanguageChanged;
		}

		#endregion Constructors

		#region private Methods

		private void LanguageChanged(object sender, EventArgs eventArgs) {
			m_languageList.Items.Refresh();
		}

		private void m_languageList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			this.Cursor = Cursors.Wait;
			AbSettings.G.Language = m_languageList.SelectedItem as LanguageInfo;
			this.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Starts AbFlexTransEditor.exe from the app directory with the argument "default". A
		/// Win32Exception from Process.Start restores the cursor and shows the translator-not-found
		/// message.
		/// </summary>
		private void Link_Click_Language_Missing(object sender, EventArgs e) {
			try {
				this.Cursor = Cursors.Wait;
				string path = Path.Combine(AbSettings.G.GetAppDirectory(), "AbFlexTransEditor.exe");
				Process.Start(path, "default");
				this.Cursor = Cursors.Arrow;
			} catch (Win32Exception) {
				this.Cursor = Cursors.Arrow;
				IMessageBox.Show(C.L.TranslatorNotFound, IMessageBoxImage.Error, MessageBoxButton.OK);
			}
		}

		private void Link_Click(object sender, EventArgs e) {
			// Passes false to App.CheckForUpdates.
			App.CheckForUpdates(false);
		}

		private void button1_Click(object sender, RoutedEventArgs e) {
			// The contact link follows the current language: German picks the German URL, and
			// every other language gets the English one.
			if (C.L.IsGerman()) {
				Helper.CreateProcess(AbSettings.G.S.ContactUrl_de);
			} else {
				Helper.CreateProcess(AbSettings.G.S.ContactUrl_en);
			}
		}


		#endregion private Methods
	}
}
