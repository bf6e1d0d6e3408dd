/*
 * Checks JsonHelper's readers for red, green and mask label files, and PngHelper's PNG header
 * reader. Each test writes the JSON or bytes to a file in a per-test temp folder and passes the
 * path, since the readers take paths. Drawn images are probed at single pixels, where white means
 * a shape covers the pixel and black means it does not. Number parsing is also run under a culture
 * whose decimal separator is a comma, to show that thickness does not depend on the current
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CLIP.Model;
using ViDi2.Common.Utilities;
using ViDi2.Training.UI;
using Xunit;

namespace CLIP.Tests
{
    public class JsonHelperTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        /// <summary>
        /// The constructor runs before every test, so the image factory is registered before any
        /// reader that makes an IImage is called.
        /// </summary>
        public JsonHelperTests()
        {
            // The host registers its image factory.
            ServiceLocator.Instance.Register<IImageFactory>(() => new ImageFactory());
        }

        public void Dispose() => Directory.Delete(_dir, true);

        private string Write(string content)
        {
            var path = Path.Combine(_dir, Path.GetRandomFileName());
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Each "x,y" string becomes one corner, so ("0,0", "4,4") gives a rectangle of class cls
        /// from (0,0) to (4,4) with thickness 1.
        /// </summary>
        private static Label Rectangle(ulong cls, string from, string to) => new Label
        {
            Class = cls, Shape = "rectangle", Thickness = 1,
            Points = new[] { from, to }.Select(System.Windows.Point.Parse).ToList()
        };

        /// <summary>Reads on a culture whose decimal separator is a comma.</summary>
        private static T OnCommaCulture<T>(Func<T> read)
        {
            // The old culture is restored in finally, so a failing read does not leave later tests
            // on this thread running under de-DE.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                return read();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RedIsValidNeedsEveryField()
        {
            // A label needs Class, Shape, StrokeThickness and Points; the second file lacks Class
            // and must be rejected.
            Assert.True(JsonHelper.Red.IsValid(Write(@"{""Labels"":[{""Class"":1,""Shape"":""polygon"",""StrokeThickness"":2,""Points"":[""0,0"",""4,0"",""4,4""]}]}")));
            Assert.False(JsonHelper.Red.IsValid(Write(@"{""Labels"":[{""Shape"":""polygon"",""StrokeThickness"":2,""Points"":[""0,0""]}]}")));
        }

        [Fact]
        public void RedGetLabelsFillsEmptyShapeAndThicknessAndGivesNothingForAFileItCantRead()
        {
            // Shape and StrokeThickness given as empty strings are expected to become "rectangle"
            // and 1.0, and Class 3 is read as a ulong.
            var label = JsonHelper.Red.GetLabels(Write(@"{""Labels"":[{""Class"":3,""Shape"":"""",""StrokeThickness"":"""",""Points"":[""1,2"",""5,6""]}]}")).Single();

            Assert.Equal((3ul, "rectangle", 1.0), (label.Class, label.Shape, label.Thickness));
            Assert.Equal(new[] { new System.Windows.Point(1, 2), new System.Windows.Point(5, 6) }, label.Points);
            // Text that is not JSON gives an empty list rather than an exception.
            Assert.Empty(JsonHelper.Red.GetLabels(Write("not json")));

            // Thickness appears once as the string "2.5" and once as a number; under de-DE a
            // culture-bound parse of "2.5" would give 25, since "." is the group separator there,
            // but both must read 2.5.
            var path = Write(@"{""Labels"":[{""Class"":1,""Shape"":""line"",""StrokeThickness"":""2.5"",""Points"":[""0,0"",""1,1""]},{""Class"":1,""Shape"":""line"",""StrokeThickness"":2.5,""Points"":[""0,0"",""1,1""]}]}");
            Assert.Equal(new[] { 2.5, 2.5 }, OnCommaCulture(() => JsonHelper.Red.GetLabels(path)).Select(x => x.Thickness));
        }

        [Fact]
        public void RedPolyLineStaysOpen()
        {
            // An open path (0,0) to (9,0) to (9,9): (5,0) lies on the first segment, and (5,5)
            // lies on the diagonal a closing edge back to (0,0) would draw, so it must stay black.
            var path = Write(@"{""Labels"":[{""Class"":1,""Shape"":""polyLine"",""StrokeThickness"":1,""Points"":[""0,0"",""9,0"",""9,9""]}]}");

            using (var image = JsonHelper.Red.GetLabelImage(path, 10, 10))
            {
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(5, 0).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), image.GetPixel(5, 5).ToArgb());
            }
            // The same open-path expectation through LabelToIImage, which gives a single entry
            // holding an IImage.
            var single = JsonHelper.Red.LabelToIImage(10, 10, JsonHelper.Red.GetLabels(path), "Defect").Single().Value;
            Assert.Equal(Color.White.ToArgb(), single.Bitmap.GetPixel(5, 0).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), single.Bitmap.GetPixel(5, 5).ToArgb());
        }

        [Fact]
        public void RedLabelToIImagesGivesAReadableImagePerClass()
        {
            var labels = new List<Label> { Rectangle(1, "0,0", "4,4"), Rectangle(3, "5,5", "9,9") };
            // Only class 1 has a name in the table; class 3 has none.
            var table = new List<DefectPixelItem> { new DefectPixelItem("Scratch", 1) };

            var images = JsonHelper.Red.LabelToIImages(10, 10, labels, table, "Defect");

            // Class 1 takes its table name and class 3 falls back to the prefix plus its number,
            // "Defect3". Each image holds only its own class, so "Scratch" is black at (7,7).
            Assert.Equal(new[] { "Defect3", "Scratch" }, images.Keys.OrderBy(x => x));
            Assert.Equal(Color.White.ToArgb(), images["Scratch"].Bitmap.GetPixel(2, 2).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), images["Scratch"].Bitmap.GetPixel(7, 7).ToArgb());
            Assert.Equal(Color.White.ToArgb(), images["Defect3"].Bitmap.GetPixel(7, 7).ToArgb());
        }

        [Fact]
        public void RedLabelToIImageDrawsEveryClassIntoOneImage()
        {
            var labels = new List<Label> { Rectangle(1, "0,0", "4,4"), Rectangle(3, "5,5", "9,9") };

            // All classes are drawn into one image under the given name, so both rectangles are
            // white; an empty label list gives null, not an empty result.
            var image = JsonHelper.Red.LabelToIImage(10, 10, labels, "Defect").Single();

            Assert.Equal("Defect", image.Key);
            Assert.Equal(Color.White.ToArgb(), image.Value.Bitmap.GetPixel(2, 2).ToArgb());
            Assert.Equal(Color.White.ToArgb(), image.Value.Bitmap.GetPixel(7, 7).ToArgb());
            Assert.Null(JsonHelper.Red.LabelToIImage(10, 10, new List<Label>(), "Defect"));
        }

        [Fact]
        public void GreenIsValidNeedsIntegerClassesAndAClassListPerImage()
        {
            // Keys of "classes" must be integers ("x" fails), and every image entry must carry a
            // "class" array.
            Assert.True(JsonHelper.Green.IsValid(Write(@"{""classes"":{""0"":""ok""},""images"":{""a.png"":{""class"":[0]}}}")));
            Assert.False(JsonHelper.Green.IsValid(Write(@"{""classes"":{""x"":""ok""},""images"":{""a.png"":{""class"":[0]}}}")));
            Assert.False(JsonHelper.Green.IsValid(Write(@"{""classes"":{""0"":""ok""},""images"":{""a.png"":{}}}")));
        }

        /// <summary>
        /// The images section may appear under any of these three keys, and each must map the same
        /// way.
        /// </summary>
        [Theory]
        [InlineData("images")]
        [InlineData("single_image")]
        [InlineData("pair_image")]
        public void GreenGetLabelDictionaryMapsImagesToClassNames(string key)
        {
            var dict = JsonHelper.Green.GetLabelDictionary(Write(@"{""classes"":{""0"":""ok"",""1"":""scratch""},""" + key + @""":{""a.png"":{""class"":[1,0]}}}"));

            // The order of the indices is kept: [1, 0] gives "scratch" and then "ok".
            Assert.Equal(new[] { "scratch", "ok" }, dict["a.png"]);
        }

        [Fact]
        public void MaskGetMasksAndGetMaskImage()
        {
            // A rectangle from (0,0) to (4,4) on a 10x10 image covers (2,2) and leaves (7,7)
            // black.
            var masks = JsonHelper.Mask.GetMasks(Write(@"{""Masks"":[{""Shape"":""rectangle"",""StrokeThickness"":1,""Points"":[""0,0"",""4,4""]}]}"));
            Assert.Equal("rectangle", masks.Single().Shape);

            using (var image = JsonHelper.Mask.GetMaskImage(10, 10, masks))
            {
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(2, 2).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), image.GetPixel(7, 7).ToArgb());
            }
            // A file without a "Masks" array gives an empty list.
            Assert.Empty(JsonHelper.Mask.GetMasks(Write(@"{""Other"":[]}")));
            var path = Write(@"{""Masks"":[{""Shape"":""line"",""StrokeThickness"":""2.5"",""Points"":[""0,0"",""4,4""]}]}");
            Assert.Equal(2.5, OnCommaCulture(() => JsonHelper.Mask.GetMasks(path)).Single().Thickness);
        }
    }

    public class PngHelperTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>A PNG signature and IHDR chunk of the given size and colour type.</summary>
        private string Png(int width, int height, byte colourType)
        {
            // The standard 8-byte PNG signature, then the IHDR chunk's length (13) and type, as
            // the summary says.
            var bytes = new List<byte> { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 };
            // PNG stores numbers big-endian; on a little-endian machine, reversing BitConverter's
            // bytes gives that order, so 640 is written as 00 00 02 80.
            bytes.AddRange(Enumerable.Reverse(BitConverter.GetBytes(width)));
            bytes.AddRange(Enumerable.Reverse(BitConverter.GetBytes(height)));
            // Bit depth 8, then the colour type under test; the remaining header fields and
            // checksum are left zero.
            bytes.AddRange(new byte[] { 8, colourType, 0, 0, 0, 0, 0, 0, 0 });
            var path = Path.Combine(_dir, Path.GetRandomFileName());
            File.WriteAllBytes(path, bytes.ToArray());
            return path;
        }

        [Fact]
        public void ReadsSizeAndGreyColourTypeFromTheHeader()
        {
            var grey = Png(640, 480, 0);
            var colour = Png(300, 200, 2);
            // Long enough to cover a header's worth of bytes, so only the missing signature can
            // make it fail: the size reads as (-1, -1).
            var text = Path.Combine(_dir, "a.txt");
            File.WriteAllText(text, "no png here, just some text of some length");

            Assert.Equal((640, 480), PngHelper.GetImageSize(grey));
            Assert.Equal((300, 200), PngHelper.GetImageSize(colour));
            Assert.Equal((-1, -1), PngHelper.GetImageSize(text));
            Assert.True(PngHelper.IsPngHeader(grey));
            // Colour type 0 is greyscale and 2 is truecolour, so IsPngHeader is expected to accept
            // only the grey file.
            Assert.False(PngHelper.IsPngHeader(colour));
            Assert.False(PngHelper.IsPngHeader(text));
        }
    }
}
