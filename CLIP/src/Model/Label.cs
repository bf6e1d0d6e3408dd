using System.Collections.Generic;
using System.Windows;

namespace CLIP.Model
{
    /// <summary>
    /// One shape label read from the Labels array of an annotation file.
    /// </summary>
    public class Label
    {
        public Label()
        {
            Points = new List<Point>();
        }

        /// <summary>
        /// 分類結果
        /// </summary>
        public ulong Class { get; set; }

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
