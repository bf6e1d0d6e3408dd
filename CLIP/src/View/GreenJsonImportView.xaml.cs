using System.Windows.Controls;

namespace CLIP.View
{
    /// <summary>
    /// GreenJsonImportView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GreenJsonImportView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML: a grid named Grid with the selected files.
        /// </summary>
        public GreenJsonImportView()
        {
            InitializeComponent();
        }
    }
}
