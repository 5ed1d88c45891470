using System.Windows;
using LocalPDFKit.Licensing;

namespace LocalPDFKit
{
		/// <summary>
		/// Shows the trial or license state and activates a license key.
		/// </summary>
		public partial class LicenseWindow : Window
		{
				private readonly ILicenseService _license;

				public LicenseWindow(ILicenseService license, TrialStatus status, bool isOpenedFromUi)
				{
						InitializeComponent();
						_license = license;
						ShowState(status);
						// At start, leaving this window without a license ends the app, so the button says so.
						CloseButton.Content = isOpenedFromUi ? "Close" : "Exit";
				}

				/// <summary>Fills in the license plan and ID, or the trial state when there is no license.</summary>
				private void ShowState(TrialStatus status)
				{
						if (_license.IsLicensed && _license.License is LicensePayload payload)
						{
								StateText.Text = "Licensed — " + payload.PlanDisplayName;
								LicenseIdText.Text = "License ID: " + payload.LicenseIdDisplay;
								LicenseIdText.Visibility = Visibility.Visible;
						}
						else if (status.IsExpired)
						{
								StateText.Text = "Your trial has ended. Enter a license key to continue.";
						}
						else
						{
								StateText.Text = status.DaysRemaining == 1
										? "Trial: 1 day left"
										: $"Trial: {status.DaysRemaining} days left";
						}
				}

				private void ActivateButton_Click(object sender, RoutedEventArgs e)
				{
						// Only a key the license service accepts closes the window with a true result.
						if (_license.TryActivate(KeyTextBox.Text, out string error))
						{
								DialogResult = true;
								return;
						}
						ErrorText.Text = error;
						ErrorText.Visibility = Visibility.Visible;
				}

				private void CloseButton_Click(object sender, RoutedEventArgs e)
				{
						DialogResult = false;
				}
		}
}
