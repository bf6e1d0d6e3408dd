/*
 * Imports region label images into a red-tool database, matching each PNG to a database view by
 * its file name. A run first checks that every matched file has the same size as its view. Then,
 * for each file, it either queues a RedConflictItem when the imported labels differ from those
 * already on the view, or clears the view and writes the new labels. When IsPreviewMode is true,
 * each pixel value in the file becomes its own named defect class through DefectPixelTable;
 * otherwise the file yields a single region under DefaultDefectName. BackGroundPixel and
 * DefectPixelTable are read during each run and again when conflicts are resolved.
 */
namespace CLIP.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using CLIP.Annotations;
    using CLIP.Interfaces;
    using CLIP.Model;
    using ViDi2;
    using ViDi2.Common.Utilities;
    using ViDi2.Training;
    using ViDi2.Training.UI;
    using ViDi2.UI;
    using ContextMenu = System.Windows.Controls.ContextMenu;
    using DataFormats = System.Windows.DataFormats;
    using DragDropEffects = System.Windows.DragDropEffects;
    using DragEventArgs = System.Windows.DragEventArgs;
    using MouseEventArgs = System.Windows.Input.MouseEventArgs;
    using DrawingContext = ViDi2.Training.UI.DrawingContext;

    public class RedRegionImportViewModel : RedImportViewModel, IMultiClassDefectSetViewModel
    {
        private List<DefectPixelItem> _defectPixelTable;
        private int _backGroundPixel;

        /// <summary>
        /// Replacing the list raises a change notification, but adding rows to it does not, because
        /// List itself never notifies.
        /// </summary>
        public List<DefectPixelItem> DefectPixelTable
        {
            get => _defectPixelTable;
            set
            {
                _defectPixelTable = value;
                RaisePropertyChanged(nameof(DefectPixelTable));
            }
        }

        /// <summary>
        /// Appends a row whose name and pixel value are both unused. The constructor seeds the
        /// table with DefaultDefectName at value 0, so the first call tries the name
        /// DefaultDefectName followed by 1 and the value 1, and both are free.
        /// </summary>
        public void AddDefectPixelItem()
        {
            var newIdx = DefectPixelTable.Count;
            var value = DefectPixelTable.Count;
            var newKey = $"{DefaultDefectName}{newIdx}";
            // The name index starts at the row count and climbs until no row has that name. This
            // covers renamed or removed rows that would otherwise produce a duplicate.
            while (DefectPixelTable.Any(x => x.Name == newKey))
            {
                newIdx++;
                newKey = $"{DefaultDefectName}{newIdx}";
            }
            
            // The value climbs separately from the name, so a row added after edits can get a name
            // index and a pixel value that differ.
            while (DefectPixelTable.Any(x => x.Value == value))
            {
                value++;
            }
            DefectPixelTable.Add(new DefectPixelItem(newKey, value));

            // Adding to the list raises nothing by itself, so Name and Value notifications are
            // raised from this view model once per row.
            DefectPixelTable.ForEach(_ =>
            {
                RaisePropertyChanged("Name");
                RaisePropertyChanged("Value");
            });
        }

        public int BackGroundPixel
        {
            get => _backGroundPixel;
            set
            {
                _backGroundPixel = value;
                RaisePropertyChanged(nameof(BackGroundPixel));
            }
        }

        public RedRegionImportViewModel(string fileFilter, bool isPreviewMode) : base(fileFilter, isPreviewMode)
        {
            DefectPixelTable = new List<DefectPixelItem>() {new DefectPixelItem(DefaultDefectName, 0)};
        }

        /// <summary>
        /// Resets the defect table to the single default row along with the file list, so a new
        /// import starts from value 0 again.
        /// </summary>
        public override void ClearFileList()
        {
            base.ClearFileList();
            DefectPixelTable = new List<DefectPixelItem>() {new DefectPixelItem(DefaultDefectName, 0)};
        }

        /// <summary>
        /// Returns false when there is no red database. Files with no view of the same name are
        /// skipped, so an empty selection or a selection with no matches passes.
        /// </summary>
        protected override bool IsSizeMatched()
        {
            if (Database is null)
            {
                return false;
            }

            foreach (var item in SelectedFiles)
            {
                // The file name is wrapped in single quotes to form the database filter, and only
                // the first matching view is compared.
                var imageKey = Database.List($"'{Path.GetFileName(item)}'").FirstOrDefault();
                if (imageKey != null)
                {
                    using var image = Database.GetViewImage(imageKey);
                    var (width, height) = (image.Width, image.Height);
                    var (importedWidth, importedHeight) = PngHelper.GetImageSize(item);
                    if (height != importedHeight || width != importedWidth)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Files with no view of the same name are collected in NoMatches and change nothing in the
        /// database.
        /// </summary>
        protected override void CheckMatchedAndApplyLabel(string filePath)
        {
            var fileName = Path.GetFileName(filePath);
            var imageKey = Database.List($"'{fileName}'").FirstOrDefault();
            if (imageKey is null)
            {
                NoMatches.Add(filePath);
                return;
            }

            if (IsPreviewMode)
            {
                CheckConflictAndApplyMultiLabel(imageKey, filePath);
            }
            else
            {
                CheckConflictAndApplySingleLabel(imageKey, filePath);
            }
        }

        /// <summary>
        /// Turns label buffers keyed by pixel value into buffers keyed by defect name. Pixel values
        /// listed in DefectPixelTable take that row's name, and the rest get generated names. For
        /// example, with rows named DefaultDefectName at 0 and DefaultDefectName plus 1 at 1, and
        /// buffers for 1, 5 and 7: buffer 1 takes DefaultDefectName plus 1, buffer 5 takes
        /// DefaultDefectName plus 0, and buffer 7 skips the taken 1 and takes DefaultDefectName
        /// plus 2.
        /// </summary>
        private Dictionary<string, IntPtr> MatchDefectTableAndBuffer(IReadOnlyDictionary<int, IntPtr> buffers)
        {
            var i = 0;
            var sortedBuffers = buffers.OrderBy(x => x.Key);
            var result = new Dictionary<string, IntPtr>();
            // When several rows share one pixel value, the first row's name is used for it.
            var matchedBuffers = sortedBuffers.Where(x => DefectPixelTable.Any(y => y.Value == x.Key));
            var unMatchedBuffers = sortedBuffers.Except(matchedBuffers);

            foreach (var buffer in matchedBuffers)
            {
                var name = DefectPixelTable.FirstOrDefault(x => x.Value == buffer.Key)?.Name;
                result.Add(name, buffer.Value);
            }

            // Matched names are added first, so generated names only have to avoid those, and the
            // counter keeps rising across buffers.
            foreach (var buffer in unMatchedBuffers)
            {
                var name = $"{DefaultDefectName}{i++}";
                while (result.ContainsKey(name))
                {
                    name = $"{DefaultDefectName}{i++}";
                }
                result.Add(name, buffer.Value);
            }

            return result;
        }

        /// <summary>
        /// Compares the set of defect names already on the view with the set derived from the file.
        /// If they differ, the file is queued as a conflict; otherwise the view's labels are
        /// replaced.
        /// </summary>
        private void CheckConflictAndApplyMultiLabel(ViewKey viewKey, string regionImagePath )
        {
            using var image = new Bitmap(regionImagePath);
            var markingView = Database.GetMarking(viewKey).Views[viewKey.Index];
            bool hasRegions = CLIPLib.CLIPLib.CheckHasRegions(image,BackGroundPixel);
            var labelBuffers = CLIPLib.CLIPLib.GetLabelBuffers(image,BackGroundPixel);
            var convertedLabelBuffers = MatchDefectTableAndBuffer(labelBuffers);
            var originalLabelString = "";
            // A file with no regions counts as good, even if label buffers were returned. The
            // joined names are later split on commas in CheckConflict.
            var importedLabelString = hasRegions ? JoinString(convertedLabelBuffers.Keys) : "good";
            if (markingView is IRedLabeledView imageView)
            {
                originalLabelString = imageView.LabeledRegions.Count > 0
                    ? JoinString(imageView.LabeledRegions.Select(x => x.Name).Distinct())
                    : "good";
                // The conflict check only runs when the view is an IRedLabeledView. Any other view
                // is overwritten without a check.
                if (CheckConflict(originalLabelString, importedLabelString))
                {
                    ConflictViews.Add(new RedConflictItem(viewKey, regionImagePath, originalLabelString, importedLabelString));
                    return;
                }
            }

            // The view is cleared before labeling, so the result reflects only the imported file.
            Database.ClearViews(viewKey.ToFilterString(), ClearViewMode.Clear);
            if (importedLabelString == "good")
            {
                Database.LabelViews(viewKey.ToFilterString());
            }
            else
            {
                foreach (var item in convertedLabelBuffers)
                {
                    // Each defect class is written as a one-channel, 8-bit image whose stride
                    // equals the width, so each buffer must hold one byte per pixel.
                    Database.SetRegionsImage(viewKey, item.Key,
                        new RawImage(image.Width, image.Height, 1, ImageChannelDepth.Depth_8, item.Value, image.Width));
                }
            }
        }

        /// <summary>
        /// Reduces both sides to good or bad, so a conflict only arises when one side has regions
        /// and the other has none.
        /// </summary>
        private void CheckConflictAndApplySingleLabel(ViewKey viewKey, string regionImagePath)
        {
            using var image = new Bitmap(regionImagePath);
            var markingView = Database.GetMarking(viewKey).Views[viewKey.Index];
            bool hasRegions = CLIPLib.CLIPLib.CheckHasRegions(image,BackGroundPixel);
            var importedLabel = hasRegions ? "bad" : "good";
            if (markingView is IRedLabeledView imageView)
            {
                var originalLabel = imageView.LabeledRegions.Count > 0 ? "bad" : "good";
                if (CheckConflict(originalLabel, importedLabel))
                {
                    ConflictViews.Add(new RedConflictItem(viewKey, regionImagePath, originalLabel, importedLabel));
                    return;
                }
            }

            Database.ClearViews(viewKey.ToFilterString(), ClearViewMode.Clear);
            switch (importedLabel)
            {
                case "good":
                    Database.LabelViews(viewKey.ToFilterString());
                    return;
                case "bad":
                    // Item1 of the returned tuple is the pixel buffer, and it is written under
                    // DefaultDefectName as the only region.
                    var labelBuffer = CLIPLib.CLIPLib.GetLabelBuffer(image,BackGroundPixel);
                    Database.SetRegionsImage(viewKey, DefaultDefectName,
                        new RawImage(image.Width, image.Height, 1, ImageChannelDepth.Depth_8, labelBuffer.Item1, image.Width));
                    break;
            }
        }

        /// <summary>
        /// Compares the labels as sets of comma-separated parts, ignoring order and repeats. For
        /// example, a,b against b,a is no conflict, while good against a is a conflict.
        /// </summary>
        protected override bool CheckConflict(string originLabel, string importedLabel)
        {
            var originLabelSplit = originLabel?.Split(',');
            var importedLabelSplit = importedLabel?.Split(',');
            return importedLabelSplit.Except(originLabelSplit).Any() || originLabelSplit.Except(importedLabelSplit).Any();
        }

        /// <summary>
        /// Applies the label the user chose for a queued conflict. The region file is read again,
        /// and regions are rebuilt the same way as in the matching non-conflict path for the
        /// current mode.
        /// </summary>
        protected override void ApplyLabelFromConflictItem(ConflictItem item)
        {
            using Bitmap image = new Bitmap(item.FilePath);
            Database.ClearViews(item.ViewKey.ToFilterString(), ClearViewMode.Clear);
            if (item.SelectedLabel == "good")
            {
                Database.LabelViews(item.ViewKey.ToFilterString());
            }
            else
            {
                if (IsPreviewMode)
                {
                    var labelBuffers = CLIPLib.CLIPLib.GetLabelBuffers(image,BackGroundPixel);
                    var convertedLabelBuffers = MatchDefectTableAndBuffer(labelBuffers);
                    foreach (var labelBuffer in convertedLabelBuffers)
                    {
                        Database.SetRegionsImage(item.ViewKey, labelBuffer.Key,
                            new RawImage(image.Width, image.Height, 1, ImageChannelDepth.Depth_8, labelBuffer.Value, image.Width));
                    }
                }
                else
                {
                    var labelBuffer = CLIPLib.CLIPLib.GetLabelBuffer(image,BackGroundPixel);
                    Database.SetRegionsImage(item.ViewKey, DefaultDefectName,
                        new RawImage(image.Width, image.Height, 1, ImageChannelDepth.Depth_8, labelBuffer.Item1, image.Width));
                }
            }
        }

        /// <summary>
        /// Returns the database's own overlay for the view, and a composite of the view image with
        /// the imported regions drawn on top. A null key yields two nulls.
        /// </summary>
        public override (BitmapSource, BitmapSource) GetOverlayImages(ViewKey viewKey, string filePath)
        {
            if (viewKey is null)
            {
                return (null, null);
            }
            var drawingContext = new DrawingContext()
            {
                ShowLabels = true,
                PreferSimpleGraphics = true,
                AsyncLoading = false
            };
            var overlayImage = Database.GetMarking(viewKey).OverlayImage(drawingContext).BitmapSource();

            using var viewImage = Database.GetViewImage(viewKey);
            var bitmap = viewImage.Bitmap;
            using Bitmap regionBitmap = new Bitmap(bitmap.Width, bitmap.Height);
            using (Graphics g = Graphics.FromImage(regionBitmap))
            {
                g.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
                using (Bitmap fileBitmap = new Bitmap(filePath))
                using (Bitmap overlayRegionBitmap = CreateOverlayRegionImage(fileBitmap, BackGroundPixel))
                {
                    // The regions are drawn over the whole view area with the inherited
                    // ImageAttributes. The source rectangle uses the view's size, so the file is
                    // expected to match it.
                    g.DrawImage(overlayRegionBitmap,
                        new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                        0,
                        0,
                        bitmap.Width,
                        bitmap.Height,
                        System.Drawing.GraphicsUnit.Pixel,
                        ImageAttributes);
                }
            }

            var regionImage = GetBitmapSource(regionBitmap);
            regionBitmap.Dispose();
            return (overlayImage, regionImage);
        }

        /// <summary>
        /// Checks every selected file's size before anything is written, so one mismatch aborts the
        /// whole run with a warning.
        /// </summary>
        protected override void ApplyLabelAndUpdateProgressControl(IProgressControl progressControl,
            CancellationToken token, List<string> images)
        {
            if (!IsSizeMatched())
            {
                ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowWarningBox(
                    CLIP.Properties.Resources.Warning_Message_ROI_Not_Matched_To_Label, false);
                return;
            }
            
            var canceled = false;
            ResetProgressControl(progressControl, images.Count);
            var prevErrors = new List<string>();
            var disposables = GetDeferrersForEntireStream();
            int index = 0;
            foreach (var filePath in images)
            {
                // The position is the count of files started before this one, so the bar reaches
                // its maximum only after the run.
                progressControl.Position = index++;
                progressControl.Description = "Apply Regions '" + Path.GetFileName(filePath) + "' ...";
                // A false result means the user chose to stop at an oversized file, so the
                // remaining files are not processed.
                if (OpenFileCheckAndApplyLabelToDatabase(filePath, ref prevErrors, ref canceled) == false)
                {
                    break;
                }
                
                try
                {
                    // Both the token and the flag set by an error dialog's Cancel are checked
                    // after each file, so the current file always finishes first.
                    if (token.IsCancellationRequested | canceled)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowErrorBox(
                        "Failed to cancel '" + Path.GetFileName(filePath) + "': " + ex.Message,
                        CLIP.Properties.Resources.Caption_Import_Labels);
                }
            }

            // The deferrers from GetDeferrersForEntireStream are disposed once, after the loop,
            // whether it ended normally or by break.
            disposables.ForEach(disposable => disposable.Dispose());
        }
        
        /// <summary>
        /// Both casts use as, so they give null when the inherited tool or database is not the red
        /// kind; IsSizeMatched treats a null database as a mismatch.
        /// </summary>
        public IRedTool Tool => _tool as IRedTool;

        public new IRedDatabase Database => _database as IRedDatabase;

        /// <summary>
        /// An exception on one file does not stop the run. Each distinct message is shown once, and
        /// later failures with the same message pass silently.
        /// </summary>
        public override bool OpenFileCheckAndApplyLabelToDatabase(string filePath, ref List<string> prevErrors, ref bool canceled)
        {
            try
            {
                return CheckValidAndApplyToDatabase(filePath);
            }
            catch (Exception ex)
            {
                if (prevErrors.Contains(ex.Message) == false)
                {
                    if (ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowErrorBox(
                        "Failed to add region '" + Path.GetFileName(filePath) + "': " + ex.Message,
                        CLIP.Properties.Resources.Caption_Import_Labels) == MessageBoxResult.Cancel)
                    {
                        canceled = true;
                    }

                    prevErrors.Add(ex.Message);
                }
                // Returns true after an error, so the caller moves on to its cancel check instead
                // of stopping outright.
                return true;
            }
        }

        protected override bool CheckValidAndApplyToDatabase(string filePath)
        {
            var (width, height) = PngHelper.GetImageSize(filePath);
            // An image wider or taller than MaxImageSize is never applied. The user decides
            // whether to skip it and go on, which returns true, or to stop the run, which returns
            // false.
            if (width > MaxImageSize || height > MaxImageSize)
            {
                if (PromptUserIfShouldContinue(Path.GetFileName(filePath), CLIP.Properties.Resources.Caption_Import_Labels) == false)
                {
                    return false;
                }
            }
            else
            {
                CheckMatchedAndApplyLabel(filePath);
            }

            return true;
        }

        /// <summary>
        /// A file is accepted only by its PNG header, whatever its extension.
        /// </summary>
        protected override bool CheckIsValidFile(string imagePath)
        {
            return PngHelper.IsPngHeader(imagePath);
        }
    }
}
