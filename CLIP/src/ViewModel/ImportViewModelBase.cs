using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using CLIP.Annotations;
using CLIP.Message;
using CLIP.Model;
using CLIP.Properties;
using CLIP.View;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using ViDi2.Common.Utilities;
using ViDi2.Logging;
using ViDi2.Training;
using ViDi2.Training.UI.ViewModels;
using ViDi2.UI;

namespace CLIP.ViewModel
{
    /// <summary>
    /// What the red, green and mask import view models share: the selected files, the two commands
    /// of the button bar and the run of an import on the host's progress control.
    /// </summary>
    public abstract class ImportViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Name of a defect class that has no name of its own; followed by the class, e.g. "Defect3".
        /// </summary>
        protected const string DefaultDefectName = "Defect";

        /// <summary>
        /// Largest width or height of an image that is imported.
        /// </summary>
        protected const int MaxImageSize = 8192;

        /// <summary>
        /// Filter of the file dialog, e.g. "Json files|*.json;*.JSON".
        /// </summary>
        private readonly string _fileFilter;

        private List<string> _selectedFiles = new List<string>();

        /// <summary>
        /// Import 를 수행하는 ViDi Tool
        /// </summary>
        protected ITool _tool;

        /// <summary>
        /// Import 를 수행하는 ViDi DataBase
        /// </summary>
        protected IToolDatabase _database;

        /// <summary>
        /// Close Action
        /// </summary>
        public Action CloseAction;

        protected ImportViewModelBase(string fileFilter)
        {
            _fileFilter = fileFilter;
            SelectFilesClickCommand = new RelayCommand(
                () =>
                {
                    var dialog = new OpenFileDialog { Filter = _fileFilter, Multiselect = true };
                    if (dialog.ShowDialog() != true)
                    {
                        return;
                    }

                    // Files that fail the subclass's check are listed apart and shown at once.
                    SelectedFiles = dialog.FileNames.Where(CheckIsValidFile).ToList();
                    Invalids.Clear();
                    Invalids.AddRange(dialog.FileNames.Except(SelectedFiles));
                    if (Invalids.Count > 0)
                    {
                        ShowDialog(new NoViewsNotifyDialog(true));
                    }
                });
        }

        /// <summary>
        /// Dialog 를 통해 Import 할 파일들을 선택하는 RelayCommand 입니다.
        /// </summary>
        public IRelayCommand SelectFilesClickCommand { get; }

        /// <summary>
        /// Import 를 수행하는 RelayCommand 입니다. Set by the subclass, over its loop.
        /// </summary>
        public IRelayCommand ImportClickCommand { get; protected set; }

        public IToolDatabase Database => _database;

        /// <summary>
        /// Files to import.
        /// </summary>
        public List<string> SelectedFiles
        {
            get => _selectedFiles;
            private set
            {
                _selectedFiles = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Selected files that are not valid.
        /// </summary>
        public List<string> Invalids { get; } = new List<string>();

        public int InvalidFilesCount => Invalids.Count;

        /// <summary>
        /// Imported files that matched no view.
        /// </summary>
        public List<string> NoMatches { get; } = new List<string>();

        public int NoMatchesCount => NoMatches.Count;

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Empties the file lists.
        /// </summary>
        public virtual void ClearFileList()
        {
            SelectedFiles = new List<string>();
            Invalids.Clear();
            NoMatches.Clear();
        }

        protected abstract bool CheckIsValidFile(string filePath);

        /// <summary>
        /// Whether every selected file has the size of the view it matches.
        /// </summary>
        protected virtual bool IsSizeMatched()
        {
            return true;
        }

        protected virtual bool CheckValidAndApplyToDatabase(string filePath)
        {
            return CheckValidAndApplyToDatabase(filePath, null);
        }

        protected virtual bool CheckValidAndApplyToDatabase(string filePath, object item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Asks whether to go on past a file larger than MaxImageSize; true for OK.
        /// </summary>
        protected bool PromptUserIfShouldContinue(string fileName, string caption)
        {
            return ServiceLocator.Instance.GetExistingInstance<IMessageBoxHelper>()
                .ShowErrorBox(string.Format(Resources.Warning_Message_Too_Large_Image, fileName, MaxImageSize), caption) == MessageBoxResult.OK;
        }

        /// <summary>
        /// The labels joined by commas, as CheckConflict splits them again; empty for none.
        /// </summary>
        protected static string JoinString(IEnumerable<string> labels)
        {
            return labels == null ? "" : string.Join(",", labels);
        }

        /// <summary>
        /// Whether the comma-separated label sets differ in either direction, in any order.
        /// </summary>
        protected virtual bool CheckConflict(string originLabel, string importedLabel)
        {
            var originLabels = originLabel.Split(',');
            var importedLabels = importedLabel.Split(',');
            return importedLabels.Except(originLabels).Any() || originLabels.Except(importedLabels).Any();
        }

        /// <summary>
        /// Keeps the original or the imported label of a conflict.
        /// </summary>
        public void SetSelectedLabel(ConflictItem item, bool isOrigin = true)
        {
            item.SelectedLabel = isOrigin ? item.OriginalLabel : item.ImportedLabel;
            item.IsOriginSelected = isOrigin;
            item.IsImportedSelected = !isOrigin;
        }

        /// <summary>
        /// ProgressControl 을 재설정합니다.
        /// </summary>
        protected void ResetProgressControl(IProgressControl progressControl, int count)
        {
            progressControl.Position = 0;
            progressControl.TargetLength = count;
            progressControl.Unit = "img(s)";
            progressControl.ProgressFormat = "{0:0}";
            progressControl.ScalingFactor = 1d;
        }

        /// <summary>
        /// ViDi 에 접근 제한을 설정합니다. The caller disposes every item.
        /// </summary>
        protected List<IDisposable> GetDeferrersForEntireStream()
        {
            var deferrers = new List<IDisposable> { _database.Stream.Database.DeferChangedSignal() };
            deferrers.AddRange(_database.Stream.Tools.Descendants.Select(t => t.Database.DeferChangedSignal()));
            return deferrers;
        }

        /// <summary>
        /// The dialog of the conflicts that the import queued, or null for none.
        /// </summary>
        protected virtual Window CreateConflictDialog()
        {
            return null;
        }

        /// <summary>
        /// Runs the import loop over the selected files on a progress control in the host's status
        /// bar, then shows the files that matched no view and the conflicts. Without a tool it only
        /// closes the window. The status bar messages go out under the given token.
        /// </summary>
        protected void ImportClick(Action<IProgressControl, CancellationToken, List<string>> importAction, string statusBarToken = "import")
        {
            if (_database == null)
            {
                CloseAction?.Invoke();
                return;
            }

            var items = SelectedFiles.ToList();
            NoMatches.Clear();
            var statusItem = ServiceLocator.Instance.GetNewInstance<IStatusBarItemFactory>().Create();
            statusItem.Content = ServiceLocator.Instance.GetNewInstance<IProgressControlFactory>()
                .Create((progressControl, token) =>
                {
                    try
                    {
                        ServiceLocator.Instance.GetExistingInstance<IDispatcher>().InvokeAndBlock(
                            () => { Messenger.Default.Send(new AddToStatusBarMessage(statusItem), statusBarToken); });
                        importAction(progressControl, token, items);
                    }
                    catch (Exception exception)
                    {
                        ViDiLogManager.GetLogger(typeof(DatabaseOverviewViewModelBase)).Error(exception);
                    }
                    finally
                    {
                        ServiceLocator.Instance.GetExistingInstance<IDispatcher>().Invoke(
                            () =>
                            {
                                Messenger.Default.Send(new RemoveFromStatusBarMessage(statusItem), statusBarToken);
                                if (NoMatches.Count > 0)
                                {
                                    ShowDialog(new NoViewsNotifyDialog());
                                }

                                var conflictDialog = CreateConflictDialog();
                                if (conflictDialog != null)
                                {
                                    ShowDialog(conflictDialog);
                                }
                            });
                    }
                });
            CloseAction?.Invoke();
        }

        private void ShowDialog(Window dialog)
        {
            dialog.DataContext = this;
            dialog.ShowDialog();
        }
    }
}
