/*
 * Code-behind for the region import screen's defect-pixel grid, built the same way as the JSON
 * import view. The name column and the pixel-value column each get a binding whose rule compares
 * the entry with the other rows. The add button asks RedRegionImportViewModel for a new item only
 * when the grid has no error.
 */
using CLIP.Model;
using CLIP.Properties;
using CLIP.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace CLIP.View
{
    /// <summary>
    /// RedRegionImportView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RedRegionImportView : UserControl
    {
        public RedRegionImportView()
        {
            // Creates DefectPixelTable and DataGridAddButton from the XAML, and both are needed
            // below.
            InitializeComponent();
            // PropertyChanged runs validation on each keystroke, and NotifyOnValidationError
            // raises Validation.Error on failure.
            var classNameBinding = new System.Windows.Data.Binding()
            {
                Path = new System.Windows.PropertyPath("Name"),
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                NotifyOnValidationError = true
            };
            // The weak reference keeps the rule from holding the grid alive. A name counts as a
            // duplicate if any other row already has it.
            classNameBinding.ValidationRules.Add(new ClassNameValidationRule(DefectPixelTable.Items));

            var pixelValueBinding = new System.Windows.Data.Binding()
            {
                Path = new System.Windows.PropertyPath("Value"),
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                NotifyOnValidationError = true
            };
            pixelValueBinding.ValidationRules.Add(new PixelValueValidationRule(DefectPixelTable.Items));

            DataGridAddButton.Click += (o, e) =>
            {
                // An invalid cell blocks the add, and a warning box is shown instead.
                if (DefectPixelTable.HasError())
                {
                    MessageBox.Show(Properties.Resources.Warning_Message_Invalid_Case_Added_Defect_Pixel_Item
                        , Properties.Resources.Caption_Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // Any other DataContext type makes the click a no-op.
                    if (!(DataContext is RedRegionImportViewModel viewModel)) return;
                    viewModel.AddDefectPixelItem();
                    // Rebuilds the grid's view so the new item appears.
                    DefectPixelTable.Items.Refresh();
                }

            };
            (DefectPixelTable.Columns[0] as DataGridBoundColumn).Binding = classNameBinding;
            (DefectPixelTable.Columns[1] as DataGridBoundColumn).Binding = pixelValueBinding;
        }
    }
}
