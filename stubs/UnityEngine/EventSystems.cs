// Stand-in for Unity's UnityEngine.EventSystems: the event system, event data and the pointer and drag handler interfaces.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public abstract class AbstractEventData
	{
	}

	public class BaseEventData : AbstractEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		public int pixelDragThreshold { get; set; } = 10;
		public GameObject currentSelectedGameObject { get; private set; }

		public void SetSelectedGameObject(GameObject selected)
		{
			currentSelectedGameObject = selected;
		}

		/// <summary>
		/// Always false, unlike Unity, which reports whether the pointer is over an object the
		/// event system handles.
		/// </summary>
		public bool IsPointerOverGameObject()
		{
			return false;
		}

		void OnEnable()
		{
			current = this;
		}

		void OnDisable()
		{
			if (current == this) {
				current = null;
			}
		}
	}
}
