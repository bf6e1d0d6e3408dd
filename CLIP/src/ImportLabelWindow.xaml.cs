/*
 * Shows one of two import views, red or green, according to the tool type carried by each
 * ChangeToolMessage on the default messenger, and hides both for any other type. The host tool
 * chain's preview-mode flag seeds the red view at construction and is then forwarded to the red
 * view's three view models whenever it changes. Status-bar messages tagged "import" are relayed to
 * the host status bar once the window has loaded. Closing only hides the window, so it keeps its
 * state until ClearSelectedFiles resets both views.
 */
using CLIP.Message;
using System.ComponentModel;
using System.Windows;
using ViDi2.Training;
using ViDi2.Training.UI;
using ViDi2.Training.UI.ViewModels;
using ViDi2.UI.ViewModels;

namespace CLIP
{
	public partial class ImportLabelWindow : Window
	{
		public CLIP.View.RedImportView RedImportView => redImportView;
		public CLIP.View.GreenImportView GreenImportView => greenImportView;


		public ImportLabelWindow(IPluginContext pluginContext)
		{
			InitializeComponent();
			DataContext = this;
			var viewModel = pluginContext.MainWindow.ToolChainViewModel;
			viewModel.PropertyChanged += ViewModel_PropertyChanged;
			RedImportView.InitViewModel(viewModel.IsPreviewMode);
			RedImportView.CloseAction += Close;
			// The green view always starts with preview mode off and gets no later preview-mode
			// updates.
			GreenImportView.InitViewModel(false);
			GreenImportView.CloseAction += Close;

			this.Loaded += (o, e) =>
			{
				GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<AddToStatusBarMessage>(this, "import", (s) => pluginContext.MainWindow.StatusBar.Items?.Add(s.Element));
				GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<RemoveFromStatusBarMessage>(this, "import", (s) => pluginContext.MainWindow.StatusBar.Items?.Remove(s.Element));
			};

			// Registered without a token, so it receives only the untagged ChangeToolMessage that
			// Plugin sends, not the copies tagged "red" or "green".
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<ChangeToolMessage>(this, (s) =>
			{
				// A null Element or a null Type falls through to default and hides both views.
				switch (s.Element?.Type)
				{
					case ViDi2.ToolType.Segmenter:
					case ViDi2.ToolType.Locator:
					case ViDi2.ToolType.Measurer:
						RedImportView.Visibility = Visibility.Visible;
						GreenImportView.Visibility = Visibility.Hidden;
						break;
					case ViDi2.ToolType.Detector:
					case ViDi2.ToolType.ColorExtractor:
					case ViDi2.ToolType.Reader:
						RedImportView.Visibility = Visibility.Hidden;
						GreenImportView.Visibility = Visibility.Visible;
						break;
					default:
						RedImportView.Visibility = Visibility.Hidden;
						GreenImportView.Visibility = Visibility.Hidden;
						break;
				}
			});

			Closing += (o, e) =>
			{
				e.Cancel = true;
				Hide();
			};
		}

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ViewModelBase.IsPreviewMode))
			{
				if (sender is ViewModelBase toolChainViewModel)
				{
					this.RedImportView.RedFormatImportViewModel.IsPreviewMode = toolChainViewModel.IsPreviewMode;
					this.RedImportView.RedRegionImportViewModel.IsPreviewMode = toolChainViewModel.IsPreviewMode;
					this.RedImportView.RedJsonImportViewModel.IsPreviewMode = toolChainViewModel.IsPreviewMode;
				}
			}
		}

		public void ClearSelectedFiles()
		{
			RedImportView.ClearSelectedFiles();
			GreenImportView.ClearSelectedFiles();
		}

	}
}
