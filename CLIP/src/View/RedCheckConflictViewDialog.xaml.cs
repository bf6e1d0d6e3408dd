/*
 * Dialog for resolving label conflicts between an existing view and an imported one, one row at a
 * time. It keeps the RedImportViewModel taken from its DataContext. Setting SelectedConflictItem
 * loads both overlay images and syncs two pairs of toggle controls to that item's choice. The
 * toggles, arrow keys with Enter, and the bulk buttons all record choices through
 * SetSelectedLabel, where the default or true argument means the original label and false means
 * the imported one. Apply fills in undecided rows, calls ApplyConflictItem and closes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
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
    /// RedCheckConflictViewDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RedCheckConflictViewDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Reassigned on every DataContext change and null unless the context is a
        /// RedImportViewModel; each handler does nothing while it is null.
        /// </summary>
        private RedImportViewModel _redImportViewModel;
        private BitmapSource _originalViewImage;
        private BitmapSource _importedViewImage;
        private RedConflictItem _selectedConflictItem;
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// The window is its own binding source, so the image and selection properties raise change
        /// notifications through this method.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }       
        
        public RedCheckConflictViewDialog()
        {
            InitializeComponent();
            // Going through the setter disables all four toggles before any row is chosen;
            // ChangeOverlayImage returns early on null.
            SelectedConflictItem = null;

            // PreviewKeyDown tunnels, so the window sees arrow keys before the grid can act on
            // them, and the keys it handles are marked handled.
            PreviewKeyDown += CheckConflictViewDialog_KeyDown;
            DataContextChanged += (sender, args) =>
            {
                _redImportViewModel = DataContext as RedImportViewModel;
            };
        }

        public BitmapSource OriginalViewImage
        {
            get => _originalViewImage;
            set
            {
                _originalViewImage = value;
                RaisePropertyChanged(nameof(OriginalViewImage));
            }
        }

        public BitmapSource ImportedViewImage
        {
            get => _importedViewImage;
            set
            {
                _importedViewImage = value;
                RaisePropertyChanged(nameof(ImportedViewImage));
            }
        }

        /// <summary>
        /// The setter notifies bindings first, then reloads the overlay images, then syncs the
        /// toggles, so all three match the new row.
        /// </summary>
        public RedConflictItem SelectedConflictItem
        {
            get => _selectedConflictItem;
            set
            {
                _selectedConflictItem = value;
                RaisePropertyChanged(nameof(SelectedConflictItem));
                ChangeOverlayImage();
                UpdateRadioButton();
            }
        }

        /// <summary>
        /// Both controls in each pair mirror the same item flag; with no row selected, all four are
        /// disabled and keep their last checked state.
        /// </summary>
        private void UpdateRadioButton()
        {
            if (SelectedConflictItem == null)
            {
                Origin.IsEnabled = false;
                OriginRadioBtn.IsEnabled = false;
                Imported.IsEnabled = false;
                ImportedRadioBtn.IsEnabled = false;
            }
            else
            {
                Origin.IsEnabled = true;
                OriginRadioBtn.IsEnabled = true;
                Imported.IsEnabled = true;
                ImportedRadioBtn.IsEnabled = true;

                Origin.IsChecked = SelectedConflictItem.IsOriginSelected;
                OriginRadioBtn.IsChecked = SelectedConflictItem.IsOriginSelected;
                Imported.IsChecked = SelectedConflictItem.IsImportedSelected;
                ImportedRadioBtn.IsChecked = SelectedConflictItem.IsImportedSelected;
            }
        }

        private void CheckConflictViewDialog_KeyDown(object sender, KeyEventArgs e)
        {
            if (_redImportViewModel == null)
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
                    // Up wraps to the end, so with 5 rows index 0 goes to 4.
                    ConflictDataGrid.SelectedIndex = ConflictDataGrid.SelectedIndex - 1 < 0
                        ? ConflictDataGrid.Items.Count - 1
                        : ConflictDataGrid.SelectedIndex - 1;
                    ConflictDataGrid.ScrollIntoView(SelectedConflictItem);
                    break;
                case Key.Down:
                    // Down wraps by modulo, so with 5 rows index 4 goes to 0. Items.Count is at
                    // least one here because a row is selected.
                    ConflictDataGrid.SelectedIndex = (ConflictDataGrid.SelectedIndex + 1) % ConflictDataGrid.Items.Count;
                    ConflictDataGrid.ScrollIntoView(SelectedConflictItem);
                    break;
                case Key.Left:
                    // Left and Right only move the toggles; nothing is recorded in the view model
                    // until Enter.
                    Origin.IsChecked = true;
                    OriginRadioBtn.IsChecked = true;
                    Imported.IsChecked = false;
                    ImportedRadioBtn.IsChecked = false;
                    break;
                case Key.Right:
                    Origin.IsChecked = false;
                    OriginRadioBtn.IsChecked = false;
                    Imported.IsChecked = true;
                    ImportedRadioBtn.IsChecked = true;
                    break;
                case Key.Enter:
                    // Enter records the toggled side, and UpdateRadioButton then reads the flags
                    // back from the item.
                    if (Origin.IsChecked == true)
                    {
                        _redImportViewModel.SetSelectedLabel(SelectedConflictItem);
                    }
                    else if (Imported.IsChecked == true)
                    {
                        _redImportViewModel.SetSelectedLabel(SelectedConflictItem, false);
                    }
                    UpdateRadioButton();
                    break;
                default:
                    return;
            }
            // Marks the keys above handled while a row is selected; other keys pass on.
            e.Handled = true;
        }

        /// <summary>
        /// Both the view model and a selected row are needed; the tuple assignment then sets both
        /// image properties, and each raises its own change notification.
        /// </summary>
        private void ChangeOverlayImage()
        {
            if (SelectedConflictItem == null)
            {
                return;
            }
            if (_redImportViewModel == null)
            {
                return;
            }
            (OriginalViewImage, ImportedViewImage) = _redImportViewModel.GetOverlayImages(SelectedConflictItem.ViewKey, SelectedConflictItem.FilePath);
        }

        /// <summary>
        /// apply 버튼의 이벤트 핸들러
        /// apply 선택 옵션이 null인 경우 MessageBox
        /// parameter에 따른 설정 이벤트: setBasedOrigin/setBasedImported
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // If ConflictDataGrid or Items is null, the lifted comparison is false and execution
            // continues; an empty grid returns here.
            if (ConflictDataGrid?.Items?.Count <= 0) return;
            if (_redImportViewModel == null) return;
            
            // The button's CommandParameter string picks the action; any other value does nothing.
            switch ((sender as System.Windows.Controls.Button)?.CommandParameter as string)
            {
                case "SetBasedOrigin":
                    //conflict되어 보여지는 ViewItem만 설정
                    _redImportViewModel.ConflictViews.ForEach(x => _redImportViewModel.SetSelectedLabel(x, true));
                    // Only the selected row's toggles are refreshed; the other rows show their new
                    // choice through the grid.
                    UpdateRadioButton();
                    break;
                case "SetBasedImported":
                    // This sets every conflict to the imported label, the reverse of the case
                    // above.
                    _redImportViewModel.ConflictViews.ForEach(x => _redImportViewModel.SetSelectedLabel(x, false));
                    UpdateRadioButton();
                    break;
                case "Apply":
                    // If any conflict is still undecided, a warning is shown. On OK, the undecided
                    // conflicts are set to the imported label, the decided ones keep their choice,
                    // and all are applied. Any other answer leaves the dialog open.
                    if (_redImportViewModel.ConflictViews.Any(x => x.SelectedLabel == null) == true)
                    {
                        var result = ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowWarningBox(Properties.Resources.Warning_Message_CheckConflictDialog_Apply_Pop_Up, true);
                        if (result == MessageBoxResult.OK)
                        {
                            // ToList builds the set of undecided rows before SetSelectedLabel
                            // changes their SelectedLabel.
                            _redImportViewModel.ConflictViews.Where(x => x.SelectedLabel == null).ToList().ForEach(x => _redImportViewModel.SetSelectedLabel(x, false));
                            _redImportViewModel.ApplyConflictItem();
                            Close();
                        }
                    }
                    else
                    {
                        // Every conflict already has a label, so the choices are applied without a
                        // prompt.
                        _redImportViewModel.ApplyConflictItem();
                        Close();
                    }
                    break;
            }       
        }

        /// <summary>
        /// Origin, Imported 버튼의 이벤트 핸들러
        /// </summary>
        private void ToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Both controls of a pair lead to the same choice, matched by control Name; an unknown
            // name is ignored.
            var button = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (button == null)
            {
                return;
            }
            if (SelectedConflictItem == null)
            {
                return;
            }
            if (_redImportViewModel == null)
            {
                return;
            }

            switch (button.Name)
            {
                case "Origin":
                case "OriginRadioBtn":
                    // The default argument records the original label.
                    _redImportViewModel.SetSelectedLabel(SelectedConflictItem);
                    UpdateRadioButton();
                    break;
                case "Imported":
                case "ImportedRadioBtn":
                    _redImportViewModel.SetSelectedLabel(SelectedConflictItem, false);
                    UpdateRadioButton();
                    break;
                default:
                    break;
            }
        }
    }
}
