/*
 * Each selected file is parsed as a RedLabelFormat and matched to a view by its sample, frame and
 * view index, or else by its file name. Its label is compared with the view's current one and is
 * either written at once or queued in ConflictViews for the conflict dialog. The loop runs while
 * change signals of the whole stream are deferred. Outside preview mode labels are "good" or
 * "bad"; in preview mode a bad label is the comma-joined list of its classes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using CLIP.Model;
using CLIPLib.Format;
using ViDi2;
using ViDi2.Common.Utilities;
using ViDi2.Logging;
using ViDi2.Training;
using ViDi2.Training.UI;
using ViDi2.Training.UI.ViewModels;
using ViDi2.UI;

namespace CLIP.ViewModel
{
    /// <summary>
    /// Imports the red label files (".vrlf") that RedExportViewModel writes, one file per view.
    /// </summary>
    public class RedFormatImportViewModel : RedImportViewModel
    {
        public RedFormatImportViewModel(string fileFilter, bool isPreviewMode) : base(fileFilter, isPreviewMode)
        {
        }

        public new IRedDatabase Database => _database as IRedDatabase;

        protected override bool CheckIsValidFile(string filePath)
        {
            try
            {
                // The parsed label is dropped: a file is valid if it parses without throwing, and
                // it is parsed again during the import.
                RedLabelFormat.Parse(filePath);
                return true;
            }
            catch (Exception e)
            {
                ViDiLogManager.GetLogger(typeof(DatabaseOverviewViewModelBase)).Error(e);
                return false;
            }
        }

        protected override void ApplyLabelAndUpdateProgressControl(IProgressControl progressControl, CancellationToken token, List<string> items)
        {
            var canceled = false;
            ResetProgressControl(progressControl, items.Count);
            var prevErrors = new List<string>();
            // The deferrers stay open across the whole loop and are disposed only after it ends.
            var deferrers = GetDeferrersForEntireStream();

            var index = 0;
            foreach (var filePath in items)
            {
                // Position is set before the file is handled, so with 3 files it reaches 2 at
                // most.
                progressControl.Position = index++;
                progressControl.Description = $"Apply Labels '{Path.GetFileName(filePath)}' ...";
                // This method always returns true, so the loop stops only on the token or on
                // Cancel in an error box.
                if (!OpenFileCheckAndApplyLabelToDatabase(filePath, ref prevErrors, ref canceled) || token.IsCancellationRequested || canceled)
                {
                    break;
                }
            }

            deferrers.ForEach(d => d.Dispose());
        }

        /// <summary>
        /// Each distinct error message is shown once per run; Cancel on it stops the run after this file.
        /// </summary>
        public override bool OpenFileCheckAndApplyLabelToDatabase(string filePath, ref List<string> prevErrors, ref bool canceled)
        {
            try
            {
                return CheckValidAndApplyToDatabase(filePath, RedLabelFormat.Parse(filePath));
            }
            catch (Exception ex)
            {
                // prevErrors lives for the whole run, so two files failing with the same message
                // show one box and the second is skipped quietly.
                if (!prevErrors.Contains(ex.Message))
                {
                    if (ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowErrorBox($"Failed to apply label '{Path.GetFileName(filePath)}': {ex.Message}", Properties.Resources.Caption_Import_Labels) == MessageBoxResult.Cancel)
                    {
                        // Only sets the flag; the caller breaks after this file.
                        canceled = true;
                    }
                    prevErrors.Add(ex.Message);
                }
                // A failed file still counts as handled, so the loop moves on to the next one.
                return true;
            }
        }

        protected override bool CheckValidAndApplyToDatabase(string filePath, object item)
        {
            CheckMatchedAndApplyLabel(filePath, item);
            return true;
        }

        /// <summary>
        /// The view is found by the file's sample name, frame and view index, else by its file name;
        /// a file that matches none goes to NoMatches.
        /// </summary>
        protected override void CheckMatchedAndApplyLabel(string filePath, object item)
        {
            var label = (RedLabelFormat)item;
            var viewKey = new ViewKey(new FrameKey(label.SampleName, label.FrameIndex), label.ViewIndex);
            // The second query is the fallback, listing views by the quoted file name.
            var matchedKey = Database.List(viewKey.ToFilterString()).FirstOrDefault() ?? Database.List("'" + label.FileName + "'").FirstOrDefault();
            if (matchedKey == null)
            {
                // ImportClick shows these files in NoViewsNotifyDialog after the run.
                NoMatches.Add(filePath);
                return;
            }

            // A file of an unlabelled view has nothing to import.
            if (label.LabelTag == null)
            {
                return;
            }

            // In preview mode a "bad" tag with classes {"scratch","dent"} becomes "scratch,dent";
            // "good" stays "good" in either mode.
            var importedLabel = label.LabelTag == "bad" && IsPreviewMode ? JoinString(label.KnownClasses) : label.LabelTag;
            // A view that is not an IRedLabeledView gets no conflict check and is written at once.
            if (Database.GetMarking(matchedKey).Views[matchedKey.Index] is IRedLabeledView labeledView)
            {
                // No regions gives "good"; otherwise "bad", or in preview mode the distinct region
                // names, e.g. regions A, A, B give "A,B".
                var originalLabel = labeledView.LabeledRegions.Count > 0 ? !IsPreviewMode ? "bad" : JoinString(labeledView.LabeledRegions.Select(x => x.Name).Distinct()) : "good";
                // CheckConflict compares the labels as sets, so "B,A" against "A,B" is no
                // conflict, while "good" against "bad" is one.
                if (CheckConflict(originalLabel, importedLabel))
                {
                    // A queued item is written later, and only if its imported label is chosen.
                    ConflictViews.Add(new RedConflictItem(matchedKey, filePath, originalLabel, importedLabel));
                    return;
                }
            }

            ApplyLabel(matchedKey, filePath, label, importedLabel);
        }

        /// <summary>
        /// Clears the view, then labels it good or gives it the file's region images: one for each class
        /// in preview mode, else all regions as one under DefaultDefectName.
        /// </summary>
        private void ApplyLabel(ViewKey viewKey, string filePath, RedLabelFormat label, string selectedLabel)
        {
            // The matched view is cleared before any new label is written.
            Database.ClearViews(viewKey.ToFilterString(), ClearViewMode.Views);
            if (selectedLabel == "good")
            {
                Database.LabelViews(viewKey.ToFilterString(), "");
            }
            else if (IsPreviewMode)
            {
                foreach (var className in label.KnownClasses)
                {
                    // In preview mode the classes come from the file's KnownClasses, not from
                    // selectedLabel; each class image is disposed once it is set.
                    using (var image = label.ToIImage(className)) Database.SetRegionsImage(viewKey, className, image);
                }
            }
            else
            {
                // The whole label bitmap becomes one region under the bare name "Defect".
                Database.SetRegionsImage(viewKey, DefaultDefectName, new FormsImage(RedLabelFormat.GetBitmap(filePath)));
            }
        }

        /// <summary>
        /// Reads the file again and applies the label selected for the conflict.
        /// </summary>
        protected override void ApplyLabelFromConflictItem(ConflictItem item)
        {
            // The conflict item holds only the path, so the file is parsed again here.
            ApplyLabel(item.ViewKey, item.FilePath, RedLabelFormat.Parse(item.FilePath), item.SelectedLabel);
        }

        public override (BitmapSource, BitmapSource) GetOverlayImages(ViewKey viewKey, string filePath)
        {
            if (viewKey == null)
            {
                return (null, null);
            }

            // The stored marking is rendered with its labels shown, using simple graphics and
            // synchronous loading.
            var drawingContext = new DrawingContext { ShowLabels = true, PreferSimpleGraphics = true, AsyncLoading = false };
            var overlayImage = Database.GetMarking(viewKey).OverlayImage(drawingContext).BitmapSource();
            using var viewImage = Database.GetViewImage(viewKey);
            var viewBitmap = viewImage.Bitmap;
            using (var drawBitmap = new Bitmap(viewBitmap.Width, viewBitmap.Height))
            using (var labelBitmap = RedLabelFormat.GetBitmap(filePath))
            using (var regionImage = CreateOverlayRegionImage(labelBitmap, 0))
            {
                using (var g = Graphics.FromImage(drawBitmap))
                {
                    g.DrawImage(viewBitmap, 0, 0, viewBitmap.Width, viewBitmap.Height);
                    // The red region image is drawn over the view image through ImageAttributes,
                    // half transparent from the base constructor, and only over the view's width
                    // and height.
                    g.DrawImage(regionImage, new Rectangle(0, 0, viewBitmap.Width, viewBitmap.Height), 0, 0, viewBitmap.Width, viewBitmap.Height, GraphicsUnit.Pixel, ImageAttributes);
                }

                // The first image is the stored marking; the second is the imported label over the
                // view image.
                return (overlayImage, GetBitmapSource(drawBitmap));
            }
        }
    }
}
