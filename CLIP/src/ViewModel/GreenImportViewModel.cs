using System.Collections.Generic;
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
    /// Base of the green tools' imports (label files, JSON) and the DataContext of
    /// GreenCheckConflictViewDialog: follows the selected green tool and settles the queued conflicts.
    /// </summary>
    public abstract class GreenImportViewModel : ImportViewModelBase
    {
        protected GreenImportViewModel(string fileFilter) : base(fileFilter)
        {
            ImportClickCommand = new RelayCommand(() => ImportClick(ApplyLabelAndUpdateProgressControl));
            Messenger.Default.Register<ChangeToolMessage>(this, "green", s =>
            {
                _tool = s.Element;
                _database = _tool.Database;
            });
        }

        public new IGreenDatabase Database => _database as IGreenDatabase;

        /// <summary>
        /// Views whose tags differ from the imported ones, to be settled in the conflict dialog.
        /// </summary>
        public List<ConflictItem> ConflictViews { get; } = new List<ConflictItem>();

        /// <summary>
        /// Tags every queued view with its selected label, as an import does, and empties the queue.
        /// </summary>
        public void ApplyConflictItem()
        {
            foreach (var item in ConflictViews)
            {
                Database.ClearViews(item.ViewKey.ToFilterString(), ClearViewMode.Labeled);
                Database.Tag(item.ViewKey.ToFilterString(), item.SelectedLabel);
            }

            Database.Update("", true, true);
            ConflictViews.Clear();
        }

        public BitmapSource GetViewImage(ViewKey viewKey)
        {
            using (var image = Database.GetViewImage(viewKey))
            {
                return image.BitmapSource();
            }
        }

        public override void ClearFileList()
        {
            base.ClearFileList();
            ConflictViews.Clear();
        }

        protected override Window CreateConflictDialog()
        {
            return ConflictViews.Count > 0 ? new GreenCheckConflictViewDialog() : null;
        }

        /// <summary>
        /// Whether the labels may be imported into the tool; warns when not.
        /// </summary>
        public abstract bool CheckCanImport(IReadOnlyCollection<string> labelList);

        protected abstract bool IsContainMultipleTags(IReadOnlyCollection<string> labelList);

        protected abstract void ApplyLabelAndUpdateProgressControl(IProgressControl progressControl, CancellationToken token, List<string> items);

        public abstract bool OpenFileCheckAndApplyLabelToDatabase(string filePath, ref List<string> prevErrors, ref bool canceled);

        protected abstract void CheckMatchedAndApplyLabel(string filePath, object item);
    }
}
