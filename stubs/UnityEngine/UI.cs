// Stand-in for Unity's UI system (RectTransform, Canvas and UnityEngine.UI widgets): plain holders of the values that the code sets and reads, with events that can be invoked.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public partial class RectTransform : Transform
	{
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	public sealed class Canvas : Behaviour
	{
	}

	public sealed class CanvasGroup : Component
	{
	}

	public sealed class CanvasRenderer : Component
	{
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Color32 color;
		public Vector2 uv0;
		public Vector2 uv1;
		public Vector4 tangent;
	}

	public struct UICharInfo
	{
		public Vector2 cursorPos;
		public float charWidth;
	}

	public struct UILineInfo
	{
		public int startCharIdx;
		public int height;
		public float topY;
	}

	public sealed class TextGenerator
	{
	}
}

namespace UnityEngine.UI
{
	public class VertexHelper : IDisposable
	{
		public void Dispose() { }
	}

	public interface IMeshModifier
	{
		void ModifyMesh(Mesh mesh);
		void ModifyMesh(VertexHelper verts);
	}

	public abstract class Graphic : UIBehaviour
	{
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
	}

	public class Image : MaskableGraphic
	{
	}

	public class RawImage : MaskableGraphic
	{
	}

	public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
	{
		public virtual void ModifyMesh(Mesh mesh) { }
		public abstract void ModifyMesh(VertexHelper vh);
	}

	public class Shadow : BaseMeshEffect
	{
		public override void ModifyMesh(VertexHelper vh) { }
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			onClick.Invoke();
		}
	}

	public class Toggle : Selectable
	{
	}

	public class ToggleGroup : UIBehaviour
	{
	}

	public class Slider : Selectable
	{
	}

	public class Scrollbar : Selectable
	{
	}

	public class InputField : Selectable
	{
	}

	public class ScrollRect : UIBehaviour
	{
	}

	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
	}

	public class GraphicRaycaster : UIBehaviour
	{
	}
}
