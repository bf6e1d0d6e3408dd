/*
 * Offers three ways to import masks: PNG mask images, .vmf mask format files or JSON files, each
 * with its own view model bound to its own view. CLIP_OnChecked shows the Image view when Image is
 * checked, else the format view when CLIP is checked, else the JSON view, and points
 * ButtonDockPanel at the matching view model. Any view model's CloseAction closes the window, but
 * closing only hides it, so selected files stay until ClearSelectedFiles clears all three lists.
 * Status-bar messages tagged "mask" go to the host status bar after load.
 */
using CLIP.Message;
using CLIP.ViewModel;
using System.Windows;
using ViDi2.Common.Utilities;
using ViDi2.Training.UI;
using ViDi2.Training.UI.ViewModels;

namespace CLIP
{
	public partial class ImportMaskWindow : Window
	{
		public MaskImageImportViewModel MaskImageImportViewModel { get; private set; }
		public MaskFormatImportViewModel MaskFormatImportViewModel { get; private set; }
		public MaskJsonImportViewModel MaskJsonImportViewModel { get; private set; }
		public ImportMaskWindow(IPluginContext context)
		{
			InitializeComponent();
			CloseButton.Click += (o, a) => Close();
			Closing += (o, e) =>
			{
				e.Cancel = true;
				Hide();
			};
			this.Loaded += (s, o) =>
			{
				// Every load selects Image again, whatever was chosen before.
				Image.IsChecked = true;
				GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<AddToStatusBarMessage>(this, "mask", m => context.MainWindow.StatusBar.Items?.Add(m.Element));
				GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<RemoveFromStatusBarMessage>(this, "mask", m => context.MainWindow.StatusBar.Items?.Remove(m.Element));
			};

			MaskImageImportViewModel = new MaskImageImportViewModel("Mask Images|*.png;*.PNG");
			MaskFormatImportViewModel = new MaskFormatImportViewModel("VPDL Mask Formats|*.vmf");
			MaskJsonImportViewModel = new MaskJsonImportViewModel("Json files|*.json;*.JSON");

			MaskImageImportViewModel.CloseAction += Close;
			MaskFormatImportViewModel.CloseAction += Close;
			MaskJsonImportViewModel.CloseAction += Close;
			MaskImageImportView.DataContext = MaskImageImportViewModel;
			MaskFormatImportView.DataContext = MaskFormatImportViewModel;
			MaskJsonImportView.DataContext = MaskJsonImportViewModel;
		}

		public void ClearSelectedFiles()
		{
			MaskImageImportViewModel?.ClearFileList();
			MaskFormatImportViewModel?.ClearFileList();
			MaskJsonImportViewModel?.ClearFileList();
		}

		private void CLIP_OnChecked(object sender, RoutedEventArgs e)
		{
			if (Image.IsChecked == true)
			{
				MaskImageImportView.Visibility = System.Windows.Visibility.Visible;
				MaskFormatImportView.Visibility = System.Windows.Visibility.Hidden;
				MaskJsonImportView.Visibility = System.Windows.Visibility.Hidden;

				// ButtonDockPanel's bindings resolve against the same view model as the visible
				// view.
				ButtonDockPanel.DataContext = MaskImageImportViewModel;
			}
			else if (CLIP.IsChecked == true)
			{
				MaskImageImportView.Visibility = System.Windows.Visibility.Hidden;
				MaskFormatImportView.Visibility = System.Windows.Visibility.Visible;
				MaskJsonImportView.Visibility = System.Windows.Visibility.Hidden;

				ButtonDockPanel.DataContext = MaskFormatImportViewModel;
			}
			else
			{
				MaskImageImportView.Visibility = System.Windows.Visibility.Hidden;
				MaskFormatImportView.Visibility = System.Windows.Visibility.Hidden;
				MaskJsonImportView.Visibility = System.Windows.Visibility.Visible;

				ButtonDockPanel.DataContext = MaskJsonImportViewModel;
			}
		}
	}
}
