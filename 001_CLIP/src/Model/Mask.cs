namespace CLIP.Model
{
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// A shape given by its points and thickness, tagged with a class value.
    /// </summary>
    public class Label
    {
        public ulong Class { get; set; }

        public string Shape { get; set; }

        public double Thickness { get; set; }

        public List<Point> Points { get; set; }

        public Label()
        {
            Points = new List<Point>();
        }
    }

    /// <summary>
    /// Holds the same shape data as Label, without a class.
    /// </summary>
    public class Mask
    {
        public string Shape { get; set; }

        public double Thickness { get; set; }

        public List<Point> Points { get; set; }

        public Mask()
        {
            Points = new List<Point>();
        }
    }
}
