using System.Windows.Controls;

namespace CLIP.View
{
    /// <summary>
    /// MaskJsonImportView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MaskJsonImportView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML: a grid named Grid with the selected files.
        /// </summary>
        public MaskJsonImportView()
        {
            InitializeComponent();
        }
    }
}
