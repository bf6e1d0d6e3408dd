/*
 * Reads mask shapes from a "Masks" array in a JSON file and draws them into a black-and-white
 * bitmap. IsValid only checks that every entry has Shape, StrokeThickness and Points; otherwise it
 * logs and returns false. GetMasks turns the entries into Model.Mask objects and returns an empty
 * list on any parse error. GetMaskImage then fills each shape in white on a black canvas of the
 * requested size, using the same shape names and drawing rules as JsonHelper.Red.
 */
using CLIP.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using ViDi2.Logging;
using ViDi2.Training.UI.ViewModels;

namespace CLIP
{
    internal static partial class JsonHelper
    {
        internal static class Mask
        {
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

                        // Each entry is cast to JObject. A non-object entry, a missing key
                        // (ToString on null) or a missing "Masks" array therefore all end in the
                        // catch.
                        foreach (JObject item in label["Masks"])
                        {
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

            public static List<Model.Mask> GetMasks(string filePath)
            {
                List<Model.Mask> masks = new List<Model.Mask>();

                using (StreamReader r = new StreamReader(filePath))
                {
                    string json = r.ReadToEnd();

                    try
                    {
                        JObject maskJson = JObject.Parse(json);
                        foreach (JToken item in maskJson["Masks"])
                        {
                            // Non-object entries are skipped here, although IsValid rejects them.
                            if (!(item is JObject jObject))
                            {
                                continue;
                            }

                            // A missing Shape or Points stays null. A missing or empty
                            // StrokeThickness converts an empty string and throws, which empties
                            // the whole list. Thickness is read with the invariant culture, so
                            // "2.5" is 2.5 on any locale. Unlike Red.GetLabels, an empty Shape is
                            // not replaced with a default.
                            Model.Mask mask = new Model.Mask()
                            {
                                Shape = jObject["Shape"]?.ToString(),
                                Thickness = Convert.ToDouble((jObject["StrokeThickness"] as JValue)?.Value ?? string.Empty, System.Globalization.CultureInfo.InvariantCulture),
                                Points = jObject["Points"]?.ToObject<List<System.Windows.Point>>(),
                            };
                            masks.Add(mask);
                        }
                        return masks;
                    }
                    catch (Exception ex)
                    {
                        ViDiLogManager.GetLogger(typeof(DatabaseOverviewViewModelBase)).Error(ex);
                        return new List<Model.Mask>();
                    }
                }
            }
            /// <summary>
            /// Returns a new bitmap that the caller owns. Every mask needs a non-null Points list,
            /// because it is converted before the empty check.
            /// </summary>
            public static Bitmap GetMaskImage(int width, int height, List<Model.Mask> masks)
            {
                Bitmap bitmapMask = new Bitmap(width, height);
                using (var graphics = Graphics.FromImage(bitmapMask))
                {
                    graphics.FillRectangle(Brushes.Black, 0, 0, width, height);
                    foreach (Model.Mask mask in masks)
                    {
                        // Coordinates are truncated toward zero, so (12.7, 3.9) becomes (12, 3).
                        System.Drawing.Point[] points = mask.Points.ConvertAll(input => new System.Drawing.Point((int)input.X, (int)input.Y)).ToArray();

                        // A mask without points is skipped and leaves the canvas unchanged.
                        if (mask.Points.Count <= 0)
                        {
                            continue;
                        }

                        // A shape outside these five names, including null or an empty string,
                        // draws nothing.
                        switch (mask.Shape)
                        {
                            case "rectangle":
                                {
                                    // The first two points are opposite corners in either order:
                                    // (50,40) and (10,90) give location (10,40) and size 40×50.
                                    // Fewer than two points throws, and extra points are ignored.
                                    var rectangleLocation = new System.Drawing.Point(Math.Min(points[0].X, points[1].X), Math.Min(points[0].Y, points[1].Y));
                                    var rectangleSize = new System.Drawing.Size(Math.Abs(points[0].X - points[1].X), Math.Abs(points[0].Y - points[1].Y));
                                    Rectangle filledRectangle = new Rectangle(rectangleLocation, rectangleSize);
                                    graphics.FillRectangle(Brushes.White, filledRectangle);
                                    break;
                                }
                            case "ellipse":
                                {
                                    // The ellipse is inscribed in the same two-corner box that the
                                    // rectangle uses.
                                    var rectangleLocation = new System.Drawing.Point(Math.Min(points[0].X, points[1].X), Math.Min(points[0].Y, points[1].Y));
                                    var rectangleSize = new System.Drawing.Size(Math.Abs(points[0].X - points[1].X), Math.Abs(points[0].Y - points[1].Y));
                                    Rectangle filledRectangle = new Rectangle(rectangleLocation, rectangleSize);
                                    graphics.FillEllipse(Brushes.White, filledRectangle);
                                    break;
                                }
                            case "polygon":
                                // FillPolygon closes the outline from the last point back to the
                                // first and fills the enclosed area.
                                graphics.FillPolygon(Brushes.White, points);
                                break;
                            case "line":
                                // A line joins only the first two points, with a pen as wide as
                                // Thickness.
                                using (var pen = new Pen(Color.White, (float)mask.Thickness)) graphics.DrawLine(pen, points[0], points[1]);
                                break;
                            case "polyLine":
                                // Open polyline, same as in JsonHelper.Red.
                                using (var pen = new Pen(Color.White, (float)mask.Thickness)) graphics.DrawLines(pen, points);
                                break;
                        }
                    }
                }
                return bitmapMask;
            }
        }
    }
}
