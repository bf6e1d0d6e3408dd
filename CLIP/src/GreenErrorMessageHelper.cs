/*
 * Decides from a ViDi2 tool type whether a multiple-label import may go ahead, and shows a warning
 * box for some of the refused cases.
 */
using static CLIP.Properties.Resources;
namespace CLIP
{
    public static class GreenErrorMessageHelper
    {
        public static bool ShowErrorMessage(ViDi2.ToolType toolType, bool isExclusive = false)
        {
            switch (toolType)
            {
                case ViDi2.ToolType.LocatorFocused:
                    // A focused locator passes only when the import is not exclusive. With
                    // isExclusive set, it warns and returns false.
                    if (isExclusive)
                    {
                        MessageBoxHelper.ShowWarningBox(Warning_Message_Import_Multiple_Label_Focused_Exclusive, false);
                        return false;
                    }
                    break;
                case ViDi2.ToolType.Judge:
                case ViDi2.ToolType.Segmenter:
                    MessageBoxHelper.ShowWarningBox(Warning_Message_Import_Multiple_Label_HDM, false);
                    return false;
                // Any other tool type is refused with no warning.
                default:
                    return false;
            }
            return true;
        }
    }
}
