using System.Windows;
using LocalPDFKit.Services;

namespace LocalPDFKit
{
		/// <summary>
		/// The end user license agreement, shown at start until the current version is accepted.
		/// </summary>
		public partial class EulaWindow : Window
		{
				/// <summary>Version of the agreement this window shows; App checks for the same value.</summary>
				private const string EulaVersion = "1.3";

				private readonly ISettingsService _settings;

				public EulaWindow(ISettingsService settings)
				{
						InitializeComponent();
						_settings = settings;
				}

				private void AcceptButton_Click(object sender, RoutedEventArgs e)
				{
						// The acceptance is saved before the dialog returns, so the agreement is not
						// shown again on the next start.
						_settings.Current.AcceptedEulaVersion = EulaVersion;
						_settings.Save();
						DialogResult = true;
				}

				private void DeclineButton_Click(object sender, RoutedEventArgs e)
				{
						DialogResult = false;
				}
		}
}
