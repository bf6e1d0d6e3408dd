using CLIPLib.Format;
using GalaSoft.MvvmLight.Messaging;
using System;
using CLIP.Message;
using ViDi2;
using ViDi2.Training;
using ViDi2.UI;
using CLIPFormat = CLIPLib.Format.CLIPFormat;

namespace CLIP.ViewModel
{
    /// <summary>
    /// Exports masks and images only. ExportLabel is empty, and MakeSaveFolder skips the Labels
    /// folder for this database type.
    /// </summary>
    public class BlueExportViewModel : ExportViewModel
    {
        /// <summary>
        /// Export 를 수행하는 Blue DataBase
        /// </summary>
        public IBlueDatabase Database => _database as IBlueDatabase;

        public BlueExportViewModel()
        {
            // Removing the handler from the previous tool before adding it keeps one subscription,
            // also when the same tool is sent again.
            Messenger.Default.Register<ChangeToolMessage>(this, "blue", s =>
            {
                if (_tool != null) _tool.Status.PropertyChanged -= StatusOnPropertyChanged;
                _tool = s.Element;
                _database = _tool.Database;
                _tool.Status.PropertyChanged += StatusOnPropertyChanged;
            });
        }

        /// <summary>
        /// 전달받은 viewKey 에 해당하는 데이터를 Export 합니다.
        /// </summary>
        /// <param name="viewKey"></param>
        /// <returns></returns>
        protected override bool Export(ViewKey viewKey)
        {
            // If the database is not a Blue database, view is null and Export returns false, which
            // stops the whole loop.
            var view = Database?.GetMarking(viewKey).Views[viewKey.Index];

            if (view == null)
            {
                return false;
            }

            if (IsMaskChecked)
            {
                ExportMask(view, viewKey);
            }

            if (IsImageChecked)
            {
                ExportImage(viewKey);
            }

            return true;
        }

        /// <summary>
        /// Not used
        /// </summary>
        /// <param name="view"></param>
        /// <param name="viewKey"></param>
        protected override void ExportLabel(IView view, ViewKey viewKey)
        {
        }
    }
}
