/*
 * Pairs a defect class name with the pixel value that marks that class in an imported region
 * image.
 */
namespace CLIP.Model
{
    public class DefectPixelItem
    {
        public string Name { get; set; }
        public int Value { get; set; }

        public DefectPixelItem(string name, int value)
        {
            Name = name;
            Value = value;
        }
    }
}
