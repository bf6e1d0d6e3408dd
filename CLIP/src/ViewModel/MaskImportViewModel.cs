/*
 * Imports segmentation masks into the training database from three kinds of source file: encrypted
 * files carrying a MaskFormat record, JSON files listing mask shapes, and PNG label images. Each
 * class overrides the same base-class steps. A batch method may first check that each file's size
 * matches its database view, then walks the file list, updating the progress control and calling a
 * per-file method that checks size limits, finds the matching view and writes the mask. Per-file
 * exceptions are reported once per distinct message. The user's Cancel on that report, or the
 * cancellation token, stops the batch after the current file, and files with no matching view are
 * added to NoMatches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using GalaSoft.MvvmLight.CommandWpf;
using ViDi2;
using ViDi2.Common.Utilities;
using ViDi2.Logging;
using ViDi2.Training;
using ViDi2.Training.UI;
using ViDi2.Training.UI.ViewModels;
using ViDi2.UI;
using System.Threading;
using System.Windows;
using MessageBoxResult = System.Windows.MessageBoxResult;
using CLIP.Model;
using Newtonsoft.Json;
using System.Drawing;
using Newtonsoft.Json.Linq;
using CLIPLib.Format;

namespace CLIP.ViewModel
{
    /// <summary>
    /// Reads mask records through MaskFormat and finds the target view by sample name, frame index
    /// and view index, falling back to the record's file name.
    /// </summary>
    public class MaskFormatImportViewModel : ImportMaskViewModel
    {
        public MaskFormatImportViewModel(string fileFilter) : base(fileFilter)
        {
            
        }

        /// <summary>
        /// A file is valid when MaskFormat.Parse accepts it; any exception from parsing is logged
        /// and turned into false instead of propagating.
        /// </summary>
        protected override bool CheckIsValidFile(string filePath)
        {
            try
            {
                MaskFormat.Parse(filePath);
                return true;
            }
            catch (Exception e)
            {
                ViDiLogManager.GetLogger(typeof(DatabaseOverviewViewModelBase)).Error(e);
                return false;
            }
        }

        /// <summary>
        /// The size check runs over SelectedFiles before any mask is written; one mismatch shows a
        /// single warning and ends the batch with nothing applied.
        /// </summary>
        protected override void ApplyMaskAndUpdateProgressControl(IProgressControl progressControl, CancellationToken token, List<string> filePathList)
        {
            if (!IsSizeMatched())
            {
                ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowWarningBox(Properties.Resources.Warning_Message_ROI_Not_Matched_To_Mask, false);
                return;
            }
            
            var canceled = false;
            ResetProgressControl(progressControl, filePathList.Count);

            var prevErrors = new List<string>();
            // The deferrers are held across the whole loop and disposed together at the end, which
            // is also reached after a break.
            var deferrers = GetDeferrersForEntireStream();

            var counter = 0;
            foreach (var filePath in filePathList)
            {
                // Position is set before each file is handled, so with three files it reads 0, 1
                // and 2 inside this loop.
                progressControl.Position = counter++;
                progressControl.Description = "Apply Masks '" + Path.GetFileName(filePath) + "' ...";
                // A false return means the user declined an oversized file, which ends the batch;
                // a file that throws still comes back as true, so the next file is tried.
                if (!OpenFileCheckAndApplyMaskToDatabase(filePath, ref prevErrors, ref canceled))
                    break;
                try
                {
                    // canceled is set by the per-file call when the user picks Cancel on its error
                    // box, which is why this check follows that call.
                    if (token.IsCancellationRequested || canceled)
                        break;
                }
                catch (Exception e)
                {
                    ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowErrorBox("Failed to cancel '"+ Path.GetFileName(filePath) +"': " + e.Message, Properties.Resources.Caption_Import_Masks);
                }
            }
            
            deferrers.ForEach(d => d.Dispose());
        }

        protected override bool IsSizeMatched()
        {
            foreach (var filePath in SelectedFiles)
            {
                // Each selected file is decrypted and its embedded labeling info is parsed into a
                // MaskFormat, giving the sample, frame, view and size to compare.
                using (var stream = CLIPLib.CLIPLib.DecryptFile(filePath))
                {
                    var format = MaskFormat.Parse(CLIPFormat.Parser.ParseFrom(stream).LabelingInfo.ToByteArray());

                    var viewKey = new ViewKey(new FrameKey(format.SampleName, format.FrameIndex), format.ViewIndex);
                    var sortedViewKey = Database.List(viewKey.ToFilterString(), string.Empty).FirstOrDefault();

                    // A record with no view found by key does not count as a mismatch here;
                    // CheckMatchedAndApplyMask later records it in NoMatches. The file-name
                    // fallback used there is not size-checked here.
                    if (sortedViewKey != null)
                    {
                        using (var img = Database.GetViewImage(viewKey, string.Empty, 0))
                        {
                            // Example: a 640 by 480 view and a record of 640 by 512 returns false
                            // at once, without checking the remaining files.
                            if (img.Width != format.Width || img.Height != format.Height) return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false only when CheckValidAndApplyToDatabase does, which happens when the user
        /// declines an oversized mask.
        /// </summary>
        protected override bool OpenFileCheckAndApplyMaskToDatabase(
            string filePath,
            ref List<string> prevErrors, ref bool canceled)
        {
            try
            {
                var maskFormat = MaskFormat.Parse(filePath);

                if (!CheckValidAndApplyToDatabase(filePath, maskFormat)) return false;
            }
            catch (Exception e)
            {
                // Each distinct exception message is shown once per batch: if ten files fail with
                // the same message, only the first raises a box and the other nine are skipped
                // silently.
                if (!prevErrors.Contains(e.Message))
                {
                    if (ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowErrorBox("Failed to apply mask '" + Path.GetFileName(filePath) + "': " + e.Message, Properties.Resources.Caption_Import_Masks) == MessageBoxResult.Cancel)
                        canceled = true;
                    
                    prevErrors.Add(e.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// item is the MaskFormat parsed by OpenFileCheckAndApplyMaskToDatabase.
        /// </summary>
        protected override bool CheckValidAndApplyToDatabase(string filePath, object item)
        {
            var maskFormat = item as MaskFormat;

            //check maxImageSize
            if (maskFormat.Width > MaxImageSize || maskFormat.Height > MaxImageSize)
            {
                // A width or height above MaxImageSize asks the user; declining returns false and
                // stops the batch, while agreeing applies the mask as usual.
                if (!PromptUserIfShouldContinue(Path.GetFileName(filePath), Properties.Resources.Caption_Import_Masks))
                    return false;
            }

            CheckMatchedAndApplyMask(filePath, item);

            return true;
        }
        protected override void CheckMatchedAndApplyMask(string filePath, object item)
        {

            var maskFormat = item as MaskFormat;

            var viewKey = new ViewKey(new FrameKey(maskFormat.SampleName, maskFormat.FrameIndex), maskFormat.ViewIndex);
            // The view is looked up first by sample, frame and view index; if that finds nothing,
            // by the record's file name quoted as a filter. Only the first listed view receives
            // the mask.
            var sortedViewKey = Database.List(viewKey.ToFilterString(), string.Empty).FirstOrDefault() ?? Database.List("'" + maskFormat.FileName + "'", string.Empty).FirstOrDefault();

            if (sortedViewKey == null)
            {
                NoMatches.Add(filePath);
                return;
            }

            // A record without image data gets a new bitmap of the record's width and height as
            // its mask.
            if (maskFormat.MaskImageBuffer == null)
            {
                using (var bitmap = new Bitmap(maskFormat.Width, maskFormat.Height)) Database.SetViewMask(sortedViewKey.ToFilterString(), new FormsImage(bitmap));
                return;
            }

            //convert the masks to image
            using (var mem = new MemoryStream(maskFormat.MaskImageBuffer))
            using (var newImage = ServiceLocator.Instance.GetNewInstance<IImageFactory>().Create(mem))
                Database.SetViewMask(sortedViewKey.ToFilterString(), newImage);

        }
    }

    /// <summary>
    /// Applies masks from JSON files, matching each file to a view by its name without extension
    /// and drawing the listed shapes at that view's image size. No size check runs before this
    /// batch.
    /// </summary>
    public class MaskJsonImportViewModel : ImportMaskViewModel
    {
        public MaskJsonImportViewModel(string fileFilter) : base(fileFilter) { }

        protected override void ApplyMaskAndUpdateProgressControl(IProgressControl progressControl, CancellationToken token, List<string> items)
        {
            var canceled = false;
            ResetProgressControl(progressControl, items.Count);

            var prevErrors = new List<string>();
            var deferrers = GetDeferrersForEntireStream();

            var counter = 0;
            foreach (var filePath in items)
            {
                progressControl.Position = counter++;
                progressControl.Description = "Apply Masks '" + Path.GetFileName(filePath) + "' ...";
                if (!OpenFileCheckAndApplyMaskToDatabase(filePath, ref prevErrors, ref canceled))
                    break;
                try
                {
                    if (token.IsCancellationRequested || canceled)
                        break;
                }
                catch (Exception e)
                {
                    ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowErrorBox("Failed to cancel '" + Path.GetFileName(filePath) + "': " + e.Message, Properties.Resources.Caption_Import_Masks);
                }
            }

            deferrers.ForEach(d => d.Dispose());
        }

        /// <summary>
        /// Returns the result of CheckValidAndApplyToDatabase, which here is true whenever it
        /// returns, so this batch ends early only through the canceled flag or the token.
        /// </summary>
        protected override bool OpenFileCheckAndApplyMaskToDatabase(string filePath, ref List<string> prevErrors, ref bool canceled)
        {
            try
            {
                var masks = JsonHelper.Mask.GetMasks(filePath);

                return CheckValidAndApplyToDatabase(filePath, masks);
            }
            catch (Exception e)
            {
                if (!prevErrors.Contains(e.Message))
                {
                    if (ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowErrorBox("Failed to add mask '" + Path.GetFileName(filePath)+ "': " + e.Message, Properties.Resources.Caption_Import_Masks) == MessageBoxResult.Cancel)
                        canceled = true;
                    
                    prevErrors.Add(e.Message);
                }
            }

            return true;
        }

        protected override bool CheckValidAndApplyToDatabase(string filePath, object item)
        {
            CheckMatchedAndApplyMask(filePath, item);

            return true;
        }

        protected override void CheckMatchedAndApplyMask(string filePath, object item)
        {
            // The filter is the file name without extension, in quotes: masks from part01.json go
            // to the first view listed for part01.
            List<Mask> masks = item as List<Mask>;
            //check match file name

            var sortedViewKey = Database.List("'"+Path.GetFileNameWithoutExtension(filePath)+"'", string.Empty).FirstOrDefault();

            if (sortedViewKey == null)
            {
                NoMatches.Add(filePath);
                return;
            }

            // A matched file whose mask list is empty leaves the view's mask as it was.
            if (!masks.Any()) return;

            // The view image is opened only to read its width and height, which set the size of
            // the drawn mask.
            using (var img = Database.GetViewImage(sortedViewKey, string.Empty, 0))
            {
                var width = img.Width;
                var height = img.Height;

                using var maskImg = MaskToIImage(width, height, masks);

                Database.SetViewMask(sortedViewKey.ToFilterString(), maskImg);
            }
        }

        /// <summary>
        /// Draws the masks onto a bitmap of the given size, encodes it to bytes, and builds an
        /// IImage from a memory stream over those bytes.
        /// </summary>
        private IImage MaskToIImage(int width, int height, List<Mask> masks)
        {
            // The image is handed on to the caller with the stream it is read from, so neither is
            // disposed here.
            using (var bitmap = JsonHelper.Mask.GetMaskImage(width, height, masks))
                return ServiceLocator.Instance.GetNewInstance<IImageFactory>().Create(new MemoryStream(CLIPLib.CLIPLib.ImageToByteArray(bitmap)));
        }

        protected override bool CheckIsValidFile(string jsonPath)
        {
            return JsonHelper.Mask.IsValid(jsonPath);
        }
    }

    /// <summary>
    /// Applies PNG label images, matching each to a view by its full file name including extension
    /// and building an 8-bit label buffer with BackGroundPixel as the background value.
    /// </summary>
    public class MaskImageImportViewModel : ImportMaskViewModel
    {
        private int _backGroundPixel;
        public MaskImageImportViewModel(string fileFilter) : base(fileFilter)
        {
        }
        /// <summary>
        /// Pixel value passed to GetLabelBuffer as the background; the property change notification
        /// lets a bound control set it before import.
        /// </summary>
        public int BackGroundPixel
        {
            get
            {
                return _backGroundPixel;
            }
            set
            {
                _backGroundPixel = value;
                RaisePropertyChanged("BackGroundPixel");
            }
        }
        /// <summary>
        /// Unlike the JSON import, the view is found by file name with extension. The PNG's size
        /// comes from PngHelper and is compared with the view image, and files with no matching
        /// view are passed over here.
        /// </summary>
        protected override bool IsSizeMatched()
        {
            // get each file match images in database and then check size.
            foreach (var imagePath in SelectedFiles)
            {
                //get images in database match domain and filename

                var sortedViewKey = Database.List("'" + Path.GetFileName(imagePath) + "'", string.Empty).FirstOrDefault();
                if (sortedViewKey != null)
                {

                    //check size
                    using (var img = Database.GetViewImage(sortedViewKey, string.Empty, 0))
                    {
                        int imgWidth = img.Width;
                        int imgHeight = img.Height;

                        var (width, height) = PngHelper.GetImageSize(imagePath);

                        if (imgWidth != width || imgHeight != height) return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A labelCount of zero leaves the view's mask unchanged. The raw image has one 8-bit
        /// channel with a stride equal to the width, so the buffer holds one byte per pixel.
        /// </summary>
        void ApplyMaskToDatabase(string filePath, ViewKey viewKey)
        {
            using (var bitmap = new Bitmap(filePath))
            {
                var (buffer, labelCount) = CLIPLib.CLIPLib.GetLabelBuffer(bitmap, BackGroundPixel);
                if(labelCount != 0)
                    Database.SetViewMask(viewKey.ToFilterString(), new RawImage(bitmap.Width, bitmap.Height, 1, ImageChannelDepth.Depth_8, buffer, bitmap.Width));
            }
        }
        protected override bool OpenFileCheckAndApplyMaskToDatabase(
         string filePath,
             ref List<string> prevErrors, ref bool canceled)
        {
            try
            {
                if (!CheckValidAndApplyToDatabase(filePath)) return false;
            }
            catch (Exception e)
            {
                if (!prevErrors.Contains(e.Message))
                {
                    if (ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowErrorBox("Failed to apply mask '" + Path.GetFileName(filePath) + "': " + e.Message, Properties.Resources.Caption_Import_Labels) == MessageBoxResult.Cancel)
                        canceled = true;

                    prevErrors.Add(e.Message);
                }
            }
            
            return true;
        }

        /// <summary>
        /// The size is read from the PNG itself, since this import has no parsed record to take it
        /// from.
        /// </summary>
        protected override bool CheckValidAndApplyToDatabase(string filePath)
        {
            //check size
            var (width, height) = PngHelper.GetImageSize(filePath);

            // An oversized file is applied only after the user agrees; declining stops the batch.
            if (width > MaxImageSize || height > MaxImageSize)
            {
                if (!PromptUserIfShouldContinue(Path.GetFileName(filePath), Properties.Resources.Caption_Import_Labels)) return false;
            }
            CheckMatchedAndApplyMask(filePath);
            return true;
        }


        /// <summary>
        /// Only the PNG header is checked here; the image content is read later, when the mask is
        /// applied.
        /// </summary>
        protected override bool CheckIsValidFile(string filePath)
        {
            return PngHelper.IsPngHeader(filePath);
        }

        /// <summary>
        /// A file with no matching view is added to NoMatches and writes nothing.
        /// </summary>
        protected override void CheckMatchedAndApplyMask(string filePath)
        {
            var fileName = Path.GetFileName(filePath);
            var sortedViewKey = Database.List("'" + fileName + "'", string.Empty).FirstOrDefault();

            if (sortedViewKey == null)
            {
                NoMatches.Add(filePath);
                return;
            }
            ApplyMaskToDatabase(filePath, sortedViewKey);
        }

        /// <summary>
        /// Same flow as the other batches: size check first, then one file at a time, with system
        /// files skipped.
        /// </summary>
        protected override void ApplyMaskAndUpdateProgressControl(IProgressControl progressControl, CancellationToken token, List<string> images)
        {

            if (!IsSizeMatched())
            {
                ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowWarningBox(Properties.Resources.Warning_Message_ROI_Not_Matched_To_Mask, false);
                return;
            }

            var canceled = false;
            ResetProgressControl(progressControl, images.Count);

            var prevErrors = new List<string>();
            var deferrers = GetDeferrersForEntireStream();

            var counter = 0;
            foreach (var filePath in images)
            {
                // Skipped system files still advance Position, so the progress count stays in step
                // with the list.
                progressControl.Position = counter++;
                progressControl.Description = "Apply Masks '" + Path.GetFileName(filePath) + "' ...";
                //The system may create "Thumbs.db" or ".DS_Store" in the folder; those files are skipped
                if (!(filePath.EndsWith("Thumbs.db") || filePath.EndsWith(".DS_Store")))
                {
                    if (!OpenFileCheckAndApplyMaskToDatabase(filePath, ref prevErrors, ref canceled))
                        break;
                    try
                    {
                        if (token.IsCancellationRequested || canceled)
                            break;
                    }
                    catch (Exception e)
                    {
                        ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>().ShowErrorBox("Failed to cancel '" + Path.GetFileName(filePath) + "': " + e.Message, Properties.Resources.Caption_Import_Masks);
                    }
                }
            }

            deferrers.ForEach(d => d.Dispose());
        }
    }
}
