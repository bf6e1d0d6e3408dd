using System.Windows;
using System.Windows.Controls;

namespace CLIP.View
{
    /// <summary>
    /// GreenFormatImportView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GreenFormatImportView : UserControl
    {
        /// <summary>
        /// Code-behind only. Its DataContext is assigned by GreenImportView.InitViewModel.
        /// </summary>
        public GreenFormatImportView()
        {
            InitializeComponent();
        }
    }
}
