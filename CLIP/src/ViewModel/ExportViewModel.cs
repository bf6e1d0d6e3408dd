/*
 * Base view model for an export dialog that writes images, masks and label files for the views of
 * the current ViDi tool's database into a folder tree under a path the user picks. Subclasses
 * register for ChangeToolMessage to set _tool and _database, and they implement Export for a
 * single view key and ExportLabel. The Export command checks that the ROI is applied, then passes
 * every view key to ExportClick, which hosts ExportAndUpdateProgressControl in a status-bar
 * progress control. That method calls MakeSaveFolder, which sets _rootPath, and then calls Export
 * for each key. ExportImage and ExportMask build file names with GetTargetPath, so MakeSaveFolder
 * must run before they do.
 */
using Google.Protobuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using CLIP.Annotations;
using CLIP.Message;
using CLIP.Properties;
using GalaSoft.MvvmLight.Messaging;
using ViDi2;
using ViDi2.Common.Utilities;
using ViDi2.Logging;
using ViDi2.Training;
using ViDi2.Training.UI;
using ViDi2.Training.UI.ViewModels;
using ViDi2.UI;
using CLIPFormat = CLIPLib.Format.CLIPFormat;
using Directory = System.IO.Directory;
using Path = System.IO.Path;

namespace CLIP.ViewModel
{
    /// <summary>
    /// ExportViewModel
    /// </summary>
    public abstract class ExportViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Export 경로
        /// </summary>
        private string _selectedPath;

        /// <summary>
        /// 라벨 Export 여부
        /// </summary>
        private bool _isLabelChecked;

        /// <summary>
        /// 이미지 Export 여부
        /// </summary>
        private bool _isImageChecked;

        /// <summary>
        /// 마스크 Export 여부
        /// </summary>
        private bool _isMaskChecked;

        /// <summary>
        /// Export 를 수행하는 ViDi Tool
        /// </summary>
        protected ITool _tool;

        /// <summary>
        /// Export 를 수행하는 ViDi DataBase
        /// </summary>
        protected IToolDatabase _database;

        /// <summary>
        /// Export 될 파일의 Root Directory
        /// </summary>
        protected string _rootPath;

        /// <summary>
        /// Export 되는 중인지 여부
        /// </summary>
        private bool _mIsExport;

        /// <summary>
        /// MaskFormat 확장자
        /// </summary>
        protected const string MaskExtension = "vmf";

        /// <summary>
        /// Image 확장자
        /// </summary>
        protected const string ImageExtension = "png";

        /// <summary>
        /// Image 저장 폴더 이름
        /// </summary>
        protected const string ImageFolderName = "Images";

        /// <summary>
        /// Label 저장 폴더 이름
        /// </summary>
        protected const string LabelFolderName = "Labels";

        /// <summary>
        /// Mask 저장 폴더 이름
        /// </summary>
        protected const string MaskFolderName = "Masks";

        /// <summary>
        /// Close Action 
        /// </summary>
        public Action CloseAction;

        /// <summary>
        /// Both commands are built here, so any code that uses them after construction can rely on
        /// them being set.
        /// </summary>
        protected ExportViewModel()
        {
            BrowseClickCommand = new RelayCommand(
                () =>
                {
                    // The folder picker dialog is owned by the first open ExportWindow. If the
                    // user cancels, SelectedPath keeps its previous value.
                    FolderPicker folderPicker = new FolderPicker();
                    if (folderPicker.ShowDialog(Application.Current.Windows.OfType<ExportWindow>().First()) !=
                        true)
                    {
                        return;
                    }

                    SelectedPath = folderPicker.ResultPath;
                });

            // The second lambda is the CanExecute predicate. It disables the button while
            // _isExporting is true, and the flag's setter tells the UI to check it again.
            ExportClickCommand = new RelayCommand(
                () =>
                {
                    // With no tool selected yet there is nothing to export, so the dialog just
                    // closes.
                    if (_database == null)
                    {
                        CloseAction?.Invoke();
                        return;
                    }

                    // Locking on the database object makes a second export on the same database
                    // wait until this one leaves the block.
                    lock (_database)
                    {
                        // If the ROI has not been applied, a warning is shown and the dialog stays
                        // open. No folders or files are created in that case.
                        if (!_database.IsROIApplied())
                        {
                            ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>()
                                .ShowWarningBox(Resources.Warning_Message_Export_Before_Apply_ROI, false);
                            return;
                        }

                        _isExporting = true;

                        // List("") returns every view key in the database. The method-group
                        // argument fixes the generic T of ExportClick to the key type that
                        // ExportAndUpdateProgressControl accepts.
                        ExportClick(_database.List("").ToList(),
                            ExportAndUpdateProgressControl);
                        // The flag is cleared and the dialog closes once ExportClick has returned.
                        _isExporting = false;
                        CloseAction?.Invoke();
                    }
                },
                () => !_isExporting);
        }

        /// <summary>
        /// The finalizer removes every Messenger registration this instance made, including the
        /// tool-change handler that subclasses register.
        /// </summary>
        ~ExportViewModel()
        {
            Messenger.Default.Unregister(this);
        }

        /// <summary>
        /// Dialog 를 통해 Export 할 경로를 설정하는 RelayCommand 입니다.
        /// </summary>
        public IRelayCommand BrowseClickCommand { get; internal set; }

        /// <summary>
        /// Export 를 수행하는 RelayCommand 입니다.
        /// </summary>
        public IRelayCommand ExportClickCommand { get; internal set; }

        /// <summary>
        /// Export 경로 
        /// </summary>
        public string SelectedPath
        {
            get => _selectedPath;
            set
            {
                _selectedPath = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 라벨 Export 여부
        /// </summary>
        public bool IsLabelChecked
        {
            get => _isLabelChecked;
            set
            {
                _isLabelChecked = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 이미지 Export 여부
        /// </summary>
        public bool IsImageChecked
        {
            get => _isImageChecked;
            set
            {
                _isImageChecked = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 마스크 Export 여부
        /// </summary>
        public bool IsMaskChecked
        {
            get => _isMaskChecked;
            set
            {
                _isMaskChecked = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Export 되는 중인지 여부
        /// </summary>
        protected bool _isExporting
        {
            get => _mIsExport;
            set
            {
                _mIsExport = value;
                // Each change to the flag makes the Export button check its CanExecute predicate
                // again.
                ExportClickCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>   
        /// PropertyChanged 이벤트
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the name of the property that calls this, so setters pass
            // no argument.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Subclasses attach this handler to the current tool's Status. Any status change makes the
        /// Export command check its CanExecute predicate again.
        /// </summary>
        protected virtual void StatusOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ExportClickCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// ViDi 에 접근 제한을 설정합니다.
        /// </summary>
        /// <returns></returns>
        protected List<IDisposable> GetDeferrersForEntireStream()
        {
            // The caller owns the returned handles and must dispose them to end the deferral.
            // ExportAndUpdateProgressControl disposes them after its loop.
            var deferrers = new List<IDisposable>();

            deferrers.Add(_database.Stream.Database.DeferChangedSignal());
            // One deferral is taken for the stream database, plus one for the database of each
            // descendant tool in the stream.
            deferrers.AddRange(_database.Stream.Tools.Descendants.Select(t => t.Database.DeferChangedSignal()));

            return deferrers;
        }

        /// <summary>
        /// Writes the label file for one view. Red and green subclasses write vrlf and vglf files;
        /// the blue subclass leaves this method empty.
        /// </summary>
        protected abstract void ExportLabel(IView view, ViewKey viewKey);

        /// <summary>
        /// Exports one view. Returning false ends the whole export loop in
        /// ExportAndUpdateProgressControl, not just this item.
        /// </summary>
        protected abstract bool Export(ViewKey viewKey);

        /// <summary>
        /// ProgressControl 을 재설정합니다.
        /// </summary>
        /// <param name="progressControl"></param>
        /// <param name="count"></param>
        protected void ResetProgressControl(IProgressControl progressControl, int count)
        {
            // The progress counts whole images: for example, with 12 items the target is 12 and
            // the position is shown as a whole number.
            progressControl.Position = 0;
            progressControl.TargetLength = count;
            progressControl.Unit = "img(s)";
            progressControl.ProgressFormat = "{0:0}";
            progressControl.ScalingFactor = 1d;
        }

        /// <summary>
        /// Export 되는 이미지들의 ProgressControl 을 설정하고 해당 이미지들을 Export 합니다.
        /// </summary>
        /// <typeparam name="T">SortedViewKey </typeparam>
        /// <param name="items">SortedViewKey List</param>
        /// <param name="exportAction">export action</param>
        protected void ExportClick<T>(List<T> items, Action<IProgressControl, CancellationToken, List<T>> exportAction)
        {
            // The status bar item is created first so that the progress callback can add it to the
            // status bar and later remove it.
            var statusItem = ServiceLocator.Instance.GetNewInstance<IStatusBarItemFactory>().Create();
            statusItem.Content = ServiceLocator.Instance.GetNewInstance<IProgressControlFactory>()
                .Create((progressControl, token) =>
                {
                    try
                    {
                        // InvokeAndBlock waits until the item is in the status bar before work
                        // starts. The ExportStart notice is only queued.
                        ServiceLocator.Instance.GetExistingInstance<IDispatcher>().InvokeAndBlock(
                            () => { Messenger.Default.Send(new AddToStatusBarMessage(statusItem), "export"); });
                        ServiceLocator.Instance.GetExistingInstance<IDispatcher>().Invoke(
                            () => { Messenger.Default.Send(new ExPortStatusMessage(ExPortStatusCode.ExportStart)); });
                        // DynamicInvoke calls the delegate with the progress control, the token
                        // and the item list in that order.
                        exportAction.DynamicInvoke(progressControl, token, items);
                    }
                    catch (Exception exception)
                    {
                        // Exceptions from the export action are logged here, not rethrown. The
                        // finally block still removes the progress item and sends ExportStop.
                        ViDiLogManager.GetLogger(typeof(DatabaseOverviewViewModelBase)).Error(exception);
                    }
                    finally
                    {
                        ServiceLocator.Instance.GetExistingInstance<IDispatcher>().Invoke(
                            () =>
                            {
                                Messenger.Default.Send(new RemoveFromStatusBarMessage(statusItem), "export");
                            });
                        ServiceLocator.Instance.GetExistingInstance<IDispatcher>().Invoke(
                            () => { Messenger.Default.Send(new ExPortStatusMessage(ExPortStatusCode.ExportStop)); });
                    }
                });
        }

        /// <summary>
        /// 각 이미지를 비동기로 export 하고 ProgressControl 을 업데이트합니다.
        /// </summary>
        /// <param name="progressControl"></param>
        /// <param name="token"></param>
        /// <param name="items"></param>
        protected void ExportAndUpdateProgressControl(IProgressControl progressControl, CancellationToken token,
            List<SortedViewKey> items)
        {
            // canceled is set when the user picks Cancel in an error box. It ends the loop the
            // same way the token does.
            var canceled = false;
            ResetProgressControl(progressControl, items.Count);
            List<string> errorCodeList = new List<string>();

            // Change signals on the stream's databases are deferred for the whole loop and
            // released at its end.
            var deferrers = GetDeferrersForEntireStream();
            var index = 0;
            MakeSaveFolder();
            foreach (var item in items)
            {
                // Position is set before each item is exported, so it shows how many items are
                // already done. With 3 items the positions are 0, 1 and 2.
                progressControl.Position = index++;
                progressControl.Description = $"Export Labels '{item.SampleName}' ...";
                try
                {
                    // A null view makes Export return false, and the export stops at that item.
                    if (!Export(item))
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    // Errors are keyed by message text, so each distinct message is shown once.
                    // Later items that fail with the same message are skipped without a prompt.
                    if (!errorCodeList.Contains(e.Message))
                    {
                        var result =
                            ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>()
                                .ShowErrorBox($"Failed to export labels '{item.SampleName}': {e.Message}",
                                    Resources.Caption_Export_Labels);
                        // Only Cancel stops the export. Any other answer continues with the next
                        // item.
                        if (result == MessageBoxResult.Cancel)
                        {
                            canceled = true;
                        }

                        errorCodeList.Add(e.Message);
                    }
                }

                try
                {
                    // Cancellation is checked after each item, so the item in progress always
                    // finishes before the loop stops.
                    if (token.IsCancellationRequested | canceled)
                        break;
                }
                catch (Exception e)
                {
                    ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>()
                        .ShowErrorBox($"Failed to cancel '{item.SampleName}': {e.Message}",
                            Resources.Caption_Export_Labels);
                }
            }

            // Disposing the deferrers releases the change signals held back during the export.
            deferrers.ForEach(d => d.Dispose());
        }

        /// <summary>
        /// Export 할 폴더를 생성합니다.
        /// </summary>
        protected void MakeSaveFolder()
        {
            // The folder tree is made of SelectedPath, then the workspace, stream and tool names,
            // then one subfolder per export kind.
            var workspaceName = _database.Stream.Workspace.DisplayName;
            var streamName = _database.Stream.Name;
            string toolName = null;
            // The tool name is read only from green, red or blue databases. Any other database
            // type leaves it null.
            switch (_database)
            {
                case IGreenDatabase greenDatabase:
                    toolName = greenDatabase.Tool.Name;
                    break;
                case IRedDatabase redDatabase:
                    toolName = redDatabase.Tool.Name;
                    break;
                case IBlueDatabase blueDatabase:
                    toolName = blueDatabase.Tool.Name;
                    break;
            }

            // Without a tool name, the method returns without setting _rootPath or creating any
            // folders.
            if (toolName == null)
            {
                return;
            }

            // For example, with SelectedPath "D:\out", workspace "W", stream "S" and tool "T",
            // _rootPath becomes "D:\out\W\S\T" and images go to "D:\out\W\S\T\Images".
            _rootPath = $"{SelectedPath}\\{workspaceName}\\{streamName}\\{toolName}";
            var imagesPath = $"{_rootPath}\\{ImageFolderName}";
            var labelFolderPath = $"{_rootPath}\\{LabelFolderName}";
            var maskFolderPath = $"{_rootPath}\\{MaskFolderName}";
            try
            {
                // A folder is created only for the kinds that are checked. CreateDirectory also
                // creates any missing parent folders.
                if (IsMaskChecked && !Directory.Exists(maskFolderPath))
                {
                    Directory.CreateDirectory(maskFolderPath);
                }

                if (IsImageChecked && !Directory.Exists(imagesPath))
                {
                    Directory.CreateDirectory(imagesPath);
                }

                // No label folder is made for blue databases, because the blue subclass writes no
                // labels.
                if (IsLabelChecked && !(_database is IBlueDatabase) && !Directory.Exists(labelFolderPath))
                {
                    Directory.CreateDirectory(labelFolderPath);
                }
            }
            catch (Exception exception)
            {
                // A failure to create a folder is only logged. The export goes on, and later file
                // writes into that folder can then fail one by one.
                ViDiLogManager.GetLogger(typeof(DatabaseOverviewViewModelBase))
                    .Error(exception);
            }
        }

        /// <summary>
        /// export 경로를 생성합니다.
        /// </summary>
        /// <param name="viewKey"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected string GetTargetPath(ViewKey viewKey, string extension)
        {
            // The extension is matched in lower case, but the file name keeps the extension as it
            // was passed. For example, sample "part.bmp", frame 0, view 2 with "png" gives
            // "{_rootPath}\Images\part_0_2.png".
            switch (extension.ToLower())
            {
                case MaskExtension:
                    return
                        $"{_rootPath}\\{MaskFolderName}\\{Path.GetFileNameWithoutExtension(viewKey.SampleName)}_{viewKey.FrameIndex}_{viewKey.Index}.{extension}";
                // Green (vglf) and red (vrlf) label files both go to the Labels folder.
                case "vglf":
                    return
                        $"{_rootPath}\\{LabelFolderName}\\{Path.GetFileNameWithoutExtension(viewKey.SampleName)}_{viewKey.FrameIndex}_{viewKey.Index}.{extension}";
                case "vrlf":
                    return
                        $"{_rootPath}\\{LabelFolderName}\\{Path.GetFileNameWithoutExtension(viewKey.SampleName)}_{viewKey.FrameIndex}_{viewKey.Index}.{extension}";
                case ImageExtension:
                    return
                        $"{_rootPath}\\{ImageFolderName}\\{Path.GetFileNameWithoutExtension(viewKey.SampleName)}_{viewKey.FrameIndex}_{viewKey.Index}.{extension}";
                // An extension that matches no case gives null, so any caller passing it to a file
                // API would fail.
                default:
                    return null;
            }
        }

        /// <summary>
        /// 이미지를 export 합니다.
        /// </summary>
        /// <param name="viewKey"></param>
        protected void ExportImage(ViewKey viewKey)
        {
            // Both the image and the file stream are disposed after the PNG is written.
            using (var source = _database.GetViewImage(viewKey))
            {
                // File.Create overwrites an existing file, so running the export again replaces
                // earlier output with the same name.
                using (var fileStream = File.Create(GetTargetPath(viewKey, ImageExtension)))
                {
                    source.Save(fileStream, ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// 마스크를 export 합니다.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="viewKey"></param>
        protected void ExportMask(IView view, ViewKey viewKey)
        {
            int width, height;
            byte[] maskBuffer;
            using (var mask = _database.GetViewMask(viewKey))
            {
                // The mask image may be null. In that case a null bitmap is passed on to
                // ImageToByteArray.
                maskBuffer = CLIPLib.CLIPLib.ImageToByteArray(mask?.Bitmap);
            }

            // The view image is read only for its width and height, which are stored in the mask
            // format with the view's pose and reference pose.
            using (var image = _database.GetViewImage(viewKey))
            {
                width = image.Width;
                height = image.Height;
                var maskFormat =
                    new CLIPLib.Format.MaskFormat(viewKey, width, height, maskBuffer, view.Pose,
                        view.RefPose); //mask format load

                // The mask bytes are wrapped in a CLIPFormat record of type Mask, version 1, and
                // the whole record is encrypted to the vmf file.
                var clipFormat = new CLIPFormat()
                {
                    Type = CLIPFormat.Types.Type.Mask,
                    FormatVersion = 1,
                    LabelingInfo = ByteString.CopyFrom(maskFormat.ToBytes())
                };

                var path = GetTargetPath(viewKey, MaskExtension);
                CLIPLib.CLIPLib.EncryptFile(clipFormat, path);
            }
        }

        /// <summary>
        /// 프로퍼티들을 초기화합니다.
        /// </summary>
        public void InitProperties()
        {
            // Each assignment goes through its setter, so bound controls are refreshed to an empty
            // path and unchecked boxes.
            SelectedPath = null;
            IsLabelChecked = false;
            IsImageChecked = false;
            IsMaskChecked = false;
        }
    }
}
