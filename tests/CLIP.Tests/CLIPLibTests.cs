/*
 * Checks that red, green and mask labels survive a round trip through an encrypted label file.
 * Each round-trip fact builds a format object, turns it into bytes with ToBytes, and has Write
 * wrap those bytes in a container file. It then parses the path back and compares every field.
 * Other facts parse raw bytes directly, skipping the container. The last two facts check the
 * label-buffer helpers on tiny bitmaps: pixels whose grey value differs from the given background
 * come out as 255 and the rest as 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using CLIPLib.Format;
using Google.Protobuf;
using ViDi2;
using ViDi2.Training;
using Xunit;

namespace CLIP.Tests
{
    public class CLIPLibTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each fact gets its own randomly named
        /// temp folder, which Dispose then deletes recursively.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        /// <summary>
        /// Sample "part.png", frame 2, view 1; ViewFormat drops the extension and joins the three
        /// parts, so FileName is expected as "part_2_1".
        /// </summary>
        private static readonly ViewKey Key = new ViewKey(new FrameKey("part.png", 2), 1);
        /// <summary>
        /// Six distinct values let the test check the order PoseMatrix keeps: M11, M12, M21, M22,
        /// OffsetX, OffsetY gives {1, 2, 3, 4, 5, 6}.
        /// </summary>
        private static readonly Matrix Pose = new Matrix { M11 = 1, M12 = 2, M21 = 3, M22 = 4, OffsetX = 5, OffsetY = 6 };

        public void Dispose() => Directory.Delete(_dir, true);

        private class Region : IRegion
        {
            public string Name { get; set; }
            public IReadOnlyList<PointF> Outer { get; set; }
            public IReadOnlyList<IReadOnlyList<PointF>> Inners { get; set; }
        }

        /// <summary>Writes a payload the way the export does.</summary>
        private string Write(CLIPFormat.Types.Type type, byte[] payload)
        {
            var path = Path.Combine(_dir, Path.GetRandomFileName());
            // The payload goes into LabelingInfo with the type tag and version 1; Parse(path)
            // reads it back through ReadLabelingInfo before deserializing.
            CLIPLib.CLIPLib.EncryptFile(new CLIPFormat { Type = type, FormatVersion = 1, LabelingInfo = ByteString.CopyFrom(payload) }, path);
            return path;
        }

        [Fact]
        public void RedLabelFileReadsBackWithItsFields()
        {
            // An outline square from (1,1) to (8,8) with a hole from (3,3) to (6,6), so (2,2) lies
            // in the ring and (4,4) lies in the hole.
            var region = new Region
            {
                Name = "scratch",
                Outer = new[] { new PointF(1, 1), new PointF(8, 1), new PointF(8, 8), new PointF(1, 8) },
                Inners = new[] { new[] { new PointF(3, 3), new PointF(6, 3), new PointF(6, 6), new PointF(3, 6) } }
            };
            // Only a "scratch" region is given, and "dent" has a null buffer; KnownClasses is
            // expected to hold "scratch" alone, and the null entry must not break serialization.
            var buffers = new Dictionary<string, byte[]> { { "scratch", new byte[] { 1, 2, 3 } }, { "dent", null } };
            var path = Write(CLIPFormat.Types.Type.RedLabel,
                new RedLabelFormat(Key, 10, 12, new[] { region }, buffers, "bad", Pose, Pose).ToBytes());

            var red = RedLabelFormat.Parse(path);

            // 2u gives FrameIndex's uint type, so both tuples have the same type and all seven
            // fields are compared in one assert.
            Assert.Equal(("part_2_1", "part.png", 2u, 1, 10, 12, "bad"), (red.FileName, red.SampleName, red.FrameIndex, red.ViewIndex, red.Width, red.Height, red.LabelTag));
            Assert.Equal(new double[] { 1, 2, 3, 4, 5, 6 }, red.PoseMatrix);
            Assert.Equal(new[] { "scratch" }, red.KnownClasses);
            Assert.Equal(new byte[] { 1, 2, 3 }, red.RegionImageBuffers["scratch"]);

            // Expected drawing: the ring is white, the hole is black, and (9,11), the last pixel
            // of the 10x12 image outside the outline, is fully transparent; GetPixel there also
            // proves the bitmap has the full size.
            using (var bitmap = RedLabelFormat.GetBitmap(path))
            {
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(2, 2).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(4, 4).ToArgb());
                Assert.Equal(0, bitmap.GetPixel(9, 11).A);
            }
            // A valid serialized stream of the wrong type must throw SerializationException rather
            // than yield a label.
            Assert.Throws<SerializationException>(() => RedLabelFormat.Parse(OtherPayload()));
        }

        /// <summary>A payload that holds no label but some other object.</summary>
        private static byte[] OtherPayload()
        {
            // A Hashtable is a serializable object other than any label format, with a key that
            // resembles a class name.
            using (var ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, new Hashtable { { "scratch", 1 } });
                return ms.ToArray();
            }
        }

        [Fact]
        public void GreenLabelFileReadsBackWithItsFields()
        {
            // default(Matrix) has all six members zero, so RefPoseMatrix is expected as new
            // double[6].
            var path = Write(CLIPFormat.Types.Type.GreenLabel,
                new GreenLabelFormat(Key, 10, 12, new[] { "ok", "scratch" }, Pose, default).ToBytes());

            var green = GreenLabelFormat.Parse(path);

            Assert.Equal(("part_2_1", "part.png", 2u, 1, 10, 12), (green.FileName, green.SampleName, green.FrameIndex, green.ViewIndex, green.Width, green.Height));
            Assert.Equal(new[] { "ok", "scratch" }, green.Tags);
            Assert.Equal(new double[] { 1, 2, 3, 4, 5, 6 }, green.PoseMatrix);
            Assert.Equal(new double[6], green.RefPoseMatrix);
            // Null tags must stay null through serialization instead of turning into an empty
            // collection; Parse(byte[]) is used here, so no file is written.
            Assert.Null(GreenLabelFormat.Parse(new GreenLabelFormat(Key, 1, 1, null, Pose, Pose).ToBytes()).Tags);
            Assert.Throws<SerializationException>(() => GreenLabelFormat.Parse(OtherPayload()));
        }

        [Fact]
        public void MaskFileReadsBackWithItsImage()
        {
            byte[] png;
            // A new bitmap starts fully transparent, so the one white pixel at (1,1) is the only
            // mark to find after the round trip.
            using (var mask = new Bitmap(3, 2))
            {
                mask.SetPixel(1, 1, Color.White);
                png = CLIPLib.CLIPLib.ImageToByteArray(mask);
            }
            var path = Write(CLIPFormat.Types.Type.Mask, new MaskFormat(Key, 3, 2, png, Pose, Pose).ToBytes());

            var format = MaskFormat.Parse(path);

            Assert.Equal(("part_2_1", "part.png", 2u, 1, 3, 2), (format.FileName, format.SampleName, format.FrameIndex, format.ViewIndex, format.Width, format.Height));
            using (var image = new Bitmap(new MemoryStream(format.MaskImageBuffer)))
            {
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(1, 1).ToArgb());
            }
            // A null image yields null bytes, and a null buffer must still be null after the round
            // trip, because the constructor's ?. keeps null.
            Assert.Null(CLIPLib.CLIPLib.ImageToByteArray(null));
            Assert.Null(MaskFormat.Parse(new MaskFormat(Key, 3, 2, null, Pose, Pose).ToBytes()).MaskImageBuffer);
        }

        /// <summary>
        /// Copies the unmanaged bytes that GetLabelBuffer and GetLabelBuffers return as a pointer,
        /// so they can be compared as an array.
        /// </summary>
        private static byte[] Read(IntPtr buffer, int length)
        {
            var bytes = new byte[length];
            Marshal.Copy(buffer, bytes, 0, length);
            return bytes;
        }

        [Fact]
        public void LabelBuffersMarkThePixelsThatDifferFromTheBackground()
        {
            // One row of three greys, 0, 7 and 200, against background 0: x=0 is background and
            // the other two pixels are foreground.
            using (var mask = new Bitmap(3, 1))
            {
                mask.SetPixel(0, 0, Color.FromArgb(0, 0, 0));
                mask.SetPixel(1, 0, Color.FromArgb(7, 7, 7));
                mask.SetPixel(2, 0, Color.FromArgb(200, 200, 200));

                Assert.True(CLIPLib.CLIPLib.CheckHasRegions(mask, 0));
                // The count is the number of foreground pixels, here 2; the buffer has one byte
                // per pixel, 0 for background and 255 otherwise, giving {0, 255, 255}.
                var (buffer, count) = CLIPLib.CLIPLib.GetLabelBuffer(mask, 0);
                Assert.Equal(2, count);
                Assert.Equal(new byte[] { 0, 255, 255 }, Read(buffer, 3));

                // One buffer per distinct non-background grey, keyed by that grey: buffer 7 marks
                // only x=1 and buffer 200 marks only x=2.
                var buffers = CLIPLib.CLIPLib.GetLabelBuffers(mask, 0);
                Assert.Equal(new[] { 7, 200 }, buffers.Keys.OrderBy(x => x));
                Assert.Equal(new byte[] { 0, 255, 0 }, Read(buffers[7], 3));
                Assert.Equal(new byte[] { 0, 0, 255 }, Read(buffers[200], 3));
            }
        }

        [Fact]
        public void ABackgroundOnlyMaskHasNoLabels()
        {
            // Filled white, so with background 255 no pixel differs: no regions, a count of 0 and
            // no buffers.
            using (var mask = new Bitmap(2, 2))
            {
                using (var g = Graphics.FromImage(mask))
                {
                    g.Clear(Color.White);
                }

                Assert.False(CLIPLib.CLIPLib.CheckHasRegions(mask, 255));
                Assert.Equal(0, CLIPLib.CLIPLib.GetLabelBuffer(mask, 255).Item2);
                Assert.Empty(CLIPLib.CLIPLib.GetLabelBuffers(mask, 255));
            }
        }
    }
}
