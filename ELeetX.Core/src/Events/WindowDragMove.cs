using Prism.Events;

namespace ELeetX.Core.Events
{
    /// <summary>
    /// Boolean payload: true while the main window is being dragged.
    /// </summary>
    public class WindowDragMove : PubSubEvent<bool>
    {
    }
}
