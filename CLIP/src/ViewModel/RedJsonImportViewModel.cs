/*
 * Imports JSON label files into the Red database behind this view model. Each file's labels are
 * read through JsonHelper.Red and matched to the view whose name equals the file name without its
 * extension. They are turned into region images sized to that view's image, then either written to
 * the view or queued in ConflictViews when the view already carries a different label.
 * ApplyLabelFromConflictItem later re-applies a queued file using the label the user chose. In
 * preview mode, labels are split into named defects through DefectPixelTable; otherwise they are
 * merged under DefaultDefectName.
 */
using CLIP.Interfaces;
using CLIP.Model;
using CLIPLib;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using ViDi2;
using ViDi2.Training;
using ViDi2.Training.UI;
using ViDi2.UI;
using ViDi2.Common.Utilities;
using Rectangle = System.Drawing.Rectangle;

namespace CLIP.ViewModel
{
    public class RedJsonImportViewModel : RedImportViewModel, IMultiClassDefectSetViewModel
    {
        public RedJsonImportViewModel(string fileFilter, Boolean isPreviewMode) : base(fileFilter, isPreviewMode)
        {
            // The table starts with one entry that maps DefaultDefectName to pixel value 0.
            DefectPixelTable = new List<DefectPixelItem>
            {
                new DefectPixelItem(DefaultDefectName, 0)
            };
        }

        private List<DefectPixelItem> _defectPixelTable;

        public List<DefectPixelItem> DefectPixelTable
        {
            get { return _defectPixelTable; }
            set
            {
                _defectPixelTable = value;
                RaisePropertyChanged(nameof(DefectPixelTable));
            }
        }

        /// <summary>
        /// Starts both the name suffix and the pixel value at the current row count and raises each
        /// until it is unique. For example, with rows D:0 and D1:1 the new row is D2:2; if D2
        /// already existed, the name would move on to D3 while the value stayed 2 unless 2 was
        /// taken.
        /// </summary>
        public void AddDefectPixelItem()
        {
            var index = DefectPixelTable.Count;
            var pixelValue = DefectPixelTable.Count;
            var newDefectName = $"{DefaultDefectName}{index}";

            while (DefectPixelTable.Any(x => x.Name == newDefectName))
            {
                index++;
                newDefectName = $"{DefaultDefectName}{index}";
            }

            while (DefectPixelTable.Any(x => x.Value == pixelValue))
            {
                pixelValue++;
            }

            DefectPixelTable.Add(new DefectPixelItem(newDefectName, pixelValue));
            // Add changes the list in place, so no DefectPixelTable change is raised;
            // notifications are raised by property name instead, once for each row.
            DefectPixelTable.ForEach(x =>
            {
                RaisePropertyChanged(nameof(x.Name));
                RaisePropertyChanged(nameof(x.Value));
            });
        }

        public override void ClearFileList()
        {
            base.ClearFileList();
            // Resets the table to the single default row so defect names from an earlier file list
            // do not carry over.
            DefectPixelTable = new List<DefectPixelItem>
            {
                new DefectPixelItem(DefaultDefectName, 0)
            };
        }

        protected override void ApplyLabelAndUpdateProgressControl(IProgressControl progressControl, System.Threading.CancellationToken token,
            List<string> items)
        {
            bool canceled = false;
            ResetProgressControl(progressControl, items.Count);
            var prevErrors = new List<string>();

            // These deferrers are held across the whole loop and disposed only after it ends, so
            // they bracket the import of every file.
            List<IDisposable> deferrers = GetDeferrersForEntireStream();

            int index = 0;
            foreach (var filePath in items)
            {
                progressControl.Position = index++;
                progressControl.Description = $"Apply Regions '{Path.GetFileName(filePath)}' ...";

                // The file is fully processed before cancellation is checked, so a cancel request
                // stops the import only after the current file.
                if (!OpenFileCheckAndApplyLabelToDatabase(filePath, ref prevErrors, ref canceled))
                {
                    break;
                }
                try
                {
                    if ((token.IsCancellationRequested) || canceled) break;
                }
                catch (Exception ex)
                {
                    ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowErrorBox($"Failed to cancel '{Path.GetFileName(filePath)}': {ex.Message}", Properties.Resources.Caption_Import_Labels);
                }
            }

            deferrers.ForEach(d => d.Dispose());
        }

        public IRedTool Tool => _tool as IRedTool;

        public new IRedDatabase Database => _database as IRedDatabase;

        /// <summary>
        /// Each distinct error message is shown once; repeats are found in prevErrors and
        /// suppressed. Pressing Cancel in the error box sets canceled, which ends the loop in
        /// ApplyLabelAndUpdateProgressControl. The method still returns true, so a failed file does
        /// not stop the loop by itself.
        /// </summary>
        public override bool OpenFileCheckAndApplyLabelToDatabase(string filePath, ref List<string> prevErrors, ref bool canceled)
        {
            try
            {
                List<Model.Label> labels = JsonHelper.Red.GetLabels(filePath);
                return CheckValidAndApplyToDatabase(filePath, labels);
            }
            catch (Exception ex)
            {
                if (!prevErrors.Contains(ex.Message))
                {
                    if (ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowErrorBox($"Failed to add region '{Path.GetFileName(filePath)}': {ex.Message}", Properties.Resources.Caption_Import_Labels) == MessageBoxResult.Cancel)
                    {
                        canceled = true;
                    }
                    prevErrors.Add(ex.Message);
                }
                return true;
            }
        }

        protected override void CheckMatchedAndApplyLabel(String filePath, Object item)
        {
            // Looks up the view by quoting the file name without its extension as a filter and
            // takes the first match. A file with no matching view goes to NoMatches and is not
            // applied.
            SortedViewKey viewKey =
                Database.List("'" + Path.GetFileNameWithoutExtension(filePath) + "'", "", true)
                    .FirstOrDefault();
            if (viewKey == null)
            {
                NoMatches.Add(filePath);
                return;
            }

            // The view image is read only for its width and height, so the rasterized labels match
            // the view size. The label images are disposed once they have been applied.
            using (IImage viewImage = Database.GetViewImage(viewKey, "", 0))
            {
                int width = viewImage.Width;
                int height = viewImage.Height;
                List<Model.Label> labels = item as List<Model.Label>;
                Dictionary<string, IImage> labelImages = JsonLabelToImages(width, height, labels);
                ApplyRegionToDatabase(filePath, viewKey, labelImages, labels);
                labelImages?.Values.ToList().ForEach(x => x.Dispose());
            }
        }

        protected override bool CheckValidAndApplyToDatabase(string filePath, Object item)
        {
            CheckMatchedAndApplyLabel(filePath, item);
            return true;
        }

        protected override bool CheckIsValidFile(string filePath)
        {
            return JsonHelper.Red.IsValid(filePath);
        }

        private void ApplyRegionToDatabase(String filePath, SortedViewKey viewKey, Dictionary<string, IImage> regionImages, List<Model.Label> labels)
        {
            IRedView view = Database.GetMarking(viewKey).Views[viewKey.Index];

            // imported label
            bool isBadLabel = regionImages?.Count > 0;
            string labelsBeforeApply = "";
            string labelsAfterApply = !isBadLabel ? "good" : !IsPreviewMode ? "bad" : JoinString(regionImages.Keys);

            // With no region images, any label whose Class is above 0 still marks the view bad,
            // and it is then labeled with DefaultDefectName.
            if (regionImages == null)
            {
                foreach (Model.Label label in labels)
                {
                    if (label.Class > 0)
                    {
                        labelsAfterApply = "bad";
                        break;
                    }
                }
            }

            // Only views that already carry labels are checked for conflicts. On a conflict the
            // import is deferred to ConflictViews and nothing is changed here.
            if (view is IRedLabeledView labeledView)
            {
                // get current label
                labelsBeforeApply = labeledView.LabeledRegions.Count > 0 ? !IsPreviewMode ? "bad" : JoinString(labeledView.LabeledRegions.Select(x => x.Name).Distinct()) : "good";
                // if view has another label then show conflict resolve dialog
                if (CheckConflict(labelsBeforeApply, labelsAfterApply))
                {
                    ConflictViews.Add(new RedConflictItem(viewKey, filePath, labelsBeforeApply, labelsAfterApply));
                    return;
                }
            }

            // Existing marks are cleared first, so the import replaces the view's labels rather
            // than merging with them.
            Database.ClearViews(viewKey.ToFilterString(), ClearViewMode.Views);

            // copy regions
            if (labelsAfterApply == "good")
            {
                Database.LabelViews(viewKey.ToFilterString() ?? "", "");
            }
            else
            {
                if (regionImages == null)
                {
                    Database.LabelViews(viewKey.ToFilterString() ?? "", DefaultDefectName);
                }
                else
                {
                    foreach (KeyValuePair<string, IImage> regionImage in regionImages)
                    {
                        Database.SetRegionsImage(viewKey, regionImage.Key, regionImage.Value);
                    }
                }
            }
        }

        protected override bool CheckConflict(String originLabel, String importedLabel)
        {
            // Compares labels as sets, so order and repeats do not matter. For example, "A,B"
            // against "B,A" gives no conflict, while "good" against "bad" gives one.
            string[] originLabels = originLabel?.Split(',');
            string[] importedLabels = importedLabel?.Split(',');
            return importedLabels.Except(originLabels).Any() || originLabels.Except(importedLabels).Any();
        }

        protected override void ApplyLabelFromConflictItem(ConflictItem item)
        {
            // Only the file path is kept on the conflict item, so the JSON is read again and
            // rasterized to the view's size.
            List<Model.Label> labels = JsonHelper.Red.GetLabels(item.FilePath);

            Dictionary<string, IImage> labelImages;
            using (IImage viewImage = Database.GetViewImage(item.ViewKey, "", 0))
            {
                int width = viewImage.Width;
                int height = viewImage.Height;
                labelImages = JsonLabelToImages(width, height, labels);
            }

            Database.ClearViews(item.ViewKey.ToFilterString(), ClearViewMode.Views);

            // copy regions
            switch (item.SelectedLabel)
            {
                case "good":
                    Database.LabelViews(item.ViewKey.ToFilterString() ?? "", "");
                    break;
                case "bad":
                    if (labelImages == null)
                    {
                        Database.LabelViews(item.ViewKey.ToFilterString() ?? "", DefaultDefectName);
                    }
                    else
                    {
                        foreach (KeyValuePair<string, IImage> regionImage in labelImages)
                        {
                            Database.SetRegionsImage(item.ViewKey, regionImage.Key, regionImage.Value);
                        }
                    }

                    break;
                default:
                    foreach (KeyValuePair<string, IImage> regionImage in labelImages)
                    {
                        Database.SetRegionsImage(item.ViewKey, regionImage.Key, regionImage.Value);
                    }

                    break;
            }
            labelImages?.Values.ToList().ForEach(x => x.Dispose());
        }

        /// <summary>
        /// Returns two images. The first is the database's current marking overlay for the view.
        /// The second is the view image with the file's JSON labels drawn over it, so the two can
        /// be compared.
        /// </summary>
        public override (BitmapSource, BitmapSource) GetOverlayImages(ViewKey viewKey, String filePath)
        {
            if (viewKey == null)
            {
                return (null, null);
            }

            var drawingContext = new ViDi2.Training.UI.DrawingContext { ShowLabels = true, PreferSimpleGraphics = true, AsyncLoading = false };
            BitmapSource resultBitmap = Database.GetMarking(viewKey).OverlayImage(drawingContext).BitmapSource();
            using IImage viewImage = Database.GetViewImage(viewKey, "", 0);
            System.Drawing.Bitmap originBitmap = viewImage.Bitmap;

            BitmapSource labelBitmap;
            using (Bitmap drawBitmap = new Bitmap(originBitmap.Width, originBitmap.Height))
            {
                using (Graphics g = Graphics.FromImage(drawBitmap))
                {
                    g.DrawImage(originBitmap, 0, 0, originBitmap.Width, originBitmap.Height);
                    // The label image is rendered at the view image's size and turned into an
                    // overlay by CreateOverlayRegionImage. It is then blended on top using the
                    // base class's ImageAttributes.
                    using (Bitmap labelImage = JsonHelper.Red.GetLabelImage(filePath, originBitmap.Width, originBitmap.Height))
                    using (Bitmap regionImage = CreateOverlayRegionImage(labelImage, 0))
                    {
                        g.DrawImage(regionImage, new Rectangle(0, 0, originBitmap.Width, originBitmap.Height), 0, 0, originBitmap.Width, originBitmap.Height, GraphicsUnit.Pixel, ImageAttributes);
                    }
                }

                // The drawing is converted to a BitmapSource before drawBitmap is disposed at the
                // end of the using block.
                labelBitmap = GetBitmapSource(drawBitmap);
            }

            return (resultBitmap, labelBitmap);
        }

        // switch by option
        private Dictionary<string, IImage> JsonLabelToImages(int width, int height, List<Model.Label> labels)
        {
            // Outside preview mode every label is merged into one image keyed by
            // DefaultDefectName. In preview mode the labels are split into one image per defect
            // using DefectPixelTable.
            if (!IsPreviewMode)
            {
                return JsonHelper.Red.LabelToIImage(width, height, labels, DefaultDefectName);
            }
            return JsonHelper.Red.LabelToIImages(width, height, labels, DefectPixelTable, DefaultDefectName);
        }
    }
}
