/*
 * Hosts three Red label import panels, for region PNG images, VPDL Red Label Format files and JSON
 * files, and shows one of them at a time. InitViewModel builds a view model for each panel with
 * its file-dialog filter and the preview flag, routes each one's CloseAction to the host's
 * CloseAction, and sets each panel's DataContext. The Image toggle is checked on Loaded, and
 * CLIP_OnChecked shows the panel for the checked toggle and binds ButtonDockPanel to that panel's
 * view model. ClearSelectedFiles empties all three file lists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CLIP.ViewModel;

namespace CLIP.View
{
    /// <summary>
    /// RedImportView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RedImportView : UserControl, ILabelImportView
    {
        public RedRegionImportViewModel RedRegionImportViewModel { get; private set; }
        public RedFormatImportViewModel RedFormatImportViewModel { get; private set; }
        public RedJsonImportViewModel RedJsonImportViewModel { get; private set; }
        public Action CloseAction { get; set; }

        public RedImportView()
        {
            InitializeComponent();

            CloseButton.Click += (o, e) => CloseAction?.Invoke();
            Loaded += (sender, args) =>
            {
                Image.IsChecked = true;
            };
        }
       
        /// <summary>
        /// Call this before CLIP_OnChecked runs, or the button panel gets a null DataContext.
        /// isPreviewMode is passed to all three view models.
        /// </summary>
        public void InitViewModel(bool isPreviewMode = false)
        {
            RedRegionImportViewModel = new RedRegionImportViewModel("Region Images|*.png;*.PNG", isPreviewMode);
            RedFormatImportViewModel = new RedFormatImportViewModel("VPDL Red Label Formats|*.vrlf", isPreviewMode);
            RedJsonImportViewModel = new RedJsonImportViewModel("Json files|*.json;*.JSON", isPreviewMode);

            // The lambdas read the host's CloseAction when they run, so a handler assigned later
            // is still reached.
            RedRegionImportViewModel.CloseAction += () => CloseAction?.Invoke();
            RedFormatImportViewModel.CloseAction += () => CloseAction?.Invoke();
            RedJsonImportViewModel.CloseAction += () => CloseAction?.Invoke();

            RedRegionImportView.DataContext = RedRegionImportViewModel;
            RedFormatImportView.DataContext = RedFormatImportViewModel;
            RedJsonImportView.DataContext = RedJsonImportViewModel;
        }

        /// <summary>
        /// The null-conditional calls make this a no-op before InitViewModel has run.
        /// </summary>
        public void ClearSelectedFiles()
        {
            RedRegionImportViewModel?.ClearFileList();
            RedFormatImportViewModel?.ClearFileList();
            RedJsonImportViewModel?.ClearFileList();
        }

        public void CLIP_OnChecked(object sender, RoutedEventArgs e)
        {
            // The checks run in order: Image, then CLIP, and the JSON panel otherwise, so it shows
            // whenever neither of the first two toggles is checked.
            if (Image.IsChecked == true)
            {
                RedRegionImportView.Visibility = Visibility.Visible;
                RedFormatImportView.Visibility = Visibility.Hidden;
                RedJsonImportView.Visibility = Visibility.Hidden;
                // ButtonDockPanel follows the visible panel, so its shared buttons act on that
                // panel's view model.
                ButtonDockPanel.DataContext = RedRegionImportViewModel;
            }
            else if (CLIP.IsChecked == true)
            {
                RedRegionImportView.Visibility = Visibility.Hidden;
                RedFormatImportView.Visibility = Visibility.Visible;
                RedJsonImportView.Visibility = Visibility.Hidden;
                ButtonDockPanel.DataContext = RedFormatImportViewModel;
            }


            else
            {
                RedRegionImportView.Visibility = Visibility.Hidden;
                RedFormatImportView.Visibility = Visibility.Hidden;
                RedJsonImportView.Visibility = Visibility.Visible;
                ButtonDockPanel.DataContext = RedJsonImportViewModel;
            }
        }
    }
}
