using System.Windows;

namespace LocalPDFKit
{
		/// <summary>
		/// The main window; everything it shows comes from its MainViewModel DataContext.
		/// </summary>
		public partial class MainWindow : Window
		{
				public MainWindow()
				{
						InitializeComponent();
				}
		}
}
