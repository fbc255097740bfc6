// Stand-in for Unity's UnityEngine.EventSystems handler interfaces (IPointerClickHandler, ISubmitHandler, ...).
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    /// <summary>
    /// This and the other empty handler interfaces declare no callback in this stub, unlike Unity,
    /// where each has one (OnPointerEnter and so on), so an implementing class needs no method.
    /// </summary>
    public interface IPointerEnterHandler : IEventSystemHandler
    {
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IInitializePotentialDragHandler : IEventSystemHandler
    {
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
    }

    public interface IDragHandler : IEventSystemHandler
    {
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
    }

    public interface IScrollHandler : IEventSystemHandler
    {
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface IMoveHandler : IEventSystemHandler
    {
        void OnMove(AxisEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public interface ICancelHandler : IEventSystemHandler
    {
        void OnCancel(BaseEventData eventData);
    }
}
