/*
 * Plain message objects, each carrying one value: a status bar item to add or remove, a training
 * tool to switch to, or an export status code. Only code in this assembly can build the two status
 * bar messages, while the tool and export messages have public constructors.
 */
using ViDi2.UI;

namespace CLIP.Message
{
    public class AddToStatusBarMessage
    {
        internal AddToStatusBarMessage(IStatusBarItem elem)
        {
            Element = elem;
        }

        public IStatusBarItem Element { get; }
    }

    public class RemoveFromStatusBarMessage
    {
        internal RemoveFromStatusBarMessage(IStatusBarItem elem)
        {
            Element = elem;
        }

        public IStatusBarItem Element { get; }
    }

    public class ChangeToolMessage
    {
        public ChangeToolMessage(ViDi2.Training.ITool elem)
        {
            Element = elem;
        }

        public ViDi2.Training.ITool Element { get; }
    }

    public class ExPortStatusMessage
    {
        public ExPortStatusMessage(ExPortStatusCode elem)
        {
            Element = elem;
        }

        public ExPortStatusCode Element { get; }
    }
}
