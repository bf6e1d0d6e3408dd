/*
 * Reads class-labelled shapes from a "Labels" array in a JSON file and turns them into masks,
 * drawn as white shapes on black bitmaps of a given size. GetLabels parses the entries into Label
 * objects and fills in a default shape and thickness where those values are empty. GetLabelImage
 * draws every label from a file into one bitmap. LabelToIImages draws one mask per class and
 * LabelToIImage draws all labels into a single mask; both encode their masks and create IImage
 * objects through the service locator. IsValid checks the same keys that GetLabels reads.
 */
using CLIP.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ViDi2;
using ViDi2.Common.Utilities;
using ViDi2.Logging;
using ViDi2.Training.UI.ViewModels;

namespace CLIP
{
    internal static partial class JsonHelper
    {
        internal static class Red
        {
            /// <summary>
            /// Every entry must carry Class, Shape, StrokeThickness and Points. Values are only
            /// read, not parsed, so a non-numeric Class passes here but still empties the result of
            /// GetLabels.
            /// </summary>
            public static bool IsValid(string filePath)
            {
                // The file is opened outside the try, so a missing file throws instead of
                // returning false.
                using (StreamReader r = new StreamReader(filePath))
                {
                    string json = r.ReadToEnd();
                    try
                    {
                        JObject label = JObject.Parse(json);
                        foreach (JObject item in label["Labels"])
                        {
                            item["Class"].ToString();
                            item["Shape"].ToString();
                            item["StrokeThickness"].ToString();
                            item["Points"].ToString();
                        }
                        return true;
                    }
                    catch(Exception ex)
                    {
                        ViDiLogManager.GetLogger(typeof(DatabaseOverviewViewModelBase)).Error(ex);
                        return false;
                    }
                }
            }
            public static List<Label> GetLabels(string filePath)
            {
                List<Label> labels = new List<Label>();

                using (StreamReader r = new StreamReader(filePath))
                {
                    string json = r.ReadToEnd();

                    try
                    {
                        JObject labelJson = JObject.Parse(json);
                        foreach (JToken item in labelJson["Labels"])
                        {
                            // Non-object entries are skipped, although IsValid rejects them.
                            if (!(item is JObject jObject))
                            {
                                continue;
                            }
                            // Only a Shape that is present but empty becomes "rectangle". A
                            // missing key gives null, which does not equal "", so the shape stays
                            // null and later draws nothing.
                            if (jObject["Shape"]?.ToString() == "")
                            {
                                jObject["Shape"] = "rectangle";
                            }

                            if (jObject["StrokeThickness"]?.ToString() == "")
                            {
                                // The default is written back as the string "1.0", which the
                                // invariant-culture conversion below reads as 1.0.
                                jObject["StrokeThickness"] = "1.0";
                            }

                            // A missing Class or StrokeThickness parses an empty string and
                            // throws, which empties the whole result, not just this entry. The
                            // thickness, a number or a string, reads with a dot as the decimal
                            // separator on any culture.
                            Label label = new Label()
                            {
                                Class = ulong.Parse(jObject["Class"]?.ToString() ?? string.Empty),
                                Shape = jObject["Shape"]?.ToString(),
                                Thickness = Convert.ToDouble((jObject["StrokeThickness"] as JValue)?.Value ?? string.Empty, System.Globalization.CultureInfo.InvariantCulture),
                                Points = jObject["Points"]?.ToObject<List<System.Windows.Point>>(),
                            };
                            labels.Add(label);
                        }
                        return labels;
                    }
                    catch(Exception ex)
                    {
                        ViDiLogManager.GetLogger(typeof(DatabaseOverviewViewModelBase)).Error(ex);
                        // A bad file and a file with no labels look the same to callers, since
                        // both give an empty list; GetLabelImage then draws an all-black image.
                        return new List<Label>();
                    }
                }
            }
            /// <summary>
            /// Reads the file through GetLabels and draws all classes together into a bitmap that
            /// the caller owns.
            /// </summary>
            public static Bitmap GetLabelImage(string filePath, int width, int height)
            {
                List<Label> labels = GetLabels(filePath);
                Bitmap bitmapLabel = new Bitmap(width, height);
                using (var graphics = Graphics.FromImage(bitmapLabel))
                {
                    graphics.FillRectangle(Brushes.Black, 0, 0, width, height);
                    foreach (Label label in labels)
                    {
                        // Points are truncated to whole pixels before the empty check. This is
                        // harmless because an empty list converts to an empty array.
                        System.Drawing.Point[] points = label.Points.ConvertAll(input => new System.Drawing.Point((int)input.X, (int)input.Y)).ToArray();
                        // Unlike LabelToIImages and LabelToIImage, a label without points is
                        // skipped here rather than ending the call.
                        if (label.Points.Count <= 0)
                        {
                            continue;
                        }
                        // A shape outside these five names, including null, draws nothing.
                        switch (label.Shape)
                        {
                            case "rectangle":
                                {
                                    // The first two points are opposite corners in either order:
                                    // (30,80) and (70,20) give location (30,20) and size 40×60.
                                    // Fewer than two points throws IndexOutOfRangeException.
                                    var rectangleLocation = new System.Drawing.Point(Math.Min(points[0].X, points[1].X), Math.Min(points[0].Y, points[1].Y));
                                    var rectangleSize = new System.Drawing.Size(Math.Abs(points[0].X - points[1].X), Math.Abs(points[0].Y - points[1].Y));
                                    Rectangle filledRectangle = new Rectangle(rectangleLocation, rectangleSize);
                                    graphics.FillRectangle(Brushes.White, filledRectangle);
                                    break;
                                }
                            case "ellipse":
                                {
                                    var rectangleLocation = new System.Drawing.Point(Math.Min(points[0].X, points[1].X), Math.Min(points[0].Y, points[1].Y));
                                    var rectangleSize = new System.Drawing.Size(Math.Abs(points[0].X - points[1].X), Math.Abs(points[0].Y - points[1].Y));
                                    Rectangle filledRectangle = new Rectangle(rectangleLocation, rectangleSize);
                                    graphics.FillEllipse(Brushes.White, filledRectangle);
                                    break;
                                }
                            case "polygon":
                                graphics.FillPolygon(Brushes.White, points);
                                break;
                            case "line":
                                // A line uses only the first two points, with Thickness as the pen
                                // width.
                                using (var pen = new Pen(Color.White, (float)label.Thickness)) graphics.DrawLine(pen, points[0], points[1]);
                                break;
                            case "polyLine":
                                // DrawLines leaves the polyline open.
                                using (var pen = new Pen(Color.White, (float)label.Thickness)) graphics.DrawLines(pen, points);
                                break;
                        }
                    }
                }
                return bitmapLabel;
            }

            /// <summary>
            /// Returns null for an empty label list. Otherwise it returns one mask per distinct
            /// class, each keyed by a defect name taken from the first defectPixelTable entry whose
            /// Value equals the class cast to int.
            /// </summary>
            public static Dictionary<string, IImage> LabelToIImages(int width, int height, List<Label> labels, List<DefectPixelItem> defectPixelTable, string defaultDefectName)
            {
                if (labels.Any() == false)
                {
                    return null;
                }
                // The distinct class values decide how many masks are made: labels of classes 2, 2
                // and 5 give two masks.
                var classes = labels.Select(x => x.Class).Distinct();
                Dictionary<string, IImage> defects = new Dictionary<string, IImage>();
                foreach (var classNum in classes)
                {
                    string defectName = defectPixelTable.FirstOrDefault(x => (int)classNum == x.Value)?.Name;
                    if (defectName == null)
                    {
                        // Fallback name: defaultDefectName "Defect" with class 3 gives "Defect3".
                        defectName = string.Format("{0}{1}", defaultDefectName, classNum);
                    }

                    // Each class gets its own black canvas, so shapes of different classes never
                    // share an image.
                    using (Bitmap bitmapLabel = new Bitmap(width, height))
                    {
                        using (var graphics = Graphics.FromImage(bitmapLabel))
                        {
                            graphics.FillRectangle(Brushes.Black, 0, 0, width, height);
                            // Only labels of the current class are drawn here, in list order.
                            foreach (Label label in labels.Where(x => x.Class == classNum))
                            {
                                if (label.Points.Count <= 0)
                                {
                                    // One label without points makes the whole method return null
                                    // and drops the masks already built for earlier classes.
                                    return null;
                                }
                                System.Drawing.Point[] points = label.Points.ConvertAll(input => new System.Drawing.Point((int)input.X, (int)input.Y)).ToArray();

                                switch (label.Shape)
                                {
                                    // This uses the same two-corner box as GetLabelImage, and
                                    // fewer than two points throws.
                                    case "rectangle":
                                        {
                                            var rectangleLocation = new System.Drawing.Point(Math.Min(points[0].X, points[1].X), Math.Min(points[0].Y, points[1].Y));
                                            var rectangleSize = new System.Drawing.Size(Math.Abs(points[0].X - points[1].X), Math.Abs(points[0].Y - points[1].Y));
                                            Rectangle filledRectangle = new Rectangle(rectangleLocation, rectangleSize);
                                            graphics.FillRectangle(Brushes.White, filledRectangle);
                                            break;
                                        }
                                    case "ellipse":
                                        {
                                            var rectangleLocation = new System.Drawing.Point(Math.Min(points[0].X, points[1].X), Math.Min(points[0].Y, points[1].Y));
                                            var rectangleSize = new System.Drawing.Size(Math.Abs(points[0].X - points[1].X), Math.Abs(points[0].Y - points[1].Y));
                                            Rectangle filledRectangle = new Rectangle(rectangleLocation, rectangleSize);
                                            graphics.FillEllipse(Brushes.White, filledRectangle);
                                            break;
                                        }
                                    case "polygon":
                                        graphics.FillPolygon(Brushes.White, points);
                                        break;
                                    case "line":
                                        using (var pen = new Pen(Color.White, (float)label.Thickness)) graphics.DrawLine(pen, points[0], points[1]);
                                        break;
                                    case "polyLine":
                                        // DrawLines leaves the path open, as in GetLabelImage and
                                        // LabelToIImage.
                                        using (var pen = new Pen(Color.White, (float)label.Thickness)) graphics.DrawLines(pen, points);
                                        break;
                                }

                            }
                        }
                        // The mask goes through CLIPLib.ImageToByteArray into a stream, and the
                        // factory from ServiceLocator builds the IImage from it. If a second class
                        // resolves to a name already in the dictionary, Add throws
                        // ArgumentException.
                        using (MemoryStream imageStream = new MemoryStream(CLIPLib.CLIPLib.ImageToByteArray(bitmapLabel)))
                        {
                            // The image is handed on in the dictionary, so it is not disposed here.
                            defects.Add(defectName, ServiceLocator.Instance.GetNewInstance<ViDi2.Training.UI.IImageFactory>().Create(imageStream));
                        }
                    }
                }
                return defects;
            }

            /// <summary>
            /// Draws all labels, whatever their class, into a single mask stored under
            /// defaultDefectName.
            /// </summary>
            public static Dictionary<string, IImage> LabelToIImage(int width, int height, List<Label> labels, string defaultDefectName)
            {
                if (labels.Any() == false)
                {
                    return null;
                }
                Dictionary<string, IImage> defects = new Dictionary<string, IImage>();


                using (Bitmap bitmapLabel = new Bitmap(width, height))
                {
                    using (var graphics = Graphics.FromImage(bitmapLabel))
                    {
                        graphics.FillRectangle(Brushes.Black, 0, 0, width, height);
                        // Labels of every class are drawn in white on the same canvas, so class
                        // values make no difference here.
                        foreach (Label label in labels)
                        {
                            if (label.Points.Count <= 0)
                            {
                                // A single label without points returns null for the whole call.
                                return null;
                            }
                            System.Drawing.Point[] points = label.Points.ConvertAll(input => new System.Drawing.Point((int)input.X, (int)input.Y)).ToArray();

                            switch (label.Shape)
                            {
                                case "rectangle":
                                    {
                                        var rectangleLocation = new System.Drawing.Point(Math.Min(points[0].X, points[1].X), Math.Min(points[0].Y, points[1].Y));
                                        var rectangleSize = new System.Drawing.Size(Math.Abs(points[0].X - points[1].X), Math.Abs(points[0].Y - points[1].Y));
                                        Rectangle filledRectangle = new Rectangle(rectangleLocation, rectangleSize);
                                        graphics.FillRectangle(Brushes.White, filledRectangle);
                                        break;
                                    }
                                case "ellipse":
                                    {
                                        var rectangleLocation = new System.Drawing.Point(Math.Min(points[0].X, points[1].X), Math.Min(points[0].Y, points[1].Y));
                                        var rectangleSize = new System.Drawing.Size(Math.Abs(points[0].X - points[1].X), Math.Abs(points[0].Y - points[1].Y));
                                        Rectangle filledRectangle = new Rectangle(rectangleLocation, rectangleSize);
                                        graphics.FillEllipse(Brushes.White, filledRectangle);
                                        break;
                                    }
                                case "polygon":
                                    graphics.FillPolygon(Brushes.White, points);
                                    break;
                                case "line":
                                    using (var pen = new Pen(Color.White, (float)label.Thickness)) graphics.DrawLine(pen, points[0], points[1]);
                                    break;
                                case "polyLine":
                                    using (var pen = new Pen(Color.White, (float)label.Thickness)) graphics.DrawLines(pen, points);
                                    break;
                            }

                        }
                    }
                    // The one entry is keyed by defaultDefectName, and the stream and bitmap are
                    // disposed once the IImage has been created.
                    using (MemoryStream imageStream = new MemoryStream(CLIPLib.CLIPLib.ImageToByteArray(bitmapLabel)))
                    {
                        defects.Add(defaultDefectName, ServiceLocator.Instance.GetNewInstance<ViDi2.Training.UI.IImageFactory>().Create(imageStream));
                    }
                }
                return defects;
            }
        }
    }
}
