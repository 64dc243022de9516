// Stand-in for Unity's event system (UnityEngine.EventSystems): pointer data, handler interfaces, and
// EventSystem.current whose UI raycast returns the objects the host put under the pointer (none by default).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// BaseEventData ignores the EventSystem it is given, so selectedObject is its own field, not
    /// Unity's view of the system's selection; EventTrigger implements no handler interface, so,
    /// unlike Unity's, it never runs its entries.
    /// </summary>
    public class BaseEventData { public BaseEventData(EventSystem eventSystem) { } public GameObject selectedObject; public void Use() { used = true; } public bool used { get; private set; } }
    public enum PointerEventButton { Left, Right, Middle }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position;
        public Vector2 delta;
        public Vector2 scrollDelta;
        public InputButton button;
        public int clickCount = 1;
        public GameObject pointerEnter, pointerPress, pointerDrag;
        public RaycastResult pointerCurrentRaycast;
        public RaycastResult pointerPressRaycast;
        public bool dragging;
    }
    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public int depth;
        public Vector3 worldPosition;
        public Vector2 screenPosition;
        public bool isValid => gameObject != null;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class EventSystem : MonoBehaviour
    {
        static EventSystem currentValue;
        public static EventSystem current { get => currentValue != null ? currentValue : null; set => currentValue = value; }
        /// <summary>The UI objects under the pointer, top-most first; the host sets them.</summary>
        public readonly List<GameObject> UnderPointer = new List<GameObject>();
        public GameObject currentSelectedGameObject { get; private set; }
        public bool sendNavigationEvents = true;
        void OnEnable() { if (currentValue == null) currentValue = this; }
        void OnDisable() { if (currentValue == this) currentValue = null; }
        /// <summary>
        /// This only stores the object, while Unity would also send OnDeselect to the old object
        /// and OnSelect to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        public bool IsPointerOverGameObject() => UnderPointer.Count > 0;
        public bool IsPointerOverGameObject(int pointerId) => UnderPointer.Count > 0;
        /// <summary>
        /// The results follow UnderPointer's order, with the top-most object given the highest
        /// depth (three objects get 3, 2 and 1) and distance left at 0, while Unity would ask every
        /// raycaster and sort the hits.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            int depth = UnderPointer.Count;
            foreach (GameObject go in UnderPointer)
                if (go != null) raycastResults.Add(new RaycastResult { gameObject = go, depth = depth--, screenPosition = eventData.position });
        }
    }

    public class EventTrigger : MonoBehaviour
    {
        public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel }
        [System.Serializable] public class TriggerEvent : Events.UnityEvent<BaseEventData> { }
        [System.Serializable] public class Entry { public EventTriggerType eventID; public TriggerEvent callback = new TriggerEvent(); }
        public List<Entry> triggers = new List<Entry>();
    }
}
