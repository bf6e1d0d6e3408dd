using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using CLIP.Message;
using CLIP.Model;
using CLIP.View;
using GalaSoft.MvvmLight.Messaging;
using ViDi2;
using ViDi2.Training;
using ViDi2.UI;

namespace CLIP.ViewModel
{
    /// <summary>
    /// Base of the red tools' imports (regions, label files, JSON) and the DataContext of
    /// RedCheckConflictViewDialog: follows the selected red tool and settles the queued conflicts.
    /// </summary>
    public abstract class RedImportViewModel : ImportViewModelBase
    {
        private bool _isPreviewMode;

        protected RedImportViewModel(string fileFilter, bool isPreviewMode) : base(fileFilter)
        {
            _isPreviewMode = isPreviewMode;
            ImageAttributes.SetColorMatrix(new ColorMatrix { Matrix33 = 0.5f });
            ImportClickCommand = new RelayCommand(() => ImportClick(ApplyLabelAndUpdateProgressControl));
            Messenger.Default.Register<ChangeToolMessage>(this, "red", s =>
            {
                _tool = s.Element;
                _database = _tool.Database;
            });
        }

        /// <summary>
        /// The host's preview mode: labels keep their classes in it, else they are good or bad.
        /// </summary>
        public bool IsPreviewMode
        {
            get => _isPreviewMode;
            set
            {
                _isPreviewMode = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Views whose label differs from the imported one, to be settled in the conflict dialog.
        /// </summary>
        public List<RedConflictItem> ConflictViews { get; } = new List<RedConflictItem>();

        /// <summary>
        /// Draws an overlay see-through.
        /// </summary>
        protected ImageAttributes ImageAttributes { get; } = new ImageAttributes();

        /// <summary>
        /// Applies the queued conflicts whose imported label was chosen and empties the queue.
        /// </summary>
        public void ApplyConflictItem()
        {
            ConflictViews.FindAll(item => item.IsImportedSelected).ForEach(ApplyLabelFromConflictItem);
            ConflictViews.Clear();
        }

        public override void ClearFileList()
        {
            base.ClearFileList();
            ConflictViews.Clear();
        }

        protected override Window CreateConflictDialog()
        {
            return ConflictViews.Count > 0 ? new RedCheckConflictViewDialog() : null;
        }

        /// <summary>
        /// The view's stored overlay, and the view image with the imported label drawn over it.
        /// </summary>
        public abstract (BitmapSource, BitmapSource) GetOverlayImages(ViewKey viewKey, string filePath);

        protected abstract void ApplyLabelFromConflictItem(ConflictItem item);

        protected abstract void ApplyLabelAndUpdateProgressControl(IProgressControl progressControl, CancellationToken token, List<string> items);

        public abstract bool OpenFileCheckAndApplyLabelToDatabase(string filePath, ref List<string> prevErrors, ref bool canceled);

        protected virtual void CheckMatchedAndApplyLabel(string filePath)
        {
            CheckMatchedAndApplyLabel(filePath, null);
        }

        protected virtual void CheckMatchedAndApplyLabel(string filePath, object item)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// The pixels that differ from the background in red, the rest transparent.
        /// </summary>
        protected Bitmap CreateOverlayRegionImage(Bitmap image, int backGroundPixel)
        {
            var (buffer, _) = CLIPLib.CLIPLib.GetLabelBuffer(image, backGroundPixel);
            var labels = new byte[image.Width * image.Height];
            Marshal.Copy(buffer, labels, 0, labels.Length);
            Marshal.FreeHGlobal(buffer);

            var pixels = new int[labels.Length];
            for (var i = 0; i < labels.Length; i++)
            {
                pixels[i] = labels[i] != 0 ? Color.Red.ToArgb() : 0;
            }

            var overlay = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            var data = overlay.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            overlay.UnlockBits(data);
            return overlay;
        }

        protected BitmapSource GetBitmapSource(Bitmap bitmap)
        {
            return new FormsImage(bitmap).BitmapSource();
        }
    }
}
