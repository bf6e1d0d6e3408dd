/*
 * Label states with fixed numbers: None 0, Good 1 and Bad 2.
 */
namespace CLIP.Model
{
    public enum LabelType
    {
        None = 0,

        Good = 1,

        Bad = 2,
    }
}
