using System.Windows;
using System.Windows.Controls;
using CLIP.ViewModel;

namespace CLIP.View
{
    /// <summary>
    /// RedFormatImportView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RedFormatImportView : UserControl
    {
        /// <summary>
        /// Code-behind only. Its DataContext is assigned by RedImportView.InitViewModel.
        /// </summary>
        public RedFormatImportView()
        {
            InitializeComponent();
        }
    }
}
