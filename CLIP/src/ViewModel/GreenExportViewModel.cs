/*
 * Exports green-tool views: for each view it writes the PNG image, a vglf label file with the
 * view's labeled tags and pose, and the encrypted mask, as the checked options select.
 */
using CLIPLib.Format;
using GalaSoft.MvvmLight.Messaging;
using CLIP.Message;
using Google.Protobuf;
using ViDi2;
using ViDi2.Training;
using ViDi2.UI;
using CLIPFormat = CLIPLib.Format.CLIPFormat;

namespace CLIP.ViewModel
{
    public class GreenExportViewModel : ExportViewModel
    {
        /// <summary>
        /// green label format 확장자
        /// </summary>
        protected const string LabelExtension = "vglf";

        /// <summary>
        /// Export 를 수행하는 Green DataBase
        /// </summary>
        public IGreenDatabase Database => _database as IGreenDatabase;

        public GreenExportViewModel()
        {
            // The "green" token limits this handler to tool changes sent for green tools. The
            // tool's database becomes the one all shared export helpers read.
            Messenger.Default.Register<ChangeToolMessage>(this, "green", s =>
            {
                // The handler leaves the previous tool before it joins the new one.
                if (_tool != null) _tool.Status.PropertyChanged -= StatusOnPropertyChanged;
                _tool = s.Element;
                _database = _tool.Database;
                _tool.Status.PropertyChanged += StatusOnPropertyChanged;
                // The command's enablement is checked again as soon as a new tool is set.
                ExportClickCommand?.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// 전달받은 viewKey 에 해당하는 데이터를 Export 합니다.
        /// </summary>
        /// <param name="viewKey"></param>
        /// <returns></returns>
        protected override bool Export(ViewKey viewKey)
        {
            // A null view returns false, and the caller then stops exporting all remaining items.
            var view = Database.GetMarking(viewKey).Views[viewKey.Index];

            if (view == null)
            {
                return false;
            }

            // The outputs are written in this order: image, then label, then mask. If a step
            // throws, the later outputs for that view are skipped.
            if (IsImageChecked)
            {
                ExportImage(viewKey);
            }

            if (IsLabelChecked)
            {
                ExportLabel(view, viewKey);
            }

            if (IsMaskChecked)
            {
                ExportMask(view, viewKey);
            }

            return true;
        }

        /// <summary>
        /// Label 을 export 합니다.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="viewKey"></param>
        protected override void ExportLabel(IView view, ViewKey viewKey)
        {
            using (var source = _database.GetViewImage(viewKey))
            {
                var width = source.Width;
                var height = source.Height;
                // LabeledTags is passed as null when the view is not an IGreenLabeledView. Width
                // and height come from the view image.
                var labelFormat = new GreenLabelFormat(viewKey, width, height, (view as IGreenLabeledView)?.LabeledTags, view.Pose,
                    view.RefPose);

                // The label bytes are wrapped in a CLIPFormat record of type GreenLabel, version
                // 1, before they are encrypted.
                var clipFormat = new CLIPFormat()
                {
                    Type = CLIPFormat.Types.Type.GreenLabel,
                    FormatVersion = 1,
                    LabelingInfo = ByteString.CopyFrom(labelFormat.ToBytes())
                };
                // The vglf extension sends the file to the Labels folder as
                // "{sample}_{frame}_{index}.vglf".
                var path = GetTargetPath(viewKey, LabelExtension);
                CLIPLib.CLIPLib.EncryptFile(clipFormat, path);
            }
        }
    }
}
