// Stand-in for Unity's rendering (renderers, materials, textures, sprites, meshes, cameras, fonts, gizmos): plain holders of the values that the code sets and reads; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material material_;
		private MaterialPropertyBlock propertyBlock;

		public bool enabled { get; set; } = true;
		public bool useLightProbes { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }

		/// <summary>
		/// This stub always reports false, while Unity reports whether any camera renders the
		/// object.
		/// </summary>
		public bool isVisible
		{
			get { return false; }
		}

		public Material material
		{
			get
			{
				if (material_ == null) {
					material_ = new Material((Shader)null) { mainTexture = (Texture)Resources.Blank(typeof(Texture2D), "mainTexture") };
				}
				return material_;
			}
			set { material_ = value; }
		}

		/// <summary>
		/// This stub returns a zero-size box at the transform's position, where Unity gives the
		/// world-space box around the rendered geometry.
		/// </summary>
		public Bounds bounds
		{
			get { return new Bounds(transform.position, new Vector3(0f, 0f, 0f)); }
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			propertyBlock = properties;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		private readonly Dictionary<int, float> blendShapeWeights = new Dictionary<int, float>();

		public float GetBlendShapeWeight(int index)
		{
			float weight;
			return blendShapeWeights.TryGetValue(index, out weight) ? weight : 0f;
		}

		public void SetBlendShapeWeight(int index, float value)
		{
			blendShapeWeights[index] = value;
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class TextMesh : Component
	{
		public string text { get; set; }
		public int fontSize { get; set; }
		/// <summary>
		/// In this stub the font has no setter and stays null, while Unity's TextMesh font can be
		/// assigned.
		/// </summary>
		public Font font { get; }
	}

	public sealed class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public bool autodestruct { get; set; }
	}

	public class Material : Object
	{
		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			mainTexture = source.mainTexture;
			floats = new Dictionary<string, float>(source.floats);
			colors = new Dictionary<string, Color>(source.colors);
			vectors = new Dictionary<string, Vector4>(source.vectors);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}

		public void SetColor(string name, Color value)
		{
			colors[name] = value;
		}

		public Color GetColor(string name)
		{
			Color value;
			return colors.TryGetValue(name, out value) ? value : Color.white;
		}

		public void SetVector(string name, Vector4 value)
		{
			vectors[name] = value;
		}
	}

	public sealed class MaterialPropertyBlock
	{
		private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public void AddTexture(string name, Texture value)
		{
			textures[name] = value;
		}
	}

	public class Shader : Object
	{
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// This stub reads only the width and height from a PNG or JPEG header and decodes no
		/// pixels, whereas Unity decodes the whole image into the texture.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null) {
				return false;
			}
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G') {
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				return true;
			}
			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8) {
				int i = 2;
				while (i + 9 < data.Length && data[i] == 0xFF) {
					byte marker = data[i + 1];
					int length = (data[i + 2] << 8) | data[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
						height = (data[i + 5] << 8) | data[i + 6];
						width = (data[i + 7] << 8) | data[i + 8];
						return true;
					}
					i += 2 + length;
				}
			}
			width = 8;
			height = 8;
			return false;
		}
	}

	public class RenderTexture : Texture
	{
		private bool created;

		public TextureWrapMode wrapMode { get; set; }
		public bool generateMips { get; set; } = true;

		/// <summary>
		/// This stub ignores the depth and format arguments, which Unity uses to set up the
		/// texture.
		/// </summary>
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// This stub never sets created to true, so the result is always false, while Unity reports
		/// true once the texture has been created.
		/// </summary>
		public bool IsCreated()
		{
			return created;
		}

		public void Release()
		{
			created = false;
		}
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		RGB565 = 4
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		/// <summary>
		/// The rect and pivot are ignored here, while Unity uses them to choose the area of the
		/// texture and the origin of the sprite.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture };
		}
	}

	public sealed class Mesh : Object
	{
	}

	public struct CharacterInfo
	{
		public int index;
		public int size;
	}

	public sealed class Font : Object
	{
		public static event Action<Font> textureRebuilt;

		public CharacterInfo[] characterInfo { get; set; } = new CharacterInfo[0];

		public void RequestCharactersInTexture(string characters, int size)
		{
			List<CharacterInfo> infos = new List<CharacterInfo>(characterInfo);
			int before = infos.Count;
			foreach (char c in characters) {
				if (!infos.Exists(i => i.index == c && i.size == size)) {
					infos.Add(new CharacterInfo { index = c, size = size });
				}
			}
			characterInfo = infos.ToArray();
			if (infos.Count != before && textureRebuilt != null) {
				textureRebuilt(this);
			}
		}
	}

	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public sealed class Camera : Behaviour
	{
		private float aspect_ = -1f;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public int cullingMask { get; set; } = -1;
		public float depth { get; set; }
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		/// <summary>
		/// With no camera tagged MainCamera, this stub falls back to the first camera it finds,
		/// where Unity returns null.
		/// </summary>
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera camera in FindObjectsOfType<Camera>()) {
					if (camera.CompareTag("MainCamera")) {
						return camera;
					}
					if (first == null) {
						first = camera;
					}
				}
				return first;
			}
		}

		public int pixelWidth
		{
			get { return targetTexture != null ? targetTexture.width : Screen.width; }
		}

		public int pixelHeight
		{
			get { return targetTexture != null ? targetTexture.height : Screen.height; }
		}

		public float aspect
		{
			get { return aspect_ > 0f ? aspect_ : (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight); }
			set { aspect_ = value; }
		}

		public void Render() { }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = HalfHeightAt(p.z);
			float halfWidth = halfHeight * aspect;
			return new Vector3(0.5f + p.x / halfWidth * 0.5f, 0.5f + p.y / halfHeight * 0.5f, p.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = HalfHeightAt(position.z);
			float halfWidth = halfHeight * aspect;
			Vector3 p = new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
			return transform.position + transform.rotation * p;
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(near, far - near);
		}

		private float HalfHeightAt(float distance)
		{
			if (orthographic) {
				return orthographicSize;
			}
			return (float)Math.Tan(fieldOfView * Math.PI / 360.0) * distance;
		}
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	public sealed class Gradient
	{
		/// <summary>
		/// In this stub the keys are fixed to opaque white and cannot be replaced, unlike Unity,
		/// whose colorKeys and alphaKeys can be assigned.
		/// </summary>
		public GradientColorKey[] colorKeys { get; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys { get; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public Color Evaluate(float time)
		{
			Color c = colorKeys[0].color;
			for (int i = 0; i < colorKeys.Length; i++) {
				if (time <= colorKeys[i].time) {
					if (i == 0) {
						c = colorKeys[0].color;
					} else {
						GradientColorKey a = colorKeys[i - 1], b = colorKeys[i];
						float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f;
						c = Color.Lerp(a.color, b.color, t);
					}
					break;
				}
				c = colorKeys[i].color;
			}
			float alpha = alphaKeys[0].alpha;
			for (int i = 0; i < alphaKeys.Length; i++) {
				if (time <= alphaKeys[i].time) {
					if (i > 0) {
						GradientAlphaKey a = alphaKeys[i - 1], b = alphaKeys[i];
						float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f;
						alpha = Mathf.Lerp(a.alpha, b.alpha, t);
					}
					break;
				}
				alpha = alphaKeys[i].alpha;
			}
			c.a = alpha;
			return c;
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawSphere(Vector3 center, float radius) { }

		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public static class GeometryUtility
	{
		public static Plane[] CalculateFrustumPlanes(Matrix4x4 m)
		{
			return new Plane[] {
				MakePlane(m.m30 + m.m00, m.m31 + m.m01, m.m32 + m.m02, m.m33 + m.m03),
				MakePlane(m.m30 - m.m00, m.m31 - m.m01, m.m32 - m.m02, m.m33 - m.m03),
				MakePlane(m.m30 + m.m10, m.m31 + m.m11, m.m32 + m.m12, m.m33 + m.m13),
				MakePlane(m.m30 - m.m10, m.m31 - m.m11, m.m32 - m.m12, m.m33 - m.m13),
				MakePlane(m.m30 + m.m20, m.m31 + m.m21, m.m32 + m.m22, m.m33 + m.m23),
				MakePlane(m.m30 - m.m20, m.m31 - m.m21, m.m32 - m.m22, m.m33 - m.m23)
			};
		}

		private static Plane MakePlane(float a, float b, float c, float d)
		{
			float length = (float)Math.Sqrt(a * a + b * b + c * c);
			return new Plane(new Vector3(a / length, b / length, c / length), d / length);
		}
	}
}
