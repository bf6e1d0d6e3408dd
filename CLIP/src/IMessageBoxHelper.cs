/*
 * Declares the message boxes the code can show, each returning the WPF MessageBoxResult: errors
 * with a caption, optionally cancellable warnings, and import errors tied to a tool type.
 */
using System.Windows;
using ViDi2;
using ViDi2.Training.UI;

namespace CLIP
{
    public interface IMessageBoxHelper
    {
        MessageBoxResult ShowErrorBox(string text, string caption);

        MessageBoxResult ShowWarningBox(string text, bool useCancelButton = false);

        MessageBoxResult ShowErrorBoxForExclusiveImport(ToolType toolType, bool isExclusive = false);

    }
}
