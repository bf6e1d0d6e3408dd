using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace CLIP
{
    /// <summary>
    /// Lets the user pick a folder, over WinForms' FolderBrowserDialog.
    /// </summary>
    public class FolderPicker
    {
        /// <summary>
        /// The folder picked by the last ShowDialog that returned true.
        /// </summary>
        public string ResultPath { get; private set; }

        /// <summary>
        /// Shows the dialog over the owner; true when a folder was picked, false when cancelled.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                var ownerWindow = new NativeWindow();
                ownerWindow.AssignHandle(new WindowInteropHelper(owner).Handle);
                try
                {
                    if (dialog.ShowDialog(ownerWindow) != DialogResult.OK)
                    {
                        return false;
                    }
                }
                finally
                {
                    ownerWindow.ReleaseHandle();
                }

                ResultPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
