using System;
using ViDi2;
using ViDi2.Training;

namespace CLIPLib.Format
{
    /// <summary>
    /// The mask of a view: its PNG image, or none.
    /// </summary>
    [Serializable]
    public class MaskFormat
    {
        #region Properties
        public string FileName { get; }
        public string SampleName { get; }
        public uint FrameIndex { get; }
        public int ViewIndex { get; }

        /// <summary>
        /// PNG bytes of the mask; null when the view has no mask.
        /// </summary>
        public byte[] MaskImageBuffer { get; }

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
        public MaskFormat(ViewKey viewKey, int width, int height, byte[] maskImageBuffer, Matrix pose, Matrix refPose)
        {
            FileName = CLIPLib.FileNameOf(viewKey);
            SampleName = viewKey.SampleName;
            FrameIndex = viewKey.FrameIndex;
            ViewIndex = viewKey.Index;
            Width = width;
            Height = height;
            MaskImageBuffer = (byte[])maskImageBuffer?.Clone();
            PoseMatrix = CLIPLib.ToArray(pose);
            RefPoseMatrix = CLIPLib.ToArray(refPose);
        }

        public byte[] ToBytes()
        {
            return CLIPLib.Serialize(this);
        }

        /// <summary>
        /// Parses the bytes that make up a mask.
        /// </summary>
        public static MaskFormat Parse(byte[] item)
        {
            return CLIPLib.Deserialize<MaskFormat>(item);
        }

        /// <summary>
        /// Parses the encrypted mask file at the path.
        /// </summary>
        public static MaskFormat Parse(string filePath)
        {
            return Parse(CLIPLib.ReadLabelingInfo(filePath));
        }
    }
}
