/*
 * Modal consent dialog in which the checkbox gates the Continue button. Continuing saves
 * AcceptedAiChatConsent through the settings service and closes with DialogResult true, while
 * cancelling closes with false and leaves the settings unchanged.
 */
using System.Windows;
using LocalPDFKit.Services;

namespace LocalPDFKit
{
		/// <summary>
		/// First-use privacy consent for the AI chat. Accepting records the choice in the app's settings.
		/// </summary>
		public partial class AiConsentWindow : Window
		{
				private readonly ISettingsService _settings;

				public bool Accepted { get; private set; }

				public AiConsentWindow(ISettingsService settings)
				{
						InitializeComponent();
						_settings = settings;
				}

				private void AgreeCheckBox_Changed(object sender, RoutedEventArgs e)
				{
						// IsChecked is a nullable bool, so an indeterminate (null) state counts as
						// unchecked and keeps Continue disabled.
						ContinueButton.IsEnabled = AgreeCheckBox.IsChecked ?? false;
				}

				private void ContinueButton_Click(object sender, RoutedEventArgs e)
				{
						_settings.Current.AcceptedAiChatConsent = true;
						_settings.Save();
						Accepted = true;
						DialogResult = true;
						Close();
				}

				private void CancelButton_Click(object sender, RoutedEventArgs e)
				{
						DialogResult = false;
						Close();
				}
		}
}
