// Stand-in for Unity's rendering (renderers, materials, textures, sprites, meshes, cameras, fonts, gizmos): plain holders of the values that the code sets and reads; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public sealed class SpriteRenderer : Renderer
	{
	}

	public sealed class TrailRenderer : Renderer
	{
	}

	public class Material : Object
	{
	}

	public sealed class MaterialPropertyBlock
	{
	}

	public class Shader : Object
	{
	}

	public class Texture : Object
	{
	}

	public sealed class Texture2D : Texture
	{
	}

	public class RenderTexture : Texture
	{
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
	}

	public sealed class Mesh : Object
	{
	}

	public sealed class Font : Object
	{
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
	}

	public sealed class Light : Behaviour
	{
	}

	public sealed class Gradient
	{
	}

	public static class Gizmos
	{
	}

	public static class GeometryUtility
	{
	}
}
