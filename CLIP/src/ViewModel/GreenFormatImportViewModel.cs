/*
 * Imports green labels into the database from files that GreenLabelFormat parses.
 * ApplyLabelAndUpdateProgressControl first runs CheckCanImport over the whole list, which parses
 * every file to count its tags. It then walks the files in order and parses each one again. Each
 * label is matched to a view by sample name, frame index and view index, with the file name as a
 * fallback. A matched view is re-tagged, unless it already carries a different tag set, in which
 * case it goes to ConflictViews. Files with no matching view go to NoMatches. Error boxes appear
 * once per distinct message, Cancel or the token ends the loop, and Database.Update runs once at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using ViewKey = ViDi2.Training.ViewKey;
using SortedViewKey = ViDi2.Training.SortedViewKey;
using FrameKey = ViDi2.FrameKey;
using ServiceLocator = ViDi2.Common.Utilities.ServiceLocator;

using ConflictItem = CLIP.Model.ConflictItem;

using ViDi2;
using ViDi2.Logging;
using ViDi2.Training.UI.ViewModels;
using ViDi2.UI;
using CLIPLib.Format;

namespace CLIP.ViewModel
{
    public class GreenFormatImportViewModel : GreenImportViewModel
    {
        public GreenFormatImportViewModel(string fileFilter) :base(fileFilter) { }

        protected override void ApplyLabelAndUpdateProgressControl(IProgressControl progressControl, CancellationToken token, List<string> labelList)
        {
            if (!CheckCanImport(labelList))
                return;

            bool canceled = false;
            // Position is set before each file, so it runs from 0 to labelList.Count - 1.
            ResetProgressControl(progressControl, labelList.Count);

            // Holds the messages already shown, so the same exception text gets one box per run.
            List<string> prevErrors = new List<string>();

            // The deferrers stay open for the whole loop and are disposed after it, including
            // after a break.
            var deferredActions = GetDeferrersForEntireStream();

            int index = 0;
            foreach (var labelFile in labelList)
            {
                progressControl.Position = index++;
                progressControl.Description = "Apply Labels '" + Path.GetFileName(labelFile) + "' ...";

                // In this class the apply call returns true on both success and failure, so
                // stopping comes from the cancel check.
                if (!OpenFileCheckAndApplyLabelToDatabase(labelFile, ref prevErrors, ref canceled))
                    break;

                try
                {
                    // The check comes after the file is applied, so the current file is always
                    // finished before stopping.
                    if (token.IsCancellationRequested || canceled)
                        break;
                }
                catch (Exception ex)
                {
                    ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>()
                        .ShowErrorBox("Failed to cancel '" + Path.GetFileName(labelFile) + "': " + ex.Message, Properties.Resources.Caption_Import_Labels);
                }
            }

            deferredActions.ForEach(d => d.Dispose());
            Database.Update("", true, true);
        }

        /// <summary>
        /// For a PrTool, a file with more than one tag blocks the import only when the database is
        /// exclusive. For any other tool type, such a file always blocks it. Either way an error
        /// box is shown and false is returned.
        /// </summary>
        public override bool CheckCanImport(IReadOnlyCollection<string> labelList)
        {
            var isContainMultipleTags = IsContainMultipleTags(labelList);
            var isExclusive = Database.Parameters.Exclusive;

            if (_tool.Type == ToolType.PrTool)
            {
                if (isContainMultipleTags && isExclusive)
                {
                    ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>()
                        .ShowErrorBoxForExclusiveImport(_tool.Type, isExclusive);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (isContainMultipleTags)
                {
                    ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>()
                        .ShowErrorBoxForExclusiveImport(_tool.Type, true);
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Stops at the first file whose Tags has more than one entry. A null Tags never counts,
        /// because null &gt; 1 is false. A parse failure throws out of this method.
        /// </summary>
        protected override bool IsContainMultipleTags(IReadOnlyCollection<string> filePathList)
        {
            foreach (var filePath in filePathList)
            {
                var labelFormat = GreenLabelFormat.Parse(filePath);
                if (labelFormat.Tags?.Count > 1)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Any exception from parsing or applying is caught and the method returns true. A box is
        /// shown only for a new message, and choosing Cancel there sets canceled.
        /// </summary>
        public override bool OpenFileCheckAndApplyLabelToDatabase(string filePath, ref List<string> prevErrors, ref bool canceled)
        {
            try
            {
                var labelFormat = GreenLabelFormat.Parse(filePath);
                return CheckValidAndApplyToDatabase(filePath, labelFormat);
            }
            catch (Exception ex)
            {
                if (!prevErrors.Contains(ex.Message))
                {
                    var response = ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>()
                        .ShowErrorBox("Failed to apply label '" + Path.GetFileName(filePath) + "': " + ex.Message, Properties.Resources.Caption_Import_Labels);
                    if (response == System.Windows.MessageBoxResult.Cancel)
                        canceled = true;

                    prevErrors.Add(ex.Message);
                }

                return true;
            }
        }

        protected override bool CheckValidAndApplyToDatabase(string filePath, object item)
        {
            CheckMatchedAndApplyLabel(filePath, item as GreenLabelFormat);
            return true;
        }

        protected override void CheckMatchedAndApplyLabel(string filePath, object item)
        {
            var label = item as GreenLabelFormat;
            // The first lookup uses a key built from the file's sample name, frame and view index.
            // The file-name lookup below runs only when that finds nothing and FileName is
            // non-empty.
            var viewKey = new ViewKey(new FrameKey(label.SampleName, label.FrameIndex), label.ViewIndex);
            SortedViewKey matchedItem = Database.List(viewKey.ToFilterString()).FirstOrDefault();

            if (!string.IsNullOrEmpty(label.FileName) && matchedItem == null)
            {
                // Wrapping the file name in single quotes makes it a filter string for
                // Database.List.
                matchedItem = Database.List("'" + label.FileName + "'").FirstOrDefault();
            }

            if (matchedItem == null)
            {
                NoMatches.Add(filePath);
                return;
            }
            ApplyLabelToDatabase(filePath, matchedItem, label.Tags);
        }

        /// <summary>
        /// A view that is an IGreenLabeledView and whose tags differ from the imported ones is
        /// queued as a conflict and left unchanged. In every other case the view's labels are
        /// cleared and then the joined tags are set.
        /// </summary>
        private void ApplyLabelToDatabase(string filePath, ViewKey viewKey, IReadOnlyCollection<string> tags)
        {
            var view = Database.GetMarking(viewKey).Views[viewKey.Index];
            var tagsStr = JoinString(tags);
            if (view is IGreenLabeledView labeledView)
            {
                var originLabel = JoinString(labeledView.LabeledTags);
                if (CheckConflict(originLabel, tagsStr))
                {
                    ConflictViews.Add(new ConflictItem(viewKey, filePath, originLabel, tagsStr));
                    return;
                }
            }

            Database.ClearViews(viewKey.ToFilterString(), ClearViewMode.Labeled);
            Database.Tag(viewKey.ToFilterString(), tagsStr);
        }

        /// <summary>
        /// Compares the two labels as sets of comma-split parts, so order and repeats don't matter.
        /// For example, "a,b" against "b,a" is no conflict, and "a" against "a,b" is one. An
        /// imported label whose parts are all empty, such as "", is a conflict before any
        /// comparison is made.
        /// </summary>
        protected override bool CheckConflict(string originLabel, string importedLabel)
        {
            var originLabelSplit = originLabel?.Split(',');
            var importedLabelSplit = importedLabel?.Split(',');

            if (importedLabelSplit.All(x => string.IsNullOrEmpty(x)))
                return true;

            if (importedLabelSplit.Except(originLabelSplit).Any() || originLabelSplit.Except(importedLabelSplit).Any())
                return true;

            return false;
        }

        /// <summary>
        /// A file is valid if it parses. A failure is logged, not shown.
        /// </summary>
        protected override bool CheckIsValidFile(string filePath)
        {
            try
            {
                GreenLabelFormat.Parse(filePath);
                return true;
            }
            catch (Exception ex)
            {
                ViDiLogManager.GetLogger(typeof(DatabaseOverviewViewModelBase)).Error(ex);
                return false;
            }
        }
    }
}
