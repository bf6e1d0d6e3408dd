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
    public class GreenLabelFormat : ViewFormat
    {
        /// <summary>
        /// Tags of the view; null when the view has none.
        /// </summary>
        public IReadOnlyCollection<string> Tags { get; }

        public GreenLabelFormat(ViewKey viewKey, int width, int height, IReadOnlyCollection<string> tags, Matrix pose, Matrix refPose)
            : base(viewKey, width, height, pose, refPose)
        {
            Tags = tags != null ? new ReadOnlyCollection<string>(tags.ToList()) : null;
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
