/*
 * Holds one labeled view in a form that BinaryFormatter can serialize. The constructor copies the
 * ViewKey's identity, the region contours, the non-null image buffers and two affine matrices into
 * plain properties. ToBytes serializes the object, and Parse reverses this with a binder from
 * CLIPLib. The file overload of Parse decrypts the file, reads the message's labeling info and
 * parses those bytes. ToIImage decodes one stored buffer into an image, and GetBitmap rasterizes
 * the regions into a mask the size of the label.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ViDi2;
using ViDi2.Training;


namespace CLIPLib.Format
{

    [Serializable]
    public class RedLabelFormat
    {

        #region Properties
        public string FileName { get; }
        public string SampleName { get; }
        public uint FrameIndex { get; }
        public int ViewIndex { get; }
        public string LabelTag { get; }
        public IReadOnlyCollection<RedRegion> Regions { get; }

        public Dictionary<string, byte[]> RegionImageBuffers { get; }

        public IReadOnlyCollection<string> KnownClasses { get; }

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
        public RedLabelFormat(ViewKey viewKey, int width, int height, IReadOnlyCollection<ViDi2.IRegion> regions, Dictionary<string, byte[]> regionImageBuffers, string labelTag, Matrix pose, Matrix refPose)
        {
            // Joins the sample name without its extension, the frame index and the view index; for
            // example, sample "a.png", frame 3 and view 0 give "a_3_0".
            FileName = string.Format("{0}_{1}_{2}", Path.GetFileNameWithoutExtension(viewKey.SampleName), viewKey.FrameIndex, viewKey.Index);
            SampleName = viewKey.SampleName;
            FrameIndex = viewKey.FrameIndex;
            ViewIndex = viewKey.Index;
            Width = width;
            Height = height;
            // Each region is rebuilt as a RedRegion from its name, outer contour and inner
            // contours; a null collection leaves Regions null.
            Regions = regions != null ? regions.Select(x => new RedRegion(x.Name, x.Outer, x.Inners)).ToList() : null;
            LabelTag = labelTag;
            // Each matrix is flattened to six values in the order M11, M12, M21, M22, OffsetX,
            // OffsetY.
            PoseMatrix = new double[] { pose.M11, pose.M12, pose.M21, pose.M22, pose.OffsetX, pose.OffsetY };
            RefPoseMatrix = new double[] { refPose.M11, refPose.M12, refPose.M21, refPose.M22, refPose.OffsetX, refPose.OffsetY };

            RegionImageBuffers = new Dictionary<string, byte[]>();
            // regionImageBuffers must not be null. Entries with null values are skipped, and the
            // other arrays are copied, so later changes to the caller's arrays don't reach this
            // label.
            foreach (var kv in regionImageBuffers)
            {
                if (kv.Value == null)
                    continue;
                RegionImageBuffers.Add(kv.Key, new byte[kv.Value.Length]);
                kv.Value.CopyTo(RegionImageBuffers[kv.Key], 0);
            }

            // KnownClasses holds just the keys that kept a buffer, so a class whose buffer was
            // null does not appear.
            KnownClasses = new ReadOnlyCollection<string>(RegionImageBuffers.Keys.ToList());
        }

        public byte[] ToBytes()
        {
            var format = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                // The whole object graph is written, including Regions, so every type reachable
                // from these properties must be serializable.
                format.Serialize(ms, this);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Parses the bytes that make up a red label.
        /// </summary>
        /// <param name="item">Byte data to deserialize into a <see cref="RedLabelFormat"/>.</param>
        /// <returns>Returns a <see cref="RedLabelFormat"/> created from the passed in data.</returns>
        public static RedLabelFormat Parse(byte[] item)
        {
            // The CLIPLib binder decides how stored type names resolve to types while
            // deserializing.
            BinaryFormatter bf = new BinaryFormatter { Binder = CLIPLib.FormatBinder };
            try
            {
                using (MemoryStream ms = new MemoryStream(item))
                {
                    return (RedLabelFormat)bf.Deserialize(ms);
                }
            }
            catch (Exception e)
            {
                // The exception is written to the console and rethrown unchanged.
                Console.WriteLine(e);
                throw;
            }
        }

        public IImage ToIImage(string key)
        {
            // An unknown key gives null rather than an exception.
            if (!RegionImageBuffers.ContainsKey(key))
            {
                return null;
            }

            Bitmap image;
            using (var ms = new MemoryStream(RegionImageBuffers[key]))
            using (var source = Image.FromStream(ms))
            {
                // A copy, so that the image no longer needs the stream.
                image = new Bitmap(source);
            }

            return new FormsImage(image);
        }

        public static RedLabelFormat Parse(string filePath)
        {
            using (var inputStream = CLIPLib.DecryptFile(filePath))
            {
                // The decrypted stream is read as a CLIPFormat message, and the bytes of its
                // LabelingInfo field hold the serialized label.
                return Parse(CLIPFormat.Parser.ParseFrom(inputStream).LabelingInfo.ToByteArray());
            }
        }

        /// <summary>
        /// 레드라벨로부터 바이너리 이미지 데이터를 리턴 합니다.
        /// </summary>
        public static Bitmap GetBitmap(string filePath)
        {
            RedLabelFormat redLabel = Parse(filePath);
            Bitmap imgResult = new Bitmap(redLabel.Width, redLabel.Height);
            // Only the first region's outer contour is checked. When there are no regions, or that
            // contour is empty, a blank bitmap of the label's size is returned.
            if (!(redLabel.Regions?.Count > 0) || !(redLabel.Regions?.FirstOrDefault()?.Outer.Count > 0))
            {
                return imgResult;
            }
            using (Graphics g = Graphics.FromImage(imgResult))
            {
                // Each outer contour is filled white and its inner contours black, which cuts
                // holes. A later region's white fill paints over any earlier hole it overlaps.
                foreach (var region in redLabel.Regions)
                {
                    // outer
                    g.FillPolygon(
                        Brushes.White,
                        region.Outer.ToArray()
                        );
                    // inner
                    foreach (var innerRegion in region.Inner)
                    {
                        g.FillPolygon(
                            Brushes.Black,
                            innerRegion.ToArray()
                            );
                    }
                }
            }

            return imgResult;
        }

    }
}
