/*
 * Sets up the defect-pixel grid of the JSON import screen. The constructor builds bindings for the
 * name and pixel-value columns, and each binding has a rule that checks the typed value against
 * the grid's own rows. It also wires the add button so that RedJsonImportViewModel adds an item
 * only while no cell is failing its rule.
 */
using System.Windows;
using System.Windows.Controls;
using CLIP.Model;
using CLIP.ViewModel;
using CLIP.Properties;

namespace CLIP.View
{
    /// <summary>
    /// RedJsonImportView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RedJsonImportView : UserControl
    {
        public RedJsonImportView()
        {
            // InitializeComponent has to run first, because it creates DefectPixelTable and
            // DataGridAddButton, which every later step uses.
            InitializeComponent();
            // With PropertyChanged, the rule runs on every keystroke instead of when the cell
            // loses focus. NotifyOnValidationError raises the Validation.Error event each time a
            // check fails.
            var classNameBinding = new System.Windows.Data.Binding()
            {
                Path = new System.Windows.PropertyPath("Name"),
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                NotifyOnValidationError = true
            };
            // The rule keeps only a weak reference to the grid's items, so it does not hold the
            // grid alive. It checks the new name against every row but the one being
            // edited.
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
                // While the grid reports an error, the click only shows a warning box and adds
                // nothing.
                if (DefectPixelTable.HasError())
                {
                    MessageBox.Show(Properties.Resources.Warning_Message_Invalid_Case_Added_Defect_Pixel_Item
                        , Properties.Resources.Caption_Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // If the DataContext is not a RedJsonImportViewModel, the click does nothing.
                    if (!(DataContext is RedJsonImportViewModel viewModel)) return;
                    viewModel.AddDefectPixelItem();
                    // Refresh makes the grid rebuild its view of the items, so the item the view
                    // model added shows up as a row.
                    DefectPixelTable.Items.Refresh();
                }

            };
            (DefectPixelTable.Columns[0] as DataGridBoundColumn).Binding = classNameBinding;
            (DefectPixelTable.Columns[1] as DataGridBoundColumn).Binding = pixelValueBinding;
        }
    }
}
