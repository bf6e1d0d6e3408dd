/*
 * Dialog that lists files from an import view model, either the invalid ones or the ones with no
 * matching view, depending on the constructor flag. The list and message are filled on Loaded from
 * the DataContext, which must be an ImportViewModelBase by then, and the button closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using CLIP.ViewModel;

namespace CLIP.View
{
    /// <summary>
    /// NoViewsNotifyDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NoViewsNotifyDialog : Window
    {
        private bool _isShowInvalidFiles;

        public NoViewsNotifyDialog(bool isInvalid = false)
        {
            InitializeComponent();
            _isShowInvalidFiles = isInvalid;

            // DataContext is read on Loaded rather than in the constructor, so the caller can
            // assign it after construction and before the window is shown.
            Loaded += (sender, args) =>
            {
                if (_isShowInvalidFiles)
                {
                    DataGrid.ItemsSource = (this.DataContext as ImportViewModelBase).Invalids;
                    // The file count is inserted into the resource format string that matches the
                    // chosen list.
                    TextBlock.Text = string.Format(Properties.Resources.Text_NoViewsNotifyDialog_Invalid_Format, (this.DataContext as ImportViewModelBase).InvalidFilesCount);
                }
                else
                {
                    DataGrid.ItemsSource = (this.DataContext as ImportViewModelBase).NoMatches;
                    TextBlock.Text = string.Format(Properties.Resources.Text_NoViewsNotifyDialog_No_Matches, (this.DataContext as ImportViewModelBase).NoMatchesCount);

                }
            };
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
