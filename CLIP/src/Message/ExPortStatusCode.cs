/*
 * Export states: ExportStart is set to 1 and ExportStop follows as 2.
 */
namespace CLIP.Message
{
    public enum ExPortStatusCode
    {
        ExportStart = 1,
        ExportStop,
    }
}
