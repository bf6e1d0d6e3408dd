using System.Windows.Controls;

namespace CLIP.View
{
    /// <summary>
    /// MaskImageImportView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MaskImageImportView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML: the background pixel box and the selected files.
        /// </summary>
        public MaskImageImportView()
        {
            InitializeComponent();
        }
    }
}
