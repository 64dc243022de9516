// Stand-in for the Lean GUI asset (Lean.Gui): LeanButton, a selectable whose click (as the EventSystem delivers
// it, or the host calls OnPointerClick) invokes OnClick when interactable. Nothing is animated or drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lean.Gui
{
    public class LeanButton : Selectable, IPointerClickHandler
    {
        UnityEvent onClick;
        public UnityEvent OnClick => onClick ??= new UnityEvent();
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) OnClick.Invoke(); }
    }
}
