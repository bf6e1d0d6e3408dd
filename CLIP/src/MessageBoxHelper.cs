using System.Windows;
using ViDi2;
using ViDi2.Common.Utilities;
using ViDi2.UI;

namespace CLIP
{
    /// <summary>
    /// Interface for MessageBox wrapper APIs
    /// </summary>
    public class MessageBoxHelper : IMessageBoxHelper
    {
        /// <summary>
        /// Show a error message box
        /// </summary>
        /// <param name="text">Message</param>
        /// <param name="caption">Caption</param>
        /// <returns></returns>
        public MessageBoxResult ShowErrorBox(string text, string caption)
        {
            // Default used if the dispatcher call does not assign a result.
            MessageBoxResult result = MessageBoxResult.OK;
            // Blocks until the user closes the box, so the caller receives the actual button
            // pressed.
            ServiceLocator.Instance.GetExistingInstance<IDispatcher>().InvokeAndBlock(() =>
            {
                // Shown through MessageBox directly rather than the message box service used for
                // warnings.
                result = MessageBox.Show(text, caption, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
            });
            return result;
        }

        /// <summary>
        /// Show a warning message box
        /// </summary>
        /// <param name="text">Message</param>
        /// <param name="useCancelButton">Determine whether the cancel button is used or not</param>
        /// <returns></returns>
        public MessageBoxResult ShowWarningBox(string text, bool useCancelButton = false)
        {
            MessageBoxResult result = MessageBoxResult.OK;
            // Only the button set differs between the two branches: OKCancel when a cancel button
            // is requested, otherwise OK alone.
            if (useCancelButton)
            {
                ServiceLocator.Instance.GetExistingInstance<IDispatcher>().InvokeAndBlock(() =>
                {
                    result = ServiceLocator.Instance.GetNewInstance<IMessageBoxService>().Show(text, Properties.Resources.Caption_Warning, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
                });
            }
            else
            {
                ServiceLocator.Instance.GetExistingInstance<IDispatcher>().InvokeAndBlock(() =>
                {
                    result = ServiceLocator.Instance.GetNewInstance<IMessageBoxService>().Show(text, Properties.Resources.Caption_Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                });
            }
            return result;
        }

        /// <summary>
        /// Show ErrorBox with check of exclusive checkbox checked on export view during exporting
        /// </summary>
        /// <param name="toolType"></param>
        /// <param name="isExclusive"></param>
        /// <returns></returns>
        public MessageBoxResult ShowErrorBoxForExclusiveImport(ToolType toolType, bool isExclusive = false)
        {
            // Result rules: all three green tools show the exclusive warning when isExclusive is
            // set. When it is not, ColorExtractor returns OK while Detector and Reader fall
            // through to No. Every other tool returns No without showing anything.
            switch (toolType)
            {
                case ToolType.ColorExtractor:
                    if (isExclusive)
                        return ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowWarningBox(Properties.Resources.Warning_Message_Import_Multiple_Label_Focused_Exclusive, false);
                    else
                        return MessageBoxResult.OK;
                case ToolType.Detector:
                    if (isExclusive)
                        return ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowWarningBox(Properties.Resources.Warning_Message_Import_Multiple_Label_Focused_Exclusive, false);
                    break;
                case ToolType.Reader:
                    if (isExclusive)
                        return ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowWarningBox(Properties.Resources.Warning_Message_Import_Multiple_Label_Focused_Exclusive, false);
                    break;
                default:
                    break;
            }
            return MessageBoxResult.No;
        }
    }
}
