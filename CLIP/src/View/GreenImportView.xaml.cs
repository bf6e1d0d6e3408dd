/*
 * Hosts two Green label import panels, one for VPDL Green Format files and one for JSON, and shows
 * one of them at a time. InitViewModel creates a view model for each panel with its file-dialog
 * filter, routes each one's CloseAction to the host's CloseAction, and sets each panel's
 * DataContext. CLIP_OnChecked then chooses the visible panel and binds the shared button panel to
 * its view model. The CLIP toggle is checked on Loaded, and ClearSelectedFiles empties both file
 * lists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CLIP.ViewModel;

namespace CLIP.View
{
    /// <summary>
    /// GreenImportView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GreenImportView : UserControl, ILabelImportView
    {
        public GreenFormatImportViewModel GreenFormatImportViewModel { get; private set; }
        public GreenJsonImportViewModel GreenJsonImportViewModel { get; private set; }
        public Action CloseAction { get; set; }

        public GreenImportView()
        {
            InitializeComponent();

            CloseButton.Click += (o, e) => CloseAction?.Invoke();
            Loaded += (sender, args) =>
            {
                CLIP.IsChecked = true;
            };
        }
       
        /// <summary>
        /// Call this before CLIP_OnChecked runs; otherwise ButtonDockPanel gets a null DataContext.
        /// Calling it again replaces both view models.
        /// </summary>
        public void InitViewModel(bool isPreviewMode = false)
        {
            GreenFormatImportViewModel = new GreenFormatImportViewModel("VPDL Green Format|*.vglf;*.VGLF");
            GreenJsonImportViewModel = new GreenJsonImportViewModel("Json File|*.json;*.JSON");

            // The lambdas read CloseAction when they run, so a handler assigned to the host after
            // this call is still reached.
            GreenFormatImportViewModel.CloseAction += () => CloseAction?.Invoke();
            GreenJsonImportViewModel.CloseAction += () => CloseAction?.Invoke();

            GreenFormatImportView.DataContext = GreenFormatImportViewModel;
            GreenJsonImportView.DataContext = GreenJsonImportViewModel;
        }

        /// <summary>
        /// The null-conditional calls make this a no-op before InitViewModel has run.
        /// </summary>
        public void ClearSelectedFiles()
        {
            GreenFormatImportViewModel?.ClearFileList();
            GreenJsonImportViewModel?.ClearFileList();
        }

        public void CLIP_OnChecked(object sender, RoutedEventArgs e)
        {
            // A false or null toggle state both show the JSON panel.
            if (CLIP.IsChecked == true)
            {
                GreenFormatImportView.Visibility = Visibility.Visible;
                GreenJsonImportView.Visibility = Visibility.Hidden;
                // The button panel follows the visible panel, so its buttons act on that view
                // model.
                ButtonDockPanel.DataContext = GreenFormatImportViewModel;
            }
            else
            {
                GreenFormatImportView.Visibility = Visibility.Hidden;
                GreenJsonImportView.Visibility = Visibility.Visible;
                ButtonDockPanel.DataContext = GreenJsonImportViewModel;
            }
        }
    }
}
