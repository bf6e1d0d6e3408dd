/*
 * Holds one import conflict between a view's existing label and a label read from an imported
 * file, as bindable state that a UI can show and a user can resolve. Every property setter stores
 * the value and raises PropertyChanged with that property's name, even when the value is
 * unchanged. Both constructors fill in the key, the path and the two labels, and clear both
 * selection flags, which leaves SelectedLabel null until it is set. RedConflictItem adds an
 * ImportedLabelType, which is derived once from the imported label at construction.
 */
namespace CLIP.Model
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using Annotations;
    using ViDi2.Training;

    public class ConflictItem: INotifyPropertyChanged
    {
        private string _filePath;
        private ViewKey _viewKey;
        private string _originalLabel;
        private string _importedLabel;
        private string _selectedLabel;
        private bool _isOriginSelected;
        private bool _isImportedSelected;

        public string FilePath
        {
            get => _filePath;
            set
            {
                _filePath = value;
                RaisePropertyChanged(nameof(FilePath));
            }
        }

        public ViewKey ViewKey
        {
            get => _viewKey;
            set
            {
                _viewKey = value;
                RaisePropertyChanged(nameof(ViewKey));
            }
        }

        public string OriginalLabel
        {
            get => _originalLabel;
            set
            {
                _originalLabel = value;
                RaisePropertyChanged(nameof(OriginalLabel));
            }
        }

        public string ImportedLabel
        {
            get => _importedLabel;
            set
            {
                _importedLabel = value;
                RaisePropertyChanged(nameof(ImportedLabel));
            }
        }

        /// <summary>
        /// The view model reads this when it resolves the conflict: the value good labels the view
        /// good, and any other value writes regions from the imported file.
        /// </summary>
        public string SelectedLabel
        {
            get => _selectedLabel;
            set
            {
                _selectedLabel = value;
                RaisePropertyChanged(nameof(SelectedLabel));
            }
        }
        /// <summary>
        /// The two selection flags are independent booleans, and nothing here keeps them mutually
        /// exclusive or in step with SelectedLabel.
        /// </summary>
        public bool IsOriginSelected
        {
            get => _isOriginSelected;
            set
            {
                _isOriginSelected = value;
                RaisePropertyChanged(nameof(IsOriginSelected));
            }
        }
        public bool IsImportedSelected
        {
            get => _isImportedSelected;
            set
            {
                _isImportedSelected = value;
                RaisePropertyChanged(nameof(IsImportedSelected));
            }
        }

        public ConflictItem(ViewKey viewKey, string filePath, string originalLabel, string importedLabel)
        {
            ViewKey = viewKey;
            FilePath = filePath;
            OriginalLabel = originalLabel;
            ImportedLabel = importedLabel;
            IsOriginSelected = false;
            IsImportedSelected = false;
        }
        
        /// <summary>
        /// A SortedViewKey is accepted here and stored through the ViewKey property, so either key
        /// kind ends up in the same place.
        /// </summary>
        public ConflictItem(SortedViewKey viewKey, string filePath, string originalLabel, string importedLabel)
        {
            ViewKey = viewKey;
            FilePath = filePath;
            OriginalLabel = originalLabel;
            ImportedLabel = importedLabel;
            IsOriginSelected = false;
            IsImportedSelected = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers, the null-conditional call does nothing. CallerMemberName would fill
        /// in the name when a setter calls this with no argument, but every caller here passes
        /// nameof explicitly.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    public class RedConflictItem : ConflictItem
    {
        private LabelType _ImportedLabelType;
        public LabelType ImportedLabelType
        {
            get => _ImportedLabelType;
            set
            {
                _ImportedLabelType = value;
                RaisePropertyChanged(nameof(ImportedLabelType));
            }
        }

        public RedConflictItem(SortedViewKey viewKey, string filePath, string originalLabel, string importedLabel) : base(viewKey, filePath, originalLabel, importedLabel)
        {
            // The mapping is case-sensitive. Null or empty gives None, exactly good gives Good,
            // and anything else, such as bad or a comma-joined list of defect names, gives Bad.
            ImportedLabelType = string.IsNullOrEmpty(importedLabel) ? LabelType.None : importedLabel == "good" ? LabelType.Good : LabelType.Bad;
        }
        
        public RedConflictItem(ViewKey viewKey, string filePath, string originalLabel, string importedLabel) : base(viewKey, filePath, originalLabel, importedLabel)
        {
            // Same mapping as the SortedViewKey constructor, so both key kinds classify labels
            // identically.
            ImportedLabelType = string.IsNullOrEmpty(importedLabel) ? LabelType.None : importedLabel == "good" ? LabelType.Good : LabelType.Bad;
        }
    }
}
