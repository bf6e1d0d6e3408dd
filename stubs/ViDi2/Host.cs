// Stand-in for the host's SDK: the plug-in interface, the host's main window and the UI services
// that the host registers, written from the plug-in's callers. The host hands in their
// implementations. Not the host's code.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using ViDi2.Training;

namespace ViDi2.Training.UI
{
    /// <summary>
    /// A plug-in of the host: the host calls Initialize when it loads it and DeInitialize when it unloads it.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }

        string Description { get; }

        int Version { get; }

        void Initialize(IPluginContext context);

        void DeInitialize();
    }

    public interface IPluginContext
    {
        IMainWindow MainWindow { get; }
    }

    public interface IMainWindow
    {
        Menu MainMenu { get; }

        StatusBar StatusBar { get; }

        IToolChainViewModel ToolChainViewModel { get; }
    }

    /// <summary>
    /// The host's tool chain; its implementation is a ViewModelBase.
    /// </summary>
    public interface IToolChainViewModel : INotifyPropertyChanged
    {
        ITool Tool { get; }

        bool IsPreviewMode { get; }

        event Action<ITool> ToolSelected;
    }

    /// <summary>
    /// How a marking's overlay is drawn.
    /// </summary>
    public class DrawingContext
    {
        public bool ShowLabels { get; set; }

        public bool PreferSimpleGraphics { get; set; }

        public bool AsyncLoading { get; set; }
    }

    public interface IImageFactory
    {
        IImage Create(Stream stream);
    }

    /// <summary>
    /// Makes an image from an encoded image in a stream.
    /// </summary>
    public class ImageFactory : IImageFactory
    {
        public IImage Create(Stream stream)
        {
            using (var image = System.Drawing.Image.FromStream(stream))
            {
                return new FormsImage(new Bitmap(image));
            }
        }
    }
}

namespace ViDi2.Training.UI.ViewModels
{
    /// <summary>
    /// Named as the logger's type alone.
    /// </summary>
    public abstract class DatabaseOverviewViewModelBase
    {
    }
}

namespace ViDi2.UI.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public bool IsPreviewMode { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

namespace ViDi2.UI
{
    /// <summary>
    /// The host's UI thread.
    /// </summary>
    public interface IDispatcher
    {
        void Invoke(Action action);

        void InvokeAndBlock(Action action);
    }

    public interface IMessageBoxService
    {
        MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon);
    }

    public interface IStatusBarItem
    {
        object Content { get; set; }
    }

    public interface IStatusBarItemFactory
    {
        IStatusBarItem Create();
    }

    public interface IProgressControl
    {
        double Position { get; set; }

        double TargetLength { get; set; }

        string Unit { get; set; }

        string ProgressFormat { get; set; }

        double ScalingFactor { get; set; }

        string Description { get; set; }
    }

    public interface IProgressControlFactory
    {
        /// <summary>
        /// A progress control that runs the work in the background with itself and a cancellation token.
        /// </summary>
        IProgressControl Create(Action<IProgressControl, CancellationToken> work);
    }

    public static class ImageExtensions
    {
        /// <summary>
        /// The image as a WPF bitmap.
        /// </summary>
        public static BitmapSource BitmapSource(this IImage image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }
    }
}
