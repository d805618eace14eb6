// Stand-in for the Unity engine: Resources (text assets and JSON prefabs from the Resources folder beside the game assembly, blank placeholders for art) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] m_Bytes;

		public TextAsset() : this("") { }

		public TextAsset(string text)
		{
			m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
		}

		internal TextAsset(byte[] bytes, string name)
		{
			m_Bytes = bytes;
			this.name = name;
		}

		public byte[] bytes { get { return m_Bytes; } }

		public string text
		{
			get {
				int start = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, start, m_Bytes.Length - start);
			}
		}

		public override string ToString() { return text; }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset { get { return m_Asset; } }
	}

	public static class Resources
	{
		const string PrefabExtension = ".prefab";

		static readonly HashSet<string> AssetExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { PrefabExtension, ".txt", ".bytes", ".json", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };

		static readonly object sync = new object();
		static Dictionary<string, List<string>> index;
		static readonly Dictionary<string, Object> loadedFiles = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

		internal static void ClearCache()
		{
			lock (sync) {
				index = null;
				loadedFiles.Clear();
				placeholders.Clear();
			}
		}

		static string Key(string path)
		{
			return path.Replace('\\', '/').Trim('/').ToLowerInvariant();
		}

		static Dictionary<string, List<string>> Index()
		{
			if (index == null) {
				index = new Dictionary<string, List<string>>();
				string root = Engine.ResourcesPath;
				if (Directory.Exists(root)) {
					foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories)) {
						string relative = Path.GetRelativePath(root, file).Replace('\\', '/');
						string extension = Path.GetExtension(relative);
						string key = Key(AssetExtensions.Contains(extension) ? relative.Substring(0, relative.Length - extension.Length) : relative);
						if (!index.TryGetValue(key, out List<string> files)) {
							files = new List<string>();
							index[key] = files;
						}
						files.Add(file);
					}
				}
			}
			return index;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			lock (sync) {
				return LoadLocked(path, systemTypeInstance ?? typeof(Object));
			}
		}

		static Object LoadLocked(string path, Type type)
		{
			string key = Key(path);
			Index().TryGetValue(key, out List<string> files);
			string prefabFile = null, textFile = null;
			if (files != null) {
				foreach (string file in files) {
					if (file.EndsWith(PrefabExtension, StringComparison.OrdinalIgnoreCase)) {
						prefabFile = prefabFile ?? file;
					}
					else {
						textFile = textFile ?? file;
					}
				}
			}
			bool wantsObject = type == typeof(Object);
			if (prefabFile != null && (wantsObject || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type.IsInterface)) {
				GameObject prefab = (GameObject)LoadFile(prefabFile, () => Prefab.Build(prefabFile, Path.GetFileName(path)));
				if (wantsObject || type == typeof(GameObject)) {
					return prefab;
				}
				return prefab != null ? prefab.GetComponent(type) : null;
			}
			if (textFile != null && type.IsAssignableFrom(typeof(TextAsset))) {
				return LoadFile(textFile, () => new TextAsset(File.ReadAllBytes(textFile), Path.GetFileNameWithoutExtension(textFile)));
			}
			// For a concrete asset type other than GameObject, Component or TextAsset, this stub
			// returns a blank placeholder even when no file matches, where Unity returns null.
			if (typeof(Object).IsAssignableFrom(type) && !wantsObject && !type.IsAbstract && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) && type != typeof(TextAsset)) {
				return Placeholder(key + "|" + type.AssemblyQualifiedName, type, Path.GetFileName(path));
			}
			return null;
		}

		static Object LoadFile(string file, Func<Object> create)
		{
			if (!loadedFiles.TryGetValue(file, out Object loaded) || !loaded) {
				loaded = create();
				loadedFiles[file] = loaded;
			}
			return loaded;
		}

		internal static Object Blank(Type type, string name)
		{
			lock (sync) {
				return Placeholder("blank:" + name + "|" + type.AssemblyQualifiedName, type, name);
			}
		}

		static Object Placeholder(string key, Type type, string name)
		{
			if (!placeholders.TryGetValue(key, out Object placeholder) || !placeholder) {
				if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
					placeholder = (Object)Activator.CreateInstance(type, true);
				}
				else {
					placeholder = (Object)RuntimeHelpers.GetUninitializedObject(type);
				}
				placeholder.name = name;
				placeholders[key] = placeholder;
			}
			return placeholder;
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			// This stub loads the asset synchronously before returning, so the asset is ready at
			// once, whereas Unity fills it in only when the request is done.
			ResourceRequest request = new ResourceRequest { m_Asset = Load(path, type) };
			Engine.AddOperation(request);
			return request;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			lock (sync) {
				foreach (KeyValuePair<string, Object> entry in new List<KeyValuePair<string, Object>>(loadedFiles)) {
					if ((object)entry.Value == (object)assetToUnload) {
						loadedFiles.Remove(entry.Key);
					}
				}
			}
		}

		/// <summary>
		/// This stub unloads nothing and only queues an operation, whereas Unity frees assets that
		/// are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation operation = new AsyncOperation();
			Engine.AddOperation(operation);
			return operation;
		}

		public static T GetBuiltinResource<T>(string path) where T : Object
		{
			return (T)GetBuiltinResource(typeof(T), path);
		}

		public static Object GetBuiltinResource(Type type, string path)
		{
			lock (sync) {
				// This stub returns a blank placeholder for any path, where Unity only knows its
				// own built-in resource names.
				return Placeholder("builtin:" + path + "|" + type.AssemblyQualifiedName, type, Path.GetFileNameWithoutExtension(path));
			}
		}
	}
}
