using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace CLIPLib.Format
{
    /// <summary>
    /// A labelled region of a red label: its class name, outline and holes.
    /// </summary>
    [Serializable]
    public class RedRegion
    {
        public string Name { get; }

        public List<PointF> Outer { get; }

        public List<List<PointF>> Inner { get; }

        public RedRegion(string name, IEnumerable<PointF> outer, IEnumerable<IEnumerable<PointF>> inners)
        {
            Name = name;
            Outer = outer.ToList();
            Inner = inners.Select(x => x.ToList()).ToList();
        }
    }
}
