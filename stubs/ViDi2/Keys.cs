// Stand-in for the host's SDK: the keys of frames and views and the labelled regions, written
// from their callers. Not the host's code.
using System.Collections.Generic;
using System.Drawing;

namespace ViDi2
{
    /// <summary>
    /// One frame of a sample.
    /// </summary>
    public class FrameKey
    {
        public FrameKey(string sampleName, uint frameIndex)
        {
            SampleName = sampleName;
            FrameIndex = frameIndex;
        }

        public string SampleName { get; }

        public uint FrameIndex { get; }
    }

    /// <summary>
    /// A labelled region: its outline and the outlines of its holes.
    /// </summary>
    public interface IRegion
    {
        string Name { get; }

        IReadOnlyList<PointF> Outer { get; }

        IReadOnlyList<IReadOnlyList<PointF>> Inners { get; }
    }
}

namespace ViDi2.Training
{
    /// <summary>
    /// One view of a frame.
    /// </summary>
    public class ViewKey
    {
        public ViewKey(FrameKey frameKey, int index)
        {
            SampleName = frameKey.SampleName;
            FrameIndex = frameKey.FrameIndex;
            Index = index;
        }

        public string SampleName { get; }

        public uint FrameIndex { get; }

        public int Index { get; }

        /// <summary>
        /// The database filter that selects this view alone.
        /// </summary>
        public string ToFilterString()
        {
            return $"sample='{SampleName}' and frame={FrameIndex} and view={Index}";
        }
    }

    /// <summary>
    /// A view key as a database listing returns it.
    /// </summary>
    public class SortedViewKey : ViewKey
    {
        public SortedViewKey(FrameKey frameKey, int index) : base(frameKey, index)
        {
        }
    }
}
