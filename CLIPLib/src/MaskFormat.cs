using System;
using ViDi2;
using ViDi2.Training;

namespace CLIPLib.Format
{
    /// <summary>
    /// The mask of a view: its PNG image, or none.
    /// </summary>
    [Serializable]
    public class MaskFormat : ViewFormat
    {
        /// <summary>
        /// PNG bytes of the mask; null when the view has no mask.
        /// </summary>
        public byte[] MaskImageBuffer { get; }

        public MaskFormat(ViewKey viewKey, int width, int height, byte[] maskImageBuffer, Matrix pose, Matrix refPose)
            : base(viewKey, width, height, pose, refPose)
        {
            MaskImageBuffer = (byte[])maskImageBuffer?.Clone();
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
