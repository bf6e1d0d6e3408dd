/*
 * Describes a drawn shape as a shape kind string, a line thickness and a point list. The
 * constructor starts Points empty so that callers can add points without a null check.
 */
using System.Collections.Generic;
using System.Windows;

namespace CLIP.Model
{
    public class Mask
    {
        public Mask()
        {
            Points = new List<Point>();
        }

        /// <summary>
        /// 形狀種類
        /// </summary>
        public string Shape { get; set; }

        /// <summary>
        /// 線條粗細
        /// </summary>
        public double Thickness { get; set; }

        /// <summary>
        /// 點座標
        /// </summary>
        public List<Point> Points { get; set; }
    }
}
