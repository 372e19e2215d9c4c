// Stand-in for the Unity engine (not Unity itself): the UI and event-system types that src/ uses.
// The host plays the event system's part by calling OnPointerDown / OnPointerUp on an object's
// components that implement them.
namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
