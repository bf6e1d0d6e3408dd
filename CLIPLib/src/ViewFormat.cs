using System;
using ViDi2;
using ViDi2.Training;

namespace CLIPLib.Format
{
    /// <summary>
    /// What GreenLabelFormat and MaskFormat keep of their view: its key, the image size and the poses.
    /// </summary>
    [Serializable]
    public abstract class ViewFormat
    {
        #region Properties
        public string FileName { get; }
        public string SampleName { get; }
        public uint FrameIndex { get; }
        public int ViewIndex { get; }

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
        protected ViewFormat(ViewKey viewKey, int width, int height, Matrix pose, Matrix refPose)
        {
            FileName = string.Format("{0}_{1}_{2}", System.IO.Path.GetFileNameWithoutExtension(viewKey.SampleName), viewKey.FrameIndex, viewKey.Index);
            SampleName = viewKey.SampleName;
            FrameIndex = viewKey.FrameIndex;
            ViewIndex = viewKey.Index;
            Width = width;
            Height = height;
            PoseMatrix = new double[] { pose.M11, pose.M12, pose.M21, pose.M22, pose.OffsetX, pose.OffsetY };
            RefPoseMatrix = new double[] { refPose.M11, refPose.M12, refPose.M21, refPose.M22, refPose.OffsetX, refPose.OffsetY };
        }

        public byte[] ToBytes()
        {
            return CLIPLib.Serialize(this);
        }
    }
}
