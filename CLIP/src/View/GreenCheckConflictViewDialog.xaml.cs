/*
 * A dialog for resolving conflicts between original and imported labels, one grid row per
 * conflicting view. When the DataContext changes it is cast to GreenImportViewModel, and each
 * handler does nothing while that cast gives null. Selecting a row loads that view's image and
 * sets the two radio buttons from the row's flags. Keys, radio clicks and the bulk buttons call
 * SetSelectedLabel, with true for the original label and false for the imported one, and then
 * re-read the radio buttons from the row. Apply calls ApplyConflictItem and closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CLIP.Annotations;
using CLIP.Model;
using CLIP.Properties;
using CLIP.ViewModel;
using ViDi2.Common.Utilities;

namespace CLIP.View
{
    /// <summary>
    /// GreenCheckConflictViewDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GreenCheckConflictViewDialog : INotifyPropertyChanged
    {
        /// <summary>
        /// Null whenever the DataContext is not a GreenImportViewModel; the key, click and image
        /// methods check it before use.
        /// </summary>
        private GreenImportViewModel _greenImportViewModel;
        private BitmapSource _originalViewImage;
        private BitmapSource _importedViewImage;
        private ConflictItem _selectedConflictItem;

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public GreenCheckConflictViewDialog()
        {
            InitializeComponent();

            // This goes through the setter after InitializeComponent, so the named radio buttons
            // exist and start disabled; ChangeOverlayImage returns at once on null.
            SelectedConflictItem = null;

            // A Preview event tunnels from the dialog down, so these keys reach this handler
            // before the grid acts on them itself.
            PreviewKeyDown += CheckConflictViewDialog_KeyDown;
            DataContextChanged += (sender, args) => { _greenImportViewModel = DataContext as GreenImportViewModel; };
        }

        public BitmapSource OriginalViewImage
        {
            get => _originalViewImage;
            set
            {
                _originalViewImage = value;
                RaisePropertyChanged();
            }
        }

        public BitmapSource ImportedViewImage
        {
            get => _importedViewImage;
            set
            {
                _importedViewImage = value;
                RaisePropertyChanged();
            }
        }

        public ConflictItem SelectedConflictItem
        {
            get => _selectedConflictItem;
            // The order is notify, then load the image, then sync the buttons; the last two both
            // read the new value through the property.
            set
            {
                _selectedConflictItem = value;
                RaisePropertyChanged();

                ChangeOverlayImage();
                UpdateRadioButton();
            }
        }

        /// <summary>
        /// The button state always comes from the item's IsOriginSelected and IsImportedSelected
        /// flags, so calling this after SetSelectedLabel shows what the view model stored.
        /// </summary>
        private void UpdateRadioButton()
        {
            if (SelectedConflictItem == null)
            {
                OriginRadioBtn.IsEnabled = false;
                ImportedRadioBtn.IsEnabled = false;
                return;
            }

            OriginRadioBtn.IsEnabled = true;
            ImportedRadioBtn.IsEnabled = true;
            OriginRadioBtn.IsChecked = SelectedConflictItem.IsOriginSelected;
            ImportedRadioBtn.IsChecked = SelectedConflictItem.IsImportedSelected;
        }

        private void CheckConflictViewDialog_KeyDown(object sender, KeyEventArgs e)
        {
            if (_greenImportViewModel == null)
            {
                return;
            }

            if (SelectedConflictItem == null)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Up:
                    // Up wraps to the last row: from index 0 with 5 rows it goes to 4.
                    ConflictDataGrid.SelectedIndex = ConflictDataGrid.SelectedIndex - 1 < 0
                        ? ConflictDataGrid.Items.Count - 1
                        : ConflictDataGrid.SelectedIndex - 1;
                    ConflictDataGrid.ScrollIntoView(SelectedConflictItem);
                    break;
                case Key.Down:
                    // Down wraps to the first row: from index 4 with 5 rows, (4 + 1) % 5 gives 0.
                    ConflictDataGrid.SelectedIndex =
                        (ConflictDataGrid.SelectedIndex + 1) % ConflictDataGrid.Items.Count;
                    ConflictDataGrid.ScrollIntoView(SelectedConflictItem);
                    break;
                case Key.Left:
                    // Left and Right only move the radio buttons; nothing is written to the view
                    // model until Return.
                    OriginRadioBtn.IsChecked = true;
                    ImportedRadioBtn.IsChecked = false;
                    break;
                case Key.Right:
                    OriginRadioBtn.IsChecked = false;
                    ImportedRadioBtn.IsChecked = true;
                    break;
                case Key.Return:
                    // Return stores whichever button is checked, with true meaning original; with
                    // neither checked nothing is stored, and the buttons are then re-read from the
                    // item.
                    if (OriginRadioBtn.IsChecked == true)
                    {
                        _greenImportViewModel.SetSelectedLabel(SelectedConflictItem, true);
                    }
                    else if (ImportedRadioBtn.IsChecked == true)
                    {
                        _greenImportViewModel.SetSelectedLabel(SelectedConflictItem, false);
                    }

                    UpdateRadioButton();
                    break;
                default:
                    // Returning here skips the line below, so other keys stay unhandled.
                    return;
            }

            // The keys listed above are marked handled while a row is selected; other keys reach
            // the grid and the other controls.
            e.Handled = true;
        }

        private void ChangeOverlayImage()
        {
            if (SelectedConflictItem == null)
            {
                return;
            }

            if (_greenImportViewModel == null)
            {
                return;
            }

            // Only OriginalViewImage is set, from the view model's image for the row's ViewKey.
            OriginalViewImage = _greenImportViewModel.GetViewImage(SelectedConflictItem.ViewKey);
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // This is a lifted comparison: if the grid or its Items is null, null <= 0 is false
            // and the method carries on, so it returns early only when the grid exists and has no
            // rows.
            if (ConflictDataGrid?.Items?.Count <= 0)
            {
                return;
            }

            if (_greenImportViewModel == null)
            {
                return;
            }

            // The button's CommandParameter string picks the action; a sender that is not a
            // Button, or an unknown string, matches no case and does nothing.
            switch ((sender as Button)?.CommandParameter as string)
            {
                case "SetBasedOrigin":
                    // This marks every conflict row as original, whether or not it was already
                    // decided.
                    _greenImportViewModel.ConflictViews.ForEach(x =>
                        _greenImportViewModel.SetSelectedLabel(x, true));
                    UpdateRadioButton();
                    break;
                case "SetBasedImported":
                    _greenImportViewModel.ConflictViews.ForEach(x =>
                        _greenImportViewModel.SetSelectedLabel(x, false));
                    UpdateRadioButton();
                    break;
                case "Apply":
                    // With any row still undecided, OK sets the undecided rows to Imported, keeps the
                    // rows already decided, and then applies. Cancel leaves the dialog open.
                    if (_greenImportViewModel.ConflictViews.Any(x => x.SelectedLabel == null))
                    {
                        if (ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>()
                                .ShowWarningBox(Properties.Resources.Warning_Message_CheckConflictDialog_Apply_Pop_Up,
                                    true) ==
                            MessageBoxResult.OK)
                        {
                            // ToList takes a snapshot of the undecided rows before
                            // SetSelectedLabel changes their SelectedLabel, so the Where filter is
                            // not re-evaluated while rows are being changed.
                            _greenImportViewModel.ConflictViews.Where(x => x.SelectedLabel == null).ToList().ForEach(x =>
                                _greenImportViewModel.SetSelectedLabel(x, false));
                            _greenImportViewModel.ApplyConflictItem();

                            Close();
                        }
                    }
                    else
                    {
                        _greenImportViewModel.ApplyConflictItem();

                        Close();
                    }

                    break;
            }
        }

        /// <summary>
        /// Unlike the Left and Right keys, a click commits the choice at once.
        /// </summary>
        private void ToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is ToggleButton tgBtn))
            {
                return;
            }

            if (SelectedConflictItem == null)
            {
                return;
            }

            if (_greenImportViewModel == null)
            {
                return;
            }

            // Either the short name or the full control name is accepted; a toggle with any other
            // name is ignored.
            switch (tgBtn.Name)
            {
                case "Origin":
                case "OriginRadioBtn":
                    _greenImportViewModel.SetSelectedLabel(SelectedConflictItem, true);
                    UpdateRadioButton();
                    break;
                case "Imported":
                case "ImportedRadioBtn":
                    _greenImportViewModel.SetSelectedLabel(SelectedConflictItem, false);
                    UpdateRadioButton();
                    break;
            }
        }
    }
}
