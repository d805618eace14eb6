// Stand-in for Unity's UI system (RectTransform, Canvas and UnityEngine.UI widgets): plain holders of the values that the code sets and reads, with events that can be invoked.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public partial class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; }
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		/// <summary>
		/// Unlike Unity, the size ignores anchors and the parent: sizeDelta (100, 40) with the
		/// default pivot always gives (-50, -20, 100, 40).
		/// </summary>
		public Rect rect
		{
			get
			{
				Vector2 size = sizeDelta;
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		/// <summary>
		/// Writes size straight into sizeDelta, whereas Unity first subtracts the span that the
		/// anchors take from the parent.
		/// </summary>
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 delta = sizeDelta;
			if (axis == Axis.Horizontal) {
				delta.x = size;
			} else {
				delta.y = size;
			}
			sizeDelta = delta;
		}
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public float planeDistance { get; set; } = 100f;
	}

	public sealed class CanvasGroup : Component
	{
		public float alpha { get; set; } = 1f;
	}

	public sealed class CanvasRenderer : Component
	{
		private float alpha = 1f;

		public float GetAlpha()
		{
			return alpha;
		}

		public void SetAlpha(float alpha)
		{
			this.alpha = alpha;
		}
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
		public Vector2 uv0;
	}

	public struct UICharInfo
	{
		public float charWidth;
	}

	public struct UILineInfo
	{
		public int startCharIdx;
		public int height;
	}

	public sealed class TextGenerator
	{
		public Rect rectExtents { get; }

		/// <summary>
		/// Always empty here, and rectExtents stays zero, while Unity fills these from the
		/// generated text.
		/// </summary>
		public UILineInfo[] GetLinesArray()
		{
			return new UILineInfo[0];
		}

		public UICharInfo[] GetCharactersArray()
		{
			return new UICharInfo[0];
		}
	}
}

namespace UnityEngine.UI
{
	public class VertexHelper : IDisposable
	{
		private readonly List<UIVertex> vertices = new List<UIVertex>();

		public int currentVertCount
		{
			get { return vertices.Count; }
		}

		public void PopulateUIVertex(ref UIVertex vertex, int i)
		{
			vertex = vertices[i];
		}

		public void SetUIVertex(UIVertex vertex, int i)
		{
			vertices[i] = vertex;
		}

		public void Dispose() { }
	}

	public interface IMeshModifier
	{
		void ModifyMesh(Mesh mesh);
		void ModifyMesh(VertexHelper verts);
	}

	public interface IMaterialModifier
	{
		Material GetModifiedMaterial(Material baseMaterial);
	}

	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;

		public virtual void SetLayoutDirty() { }

		public virtual void SetVerticesDirty() { }

		public virtual void SetMaterialDirty() { }

		protected virtual void OnPopulateMesh(VertexHelper vh) { }

		/// <summary>
		/// Sets the color's alpha at once and ignores duration, unlike Unity, which tweens the
		/// CanvasRenderer alpha and leaves color unchanged.
		/// </summary>
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			Color c = color;
			c.a = alpha;
			color = c;
		}

		public Rect GetPixelAdjustedRect()
		{
			RectTransform rt = transform as RectTransform;
			return rt != null ? rt.rect : new Rect(0f, 0f, 0f, 0f);
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		private string m_Text = string.Empty;
		private readonly TextGenerator generator = new TextGenerator();

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		public Font font { get; set; }
		public int fontSize { get; set; } = 14;

		public TextGenerator cachedTextGenerator
		{
			get { return generator; }
		}

		/// <summary>
		/// A fixed estimate instead of Unity's font measurement: "abcd" at size 14 gives 4 × 14 ×
		/// 0.5 = 28.
		/// </summary>
		public virtual float preferredWidth
		{
			get { return m_Text.Length * fontSize * 0.5f; }
		}
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
		public Sprite overrideSprite { get; set; }
		public float fillAmount { get; set; } = 1f;
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
	{
		public virtual void ModifyMesh(Mesh mesh) { }
		public abstract void ModifyMesh(VertexHelper vh);
	}

	public class Shadow : BaseMeshEffect
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
		public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);

		/// <summary>
		/// Adds no shadow vertices, unlike Unity.
		/// </summary>
		public override void ModifyMesh(VertexHelper vh) { }
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public enum Transition
		{
			None = 0,
			ColorTint = 1,
			SpriteSwap = 2,
			Animation = 3
		}

		public bool interactable { get; set; } = true;
		public Transition transition { get; set; } = Transition.ColorTint;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

		/// <summary>
		/// Reads only the flag, while Unity also returns false when a parent CanvasGroup blocks
		/// interaction.
		/// </summary>
		public bool IsInteractable()
		{
			return interactable;
		}

		public virtual void Select()
		{
			if (EventSystem.current != null) {
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
		}

		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
	}

	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color disabledColor { get; set; }

		public static ColorBlock defaultColorBlock
		{
			get
			{
				ColorBlock block = new ColorBlock();
				block.normalColor = Color.white;
				block.highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f);
				block.pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f);
				block.disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f);
				return block;
			}
		}
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public enum ToggleTransition
		{
			None = 0,
			Fade = 1
		}

		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		private bool m_IsOn;
		private ToggleGroup m_Group;

		public ToggleTransition toggleTransition { get; set; } = ToggleTransition.Fade;
		public ToggleEvent onValueChanged { get; } = new ToggleEvent();

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				m_Group = value;
				if (value != null) {
					value.RegisterToggle(this);
				}
			}
		}

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) {
					return;
				}
				m_IsOn = value;
				if (value && m_Group != null) {
					m_Group.NotifyToggleOn(this);
				}
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		protected List<Toggle> m_Toggles = new List<Toggle>();

		/// <summary>
		/// Never read here, so turning off the last active toggle always succeeds; Unity keeps it
		/// on when this is false and the group is active.
		/// </summary>
		public bool allowSwitchOff { get; set; }

		public void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle)) {
				m_Toggles.Add(toggle);
			}
		}

		public void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle other in m_Toggles) {
				if (other != toggle) {
					other.isOn = false;
				}
			}
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		private float m_Value;

		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public SliderEvent onValueChanged { get; } = new SliderEvent();

		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Math.Clamp(value, Math.Min(minValue, maxValue), Math.Max(minValue, maxValue));
				if (m_Value == v) {
					return;
				}
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Scrollbar : Selectable
	{
		/// <summary>
		/// Fixed at 0.2 and read-only, whereas Unity's size can be set.
		/// </summary>
		public float size { get; } = 0.2f;
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		private string m_Text = string.Empty;

		public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
		public SubmitEvent onEndEdit { get; } = new SubmitEvent();

		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? string.Empty;
				if (m_Text == v) {
					return;
				}
				m_Text = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content { get; }
		public Vector2 velocity { get; }
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; }
	}

	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize { get; } = new Vector2(100f, 100f);
		public int constraintCount { get; set; } = 2;
	}

	public class GraphicRaycaster : UIBehaviour
	{
	}
}
