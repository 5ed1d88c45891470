using System;
using System.IO;
using System.Linq;
using System.Windows;
using LocalPDFKit.Ai;
using LocalPDFKit.Helpers;
using LocalPDFKit.Licensing;
using LocalPDFKit.Services;
using LocalPDFKit.ViewModels;

namespace LocalPDFKit
{
		public partial class App : Application
		{
				private static readonly string CrashLogPath = Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LocalPDFKit", "crash.log");

				protected override void OnStartup(StartupEventArgs e)
				{
						// Headless regression check; never reaches the UI.
						if (e.Args.Contains("--selftest"))
						{
								// Exit code 0 means the self-test passed and 1 means it failed; no
								// window is created.
								Environment.ExitCode = SelfTest.Run() ? 0 : 1;
								Shutdown();
								return;
						}

						base.OnStartup(e);

						// Report the failure instead of vanishing without a trace.
						DispatcherUnhandledException += OnDispatcherUnhandledException;
						// Errors from other threads are only logged, with no message to the user.
						// An ExceptionObject that is not an Exception is logged as null.
						AppDomain.CurrentDomain.UnhandledException += (_, args) => LogCrash(args.ExceptionObject as Exception);

						// We show our own startup sequence (EULA / license / consent) and then decide whether to open
						// the main window. With the default OnLastWindowClose mode, closing the EULA dialog would drop
						// the app's only window and quit everything before MainWindow has had a chance to load.
						ShutdownMode = ShutdownMode.OnExplicitShutdown;

						WindowsFontResolver.Register();

						ISettingsService settings = new SettingsService();
						settings.Load();

						ThemeService theme = new ThemeService(settings);
						theme.ApplyTheme(settings.Current.Theme);

						// Show the end user license agreement once before the app is usable. On decline we simply
						// exit; the app must never run with no license terms accepted.
						if (settings.Current.AcceptedEulaVersion != "1.3")
						{
								// ShowDialog returns false or null when the window is closed any
								// other way, and both count as declining.
								if (new EulaWindow(settings).ShowDialog() != true)
								{
										Shutdown();
										return;
								}
						}

						IDialogService dialogs = new DialogService(settings);

						// License / trial: once the trial has expired an unactivated user is shown the license
						// window on launch, and leaving it without activating exits.
						ILicenseService license = new LicenseService();
						ITrialService trial = new TrialService();
						IPdfService pdf = new TrialLimitingPdfService(new PdfService(), license);
						IPdfRenderService renderer = new TrialLimitingRenderService(new PdfRenderService(), license);
						IImageToPdfService imageToPdf = new TrialLimitingImageToPdfService(new ImageToPdfService(), license);

						TrialStatus status = trial.GetStatus();
						if (!license.IsLicensed && status.IsExpired)
						{
								LicenseWindow activation = new LicenseWindow(license, status, isOpenedFromUi: false);
								// A true result alone is not enough; the license must actually be
								// active afterwards.
								if (activation.ShowDialog() != true || !license.IsLicensed)
								{
										Shutdown();
										return;
								}
						}

						IAiSettingsStore aiSettings = new AiSettingsStore();

						MainViewModel vm = new MainViewModel(settings, theme, dialogs, pdf, renderer, imageToPdf, license,
								trial, () =>
						{
								// Status is read again on each opening, so the window shows the
								// trial as it stands now, not as it stood at launch.
								TrialStatus current = trial.GetStatus();
								LicenseWindow window = new LicenseWindow(license, current, isOpenedFromUi: true)
								{
										Owner = Current.MainWindow
								};
								window.ShowDialog();
						}, aiSettings, () =>
						{
								// Only a stored acceptance skips the prompt. Cancelling stores
								// nothing, so the user is asked again next time.
								if (settings.Current.AcceptedAiChatConsent)
								{
										return true;
								}
								var consent = new AiConsentWindow(settings) { Owner = Current.MainWindow };
								return consent.ShowDialog() == true && consent.Accepted;
						});

						MainWindow shell = new MainWindow { DataContext = vm };
						// The EULA or licence window, created first, became MainWindow; the dialogs opened
						// later take their Owner from it.
						MainWindow = shell;

						// Hand control back to the normal lifecycle and open the app.
						ShutdownMode = ShutdownMode.OnLastWindowClose;
						shell.Show();
				}

				private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
				{
						LogCrash(e.Exception);
						MessageBox.Show("LocalPDF Kit hit an unexpected error and needs to close.\n\n" + e.Exception.Message
								+ "\n\nDetails were saved to:\n" + CrashLogPath, "LocalPDF Kit", MessageBoxButton.OK, MessageBoxImage.Error);
						// Marking it handled suppresses WPF's default crash path; the app then
						// exits with code 1.
						e.Handled = true;
						Shutdown(1);
				}

				private static void LogCrash(Exception? ex)
				{
						try
						{
								Directory.CreateDirectory(Path.GetDirectoryName(CrashLogPath)!);
								// The log is appended to and never truncated. The timestamp is ISO
								// 8601, and the exception text includes its stack trace.
								File.AppendAllText(CrashLogPath, $"[{DateTime.Now:O}] {ex}\n\n");
						}
						catch
						{
								// If we cannot even log, there is nothing else safe to do.
						}
				}
		}
}
