/*
 * Hosts three export view models and switches the window's DataContext among them when a
 * ChangeToolMessage arrives, choosing one by tool type. Closing is cancelled and the window
 * hidden, so every Close call (the button, a view model's CloseAction or an unmatched tool) only
 * hides it. Once loaded, it forwards status-bar add and remove messages sent with the "export"
 * token to the plugin main window's status bar. On each tool change all three models run
 * InitProperties, and the previously selected path is copied into the newly chosen model.
 */
using CLIP.Message;
using CLIP.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using ViDi2.Training.UI;

namespace CLIP
{
    /// <summary>
    /// Interaction logic for ExportWindow.xaml
    /// </summary>
    public partial class ExportWindow : Window
    {
        public RedExportViewModel RedExportViewModel { get; private set; }
        public GreenExportViewModel GreenExportViewModel { get; private set; }
        public BlueExportViewModel BlueExportViewModel { get; private set; }
        public ExportWindow(IPluginContext pluginContext)
        {
            InitializeComponent();
            Closing += (o, e) =>
            {
                // Hiding instead of closing keeps this instance, and its messenger registrations,
                // alive to be shown again.
                e.Cancel = true;
                Hide();
            };

            Loaded += (o, e) =>
            {
                // These handlers are registered in Loaded, so status-bar messages sent before the
                // window first loads are not forwarded here.
                Messenger.Default.Register<AddToStatusBarMessage>(this, "export", s =>
                {
                    pluginContext.MainWindow.StatusBar.Items?.Add(s.Element);
                });

                Messenger.Default.Register<RemoveFromStatusBarMessage>(this, "export", s =>
                {
                    pluginContext.MainWindow.StatusBar.Items?.Remove(s.Element);
                });
            };


            // Initialize the external variables of ExportWindow
            RedExportViewModel = new RedExportViewModel();
            GreenExportViewModel = new GreenExportViewModel();
            BlueExportViewModel = new BlueExportViewModel();

            BlueExportViewModel.CloseAction += Close;
            RedExportViewModel.CloseAction += Close;
            GreenExportViewModel.CloseAction += Close;

            CloseButton.Click += (o, e) => Close();

            Messenger.Default.Register<ChangeToolMessage>(this, s =>
            {
                string tempPath = null;
                // The path is read from the current model before InitProperties runs on all three,
                // then handed to whichever model is chosen below.
                if (DataContext is ExportViewModel ev) tempPath = ev.SelectedPath;
                InitProperties();
                // A null Element gives a null type, which falls to the default branch and hides
                // the window.
                switch (s.Element?.Type)
                {
                    case ViDi2.ToolType.ColorExtractor:
                    case ViDi2.ToolType.Detector:
                    case ViDi2.ToolType.Reader:
                        GreenExportViewModel.SelectedPath = tempPath;
                        DataContext = GreenExportViewModel;
                        cbLabel.Visibility = Visibility.Visible;
                        break;
                    case ViDi2.ToolType.Locator:
                    case ViDi2.ToolType.Measurer:
                    case ViDi2.ToolType.Segmenter:
                        RedExportViewModel.SelectedPath = tempPath;
                        DataContext = RedExportViewModel;
                        cbLabel.Visibility = Visibility.Visible;
                        break;
                    case ViDi2.ToolType.Classifier:
                    case ViDi2.ToolType.Root:
                        BlueExportViewModel.SelectedPath = tempPath;
                        DataContext = BlueExportViewModel;
                        cbLabel.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        // The Closing handler intercepts this call, so the window is only hidden.
                        Close();
                        break;
                }
            });
        }

        /// <summary>
        /// Initialize all properties.
        /// </summary>
        private void InitProperties()
        {
            RedExportViewModel.InitProperties();
            GreenExportViewModel.InitProperties();
            BlueExportViewModel.InitProperties();
        }
    }
}
