using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ViDi2;
using ViDi2.Training;

namespace CLIPLib.Format
{
    /// <summary>
    /// The label of a view of a green tool: its tags.
    /// </summary>
    [Serializable]
    public class GreenLabelFormat
    {
        #region Properties
        public string FileName { get; }
        public string SampleName { get; }
        public uint FrameIndex { get; }
        public int ViewIndex { get; }

        /// <summary>
        /// Tags of the view; null when the view has none.
        /// </summary>
        public IReadOnlyCollection<string> Tags { get; }

        public double[] PoseMatrix { get; }

        public double[] RefPoseMatrix { get; }

        /// <summary>
        /// Width of the image.
        /// </summary>
        public int Width { get; }

        /// <summary>
        /// Height of the image.
        /// </summary>
        public int Height { get; }

        #endregion
        public GreenLabelFormat(ViewKey viewKey, int width, int height, IReadOnlyCollection<string> tags, Matrix pose, Matrix refPose)
        {
            FileName = CLIPLib.FileNameOf(viewKey);
            SampleName = viewKey.SampleName;
            FrameIndex = viewKey.FrameIndex;
            ViewIndex = viewKey.Index;
            Width = width;
            Height = height;
            Tags = tags != null ? new ReadOnlyCollection<string>(tags.ToList()) : null;
            PoseMatrix = CLIPLib.ToArray(pose);
            RefPoseMatrix = CLIPLib.ToArray(refPose);
        }

        public byte[] ToBytes()
        {
            return CLIPLib.Serialize(this);
        }

        /// <summary>
        /// Parses the bytes that make up a green label.
        /// </summary>
        public static GreenLabelFormat Parse(byte[] item)
        {
            return CLIPLib.Deserialize<GreenLabelFormat>(item);
        }

        /// <summary>
        /// Parses the encrypted label file at the path.
        /// </summary>
        public static GreenLabelFormat Parse(string filePath)
        {
            return Parse(CLIPLib.ReadLabelingInfo(filePath));
        }
    }
}
