// Stand-in for the host's SDK: the tools, databases and views of the training program, written from
// the plug-in's callers. The host hands in their implementations. Not the host's code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ViDi2.Training;

namespace ViDi2
{
    /// <summary>
    /// Kinds of tool.
    /// </summary>
    public enum ToolType
    {
        Locator,
        Measurer,
        Segmenter,
        ColorExtractor,
        Detector,
        Reader,
        Classifier,
        Root,
        PrTool,
    }

    /// <summary>
    /// What ClearViews removes from the views.
    /// </summary>
    public enum ClearViewMode
    {
        Clear,
        Views,
        Labeled,
    }

    public interface IView
    {
        bool IsLabeled { get; }

        Matrix Pose { get; }

        Matrix RefPose { get; }
    }

    public interface IRedView : IView
    {
    }

    public interface IRedLabeledView : IRedView
    {
        IReadOnlyCollection<IRegion> LabeledRegions { get; }
    }

    public interface IGreenLabeledView : IView
    {
        IReadOnlyCollection<string> LabeledTags { get; }
    }
}

namespace ViDi2.Training
{
    public interface ITool
    {
        string Name { get; }

        ToolType Type { get; }

        IToolDatabase Database { get; }

        INotifyPropertyChanged Status { get; }
    }

    public interface IRedTool : ITool
    {
        IReadOnlyCollection<string> KnownClasses { get; }
    }

    /// <summary>
    /// The views of a frame, and its overlay.
    /// </summary>
    public interface IMarking<out TView> where TView : IView
    {
        IReadOnlyList<TView> Views { get; }

        IImage OverlayImage(UI.DrawingContext drawingContext);
    }

    public interface IDatabase
    {
        /// <summary>
        /// The views that the filter selects, in the sort order.
        /// </summary>
        IReadOnlyList<SortedViewKey> List(string filter = "", string sortOrder = "", bool includeUnprocessed = false);

        /// <summary>
        /// Holds back the database's changed signal until it is disposed.
        /// </summary>
        IDisposable DeferChangedSignal();
    }

    public interface IWorkspace
    {
        string DisplayName { get; }
    }

    public interface IToolCollection
    {
        IEnumerable<ITool> Descendants { get; }
    }

    public interface IStream
    {
        string Name { get; }

        IWorkspace Workspace { get; }

        IDatabase Database { get; }

        IToolCollection Tools { get; }
    }

    public interface IToolDatabase : IDatabase
    {
        IStream Stream { get; }

        IImage GetViewImage(ViewKey viewKey, string layer = "", int channel = 0);

        IImage GetViewMask(ViewKey viewKey);

        void SetViewMask(string filter, IImage mask);

        void ClearViews(string filter, ClearViewMode mode);

        void LabelViews(string filter, string label = "");
    }

    public interface IRedDatabase : IToolDatabase
    {
        IRedTool Tool { get; }

        IMarking<IRedView> GetMarking(ViewKey viewKey);

        IImage GetRegionsImage(ViewKey viewKey, string className);

        void SetRegionsImage(ViewKey viewKey, string className, IImage image);
    }

    public interface IGreenParameters
    {
        bool Exclusive { get; }
    }

    public interface IGreenDatabase : IToolDatabase
    {
        ITool Tool { get; }

        IGreenParameters Parameters { get; }

        IMarking<IView> GetMarking(ViewKey viewKey);

        void Tag(string filter, string tags);

        void Update(string filter, bool force, bool wait);
    }

    public interface IBlueDatabase : IToolDatabase
    {
        ITool Tool { get; }

        IMarking<IView> GetMarking(ViewKey viewKey);
    }
}
