/*
 * Imports green labels from JSON files in two passes. The read pass merges each file's
 * image-to-tags dictionary into _ImageLabelDict, the state the two passes share. The apply pass
 * first runs CheckCanImport on every image's tag list. It then finds each image's view by its file
 * name without extension and tags it, queuing views with different labels in ConflictViews and
 * unmatched names in NoMatches. _ImageLabelDict is set back to null on cancel, on a blocked import
 * and after applying. Cancel in an error box or the token ends the current pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using ViewKey = ViDi2.Training.ViewKey;
using SortedViewKey = ViDi2.Training.SortedViewKey;
using ServiceLocator = ViDi2.Common.Utilities.ServiceLocator;

using ConflictItem = CLIP.Model.ConflictItem;

using ViDi2;
using ViDi2.UI;

namespace CLIP.ViewModel
{
    public class GreenJsonImportViewModel : GreenImportViewModel
    {
        /// <summary>
        /// Maps each image name to its tags across all files read. Add throws on a name already
        /// added, and that exception goes to the read error box; pairs added before it stay.
        /// </summary>
        private Dictionary<string, IReadOnlyCollection<string>> _ImageLabelDict;
        /// <summary>
        /// Set from Database.Parameters.Exclusive just before the apply pass calls CheckCanImport,
        /// which reads this field instead of the database.
        /// </summary>
        private bool _IsExclusive;

        public GreenJsonImportViewModel(string fileFilter) : base (fileFilter) { }

        protected override bool CheckIsValidFile(string filePath)
        {
            return JsonHelper.Green.IsValid(filePath);
        }

        /// <summary>
        /// Called with one image's tag list. For a PrTool, two or more tags block the import only
        /// when _IsExclusive is set. For other tool types they always do, for example ["a","b"],
        /// and an error box is shown.
        /// </summary>
        public override bool CheckCanImport(IReadOnlyCollection<string> labelList)
        {
            if (_tool.Type == ToolType.PrTool)
            {
                if (IsContainMultipleTags(labelList) && _IsExclusive)
                {
                    ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>()
                        .ShowErrorBoxForExclusiveImport(_tool.Type, _IsExclusive);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (IsContainMultipleTags(labelList))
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
        /// The argument here is a tag list, so ["a","b"] gives true and ["a"] gives false.
        /// </summary>
        protected override bool IsContainMultipleTags(IReadOnlyCollection<string> labelList)
        {
            return labelList.Count > 1;
        }

        protected override void ApplyLabelAndUpdateProgressControl(IProgressControl progressControl, CancellationToken token, List<string> jsonFiles)
        {
            bool canceled = false;
            var prevErrors = new List<string>();
            int index = 0;

            foreach (var jsonFilePath in jsonFiles)
            {
                // Both resets happen per file, so each file's read error gets its own box even
                // when the message repeats.
                ResetProgressControl(progressControl, jsonFiles.Count);
                prevErrors.Clear();

                progressControl.Position = index++;
                progressControl.Description = "Read Json Files '" + Path.GetFileName(jsonFilePath) + "' ...";

                // The read returns true on failure as well, so only the cancel check below ends
                // this loop.
                if (!OpenFileCheckAndGetImageDictionary(jsonFilePath, ref prevErrors, ref canceled))
                    break;

                try
                {
                    if (token.IsCancellationRequested || canceled)
                        break;
                }
                catch (Exception ex)
                {
                    ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>()
                        .ShowErrorBox("Failed to cancel '" + Path.GetFileName(jsonFilePath) + "': " + ex.Message, Properties.Resources.Caption_Read_Json);
                }
            }

            // An empty file list leaves the dictionary null, so there is nothing to apply.
            if (_ImageLabelDict == null)
                return;

            // A cancel during the read pass ends the import before anything is applied.
            if (token.IsCancellationRequested || canceled)
            {
                _ImageLabelDict = null;
                return;
            }

            if (!_ImageLabelDict.Any())
                return;

            _IsExclusive = Database.Parameters.Exclusive;

            // Every image's tag list must pass before any label is applied. One failing list
            // throws away the whole read result.
            foreach (var labelList in _ImageLabelDict.Values)
            {
                if (!CheckCanImport(labelList))
                {
                    _ImageLabelDict = null;
                    return;
                }
            }

            var deferredActions = GetDeferrersForEntireStream();
            ResetProgressControl(progressControl, _ImageLabelDict.Count);
            // From here on, duplicate messages are suppressed across all images of the apply pass.
            prevErrors.Clear();
            index = 0;
            // Each key is an image name. It is passed on as filePath and used again to index
            // _ImageLabelDict.
            foreach (var imageFileName in _ImageLabelDict.Keys)
            {
                progressControl.Position = index++;
                progressControl.Description = "Apply Labels '" + imageFileName + "' ...";
                
                if (!OpenFileCheckAndApplyLabelToDatabase(imageFileName, ref prevErrors, ref canceled))
                    break;

                try
                {
                    if (token.IsCancellationRequested || canceled)
                        break;
                }
                catch (Exception ex)
                {
                    ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>()
                        .ShowErrorBox("Failed to cancel '" + imageFileName + "': " + ex.Message, Properties.Resources.Caption_Import_Labels);
                }

            }

            Database.Update("", true, true);

            deferredActions.ForEach(d => d.Dispose());
            // Reset so the next import starts from an empty merge.
            _ImageLabelDict = null;
        }

        /// <summary>
        /// Creates the dictionary on first use and adds every pair from GetLabelDictionary; a null
        /// result adds nothing. Errors from reading or from a duplicate key are reported and the
        /// method still returns true.
        /// </summary>
        private bool OpenFileCheckAndGetImageDictionary(string filePath, ref List<string> prevErrors, ref bool canceled)
        {
            try
            {
                if (_ImageLabelDict == null)
                    _ImageLabelDict = new Dictionary<string, IReadOnlyCollection<string>>();

                var imagePathDictFromJson = JsonHelper.Green.GetLabelDictionary(filePath);
                if (imagePathDictFromJson != null)
                {
                    foreach (var imageLabels in imagePathDictFromJson)
                    {
                        _ImageLabelDict.Add(imageLabels.Key, imageLabels.Value);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                if (!prevErrors.Contains(ex.Message))
                {
                    var response = ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>()
                        .ShowErrorBox("Failed to read json '" + Path.GetFileName(filePath) + "': " + ex.Message, Properties.Resources.Caption_Read_Json);
                    if (response == System.Windows.MessageBoxResult.Cancel)
                        canceled = true;

                    prevErrors.Add(ex.Message);
                }
                return true;
            }
        }

        /// <summary>
        /// Queues a conflict when an IGreenLabeledView's existing tags differ from the imported
        /// ones. Otherwise it clears the view's labels and sets the joined tags.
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

        protected override bool CheckValidAndApplyToDatabase(string filePath, object item)
        {
            CheckMatchedAndApplyLabel(filePath, item);
            return true;
        }

        protected override void CheckMatchedAndApplyLabel(string filePath, object item)
        {
            var tags = item as IReadOnlyCollection<string>;
            // The extension is dropped and the rest quoted, so "img01.png" becomes the filter
            // 'img01'. The match counts only if listing by its own filter string also finds an
            // item.
            SortedViewKey matchedItem = Database.List("'" + Path.GetFileNameWithoutExtension(filePath) + "'").FirstOrDefault();
            if (matchedItem == null || Database.List(matchedItem.ToFilterString()).FirstOrDefault() == null)
            {
                NoMatches.Add(filePath);
                return;
            }

            ApplyLabelToDatabase(filePath, matchedItem, tags);
        }

        public override bool OpenFileCheckAndApplyLabelToDatabase(string filePath, ref List<string> prevErrors, ref bool canceled)
        {
            try
            {
                // filePath is an image-name key, so _ImageLabelDict must still hold the read
                // result when this runs.
                return CheckValidAndApplyToDatabase(filePath, _ImageLabelDict[filePath]);
            }
            catch (Exception ex)
            {
                if (!prevErrors.Contains(ex.Message))
                {
                    var response = ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>()
                        .ShowErrorBox("Failed to apply label '" + filePath + "': " + ex.Message, Properties.Resources.Caption_Import_Labels);
                    if (response == System.Windows.MessageBoxResult.Cancel)
                        canceled = true;

                    prevErrors.Add(ex.Message);
                }
                // As in the read pass, a failure here returns true, so one image's failure does not
                // end the apply loop; Cancel in the error box does.
                return true;
            }
        }
    }
}
