/*
 * Exports red-tool views: for each view it writes the PNG image, a vrlf label file, and the
 * encrypted mask, as the checked options select. The label file holds the labeled regions, a good
 * or bad verdict and one region image per known class.
 */
using CLIPLib.Format;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Drawing;
using CLIP.Message;
using Google.Protobuf;
using ViDi2;
using ViDi2.Training;
using ViDi2.UI;
using CLIPFormat = CLIPLib.Format.CLIPFormat;
using CLIPLib;

namespace CLIP.ViewModel
{
    public class RedExportViewModel : ExportViewModel
    {
        /// <summary>
        /// red format 확장자
        /// </summary>
        protected const string LabelExtension = "vrlf";

        /// <summary>
        /// Export 를 수행하는 Red DataBase
        /// </summary>
        public IRedDatabase Database => _database as IRedDatabase;

        public RedExportViewModel()
        {
            // The "red" token limits this handler to tool changes sent for red tools. The tool's
            // database becomes the source for every export step.
            Messenger.Default.Register<ChangeToolMessage>(this, "red", s =>
            {
                // The handler leaves the previous tool before it joins the new one.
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
            // A null view returns false, which ends the export loop for all remaining items.
            var view = Database.GetMarking(viewKey).Views[viewKey.Index];

            if (view == null)
            {
                return false;
            }

            // The outputs are written in this order: image, label, mask. If a step throws, the
            // remaining outputs for that view are skipped.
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
            // The verdict has three states. An unlabeled view gives null, a labeled view with no
            // regions gives "good", and a labeled view with, for example, 2 regions gives "bad".
            bool? isBad = null;
            var maskBufferDictionary = new Dictionary<string, byte[]>();
            IReadOnlyCollection<IRegion> labeledRegions = null;

            if (view.IsLabeled)
            {
                labeledRegions = (view as IRedLabeledView).LabeledRegions;
                isBad = labeledRegions.Count > 0;
            }

            using (var image = _database.GetViewImage(viewKey))
            {
                var width = image.Width;
                var height = image.Height;

                // One region image is stored for each known class, keyed by class name.
                // Dictionary.Add would throw if a class name appeared twice.
                foreach (var className in Database.Tool.KnownClasses)
                {
                    // The regions image may be null, and then a null bitmap is passed to
                    // ImageToByteArray. The bitmap is disposed after it is converted.
                    using (var mask = Database.GetRegionsImage(viewKey, className)?.Bitmap)
                    {
                        maskBufferDictionary.Add(className, CLIPLib.CLIPLib.ImageToByteArray(mask));
                    }
                }

                // The verdict is turned into a string here. labeledRegions stays null for
                // unlabeled views.
                var labelFormat = new RedLabelFormat(viewKey, width, height, labeledRegions,
                    maskBufferDictionary, isBad == true ? "bad" : (isBad == false ? "good" : null), view.Pose,
                    view.RefPose);
                // The label bytes are wrapped in a CLIPFormat record of type RedLabel, version 1,
                // and the record is encrypted to the file.
                CLIPFormat clipFormat = new CLIPFormat()
                {
                    Type = CLIPFormat.Types.Type.RedLabel,
                    FormatVersion = 1,
                    LabelingInfo = ByteString.CopyFrom(labelFormat.ToBytes())
                };
                // The vrlf extension sends the file to the Labels folder as
                // "{sample}_{frame}_{index}.vrlf".
                var path = GetTargetPath(viewKey, LabelExtension);
                CLIPLib.CLIPLib.EncryptFile(clipFormat, path);
            }
        }
    }
}
