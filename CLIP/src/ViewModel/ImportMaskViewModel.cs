/*
 * Base for the mask imports: the constructor points ImportClickCommand at ImportClick with the
 * subclass's mask loop and the "mask" status bar token, and follows every tool change so the
 * database to import into is known. Subclasses supply the loop, the per-file check and apply, and
 * usually the two-argument CheckMatchedAndApplyMask.
 */
using System.Collections.Generic;
using System.Threading;
using CLIP.Message;
using GalaSoft.MvvmLight.Messaging;
using ViDi2.UI;

namespace CLIP.ViewModel
{
    /// <summary>
    /// Base of the mask imports (images, mask files, JSON): masks are imported for any tool, so it
    /// follows every tool selection.
    /// </summary>
    public abstract class ImportMaskViewModel : ImportViewModelBase
    {
        protected ImportMaskViewModel(string fileFilter) : base(fileFilter)
        {
            ImportClickCommand = new RelayCommand(() => ImportClick(ApplyMaskAndUpdateProgressControl, "mask"));
            // Registered without a token, unlike the red and green bases, which listen on "red"
            // and "green".
            Messenger.Default.Register<ChangeToolMessage>(this, s =>
            {
                _tool = s.Element;
                // A null tool leaves _database null, so ImportClick then only closes the window.
                _database = _tool?.Database;
            });
        }

        protected abstract void ApplyMaskAndUpdateProgressControl(IProgressControl progressControl, CancellationToken token, List<string> items);

        protected abstract bool OpenFileCheckAndApplyMaskToDatabase(string filePath, ref List<string> prevErrors, ref bool canceled);

        protected virtual void CheckMatchedAndApplyMask(string filePath)
        {
            // Passes a null item; the two-argument overload throws NotSupportedException unless a
            // subclass overrides it.
            CheckMatchedAndApplyMask(filePath, null);
        }

        protected virtual void CheckMatchedAndApplyMask(string filePath, object item)
        {
            throw new System.NotSupportedException();
        }
    }
}
