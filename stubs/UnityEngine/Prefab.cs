// Stand-in for the Unity engine: prefabs, read from a plain JSON form (NAME.prefab in Resources) into a prefab asset that Instantiate copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
	static class Prefab
	{
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();

		sealed class Pending
		{
			public Component component;
			public JsonElement fields;
		}

		sealed class Context
		{
			public string file;
			public GameObject root;
			public readonly List<Pending> pending = new List<Pending>();
		}

		internal static GameObject Build(string file, string defaultName)
		{
			return Build(File.ReadAllText(file), file, defaultName);
		}

		internal static GameObject Build(string text, string file, string defaultName)
		{
			Context context = new Context { file = file };
			using (JsonDocument document = JsonDocument.Parse(text, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })) {
				Engine.buildingAsset++;
				try {
					context.root = BuildObject(document.RootElement, null, defaultName, context);
				}
				finally {
					Engine.buildingAsset--;
				}
				foreach (Pending p in context.pending) {
					foreach (JsonProperty field in p.fields.EnumerateObject()) {
						try {
							SetMember(p.component, field.Name, field.Value, context);
						}
						catch (Exception e) {
							Debug.LogError("Prefab " + file + ": " + p.component.GetType().Name + "." + field.Name + ": " + e.Message);
						}
					}
				}
			}
			return context.root;
		}

		static GameObject BuildObject(JsonElement element, Transform parent, string defaultName, Context context)
		{
			string name = element.TryGetProperty("name", out JsonElement n) ? n.GetString() : defaultName;
			Type transformType = typeof(Transform);
			List<JsonElement> components = new List<JsonElement>();
			if (element.TryGetProperty("components", out JsonElement list)) {
				foreach (JsonElement c in list.EnumerateArray()) {
					Type type = FindType(c.GetProperty("type").GetString());
					if (typeof(Transform).IsAssignableFrom(type)) {
						transformType = type;
					}
					components.Add(c);
				}
			}
			GameObject go = new GameObject(name, transformType);
			if (element.TryGetProperty("active", out JsonElement active)) {
				go.m_ActiveSelf = active.GetBoolean();
			}
			if (element.TryGetProperty("tag", out JsonElement tag)) {
				go.tag = tag.GetString();
			}
			if (element.TryGetProperty("layer", out JsonElement layer)) {
				go.layer = layer.GetInt32();
			}
			if ((object)parent != null) {
				go.transform.SetParent(parent, false);
			}
			if (element.TryGetProperty("position", out JsonElement position)) {
				go.transform.localPosition = (Vector3)Convert(position, typeof(Vector3), context);
			}
			if (element.TryGetProperty("rotation", out JsonElement rotation)) {
				go.transform.localRotation = (Quaternion)Convert(rotation, typeof(Quaternion), context);
			}
			if (element.TryGetProperty("scale", out JsonElement scale)) {
				go.transform.localScale = (Vector3)Convert(scale, typeof(Vector3), context);
			}
			foreach (JsonElement c in components) {
				Type type = FindType(c.GetProperty("type").GetString());
				Component component = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.GetComponent(type) is Component existing && existing.GetType() == type && !HasTwo(components, type) ? existing : go.AddComponent(type);
				if (component is Behaviour behaviour && c.TryGetProperty("enabled", out JsonElement enabled)) {
					behaviour.m_Enabled = enabled.GetBoolean();
				}
				if (c.TryGetProperty("fields", out JsonElement fields)) {
					context.pending.Add(new Pending { component = component, fields = fields.Clone() });
				}
			}
			if (element.TryGetProperty("children", out JsonElement children)) {
				foreach (JsonElement child in children.EnumerateArray()) {
					BuildObject(child, go.transform, "GameObject", context);
				}
			}
			return go;
		}

		static bool HasTwo(List<JsonElement> components, Type type)
		{
			int count = 0;
			foreach (JsonElement c in components) {
				if (FindType(c.GetProperty("type").GetString()) == type) {
					count++;
				}
			}
			return count > 1;
		}

		internal static Type FindType(string name)
		{
			lock (typesByName) {
				if (typesByName.TryGetValue(name, out Type found)) {
					return found;
				}
				Type byShortName = null;
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
					Type[] types;
					try {
						types = assembly.GetTypes();
					}
					catch (ReflectionTypeLoadException e) {
						types = e.Types;
					}
					foreach (Type t in types) {
						if (t == null) {
							continue;
						}
						if (t.FullName == name) {
							typesByName[name] = t;
							return t;
						}
						if (byShortName == null && t.Name == name && typeof(Object).IsAssignableFrom(t)) {
							byShortName = t;
						}
					}
				}
				if (byShortName == null) {
					throw new TypeLoadException("No component type named " + name);
				}
				typesByName[name] = byShortName;
				return byShortName;
			}
		}

		static void SetMember(object target, string name, JsonElement value, Context context)
		{
			for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType) {
				FieldInfo f = t.GetField(name, AnyInstance);
				if (f != null) {
					if (IsListenerList(value)) {
						object unityEvent = f.GetValue(target);
						if (unityEvent == null) {
							unityEvent = Activator.CreateInstance(f.FieldType, true);
							f.SetValue(target, unityEvent);
						}
						AddListeners(unityEvent, value, context);
					}
					else {
						f.SetValue(target, Convert(value, f.FieldType, context));
					}
					return;
				}
				PropertyInfo p = t.GetProperty(name, AnyInstance);
				if (p != null && p.GetIndexParameters().Length == 0) {
					if (IsListenerList(value)) {
						AddListeners(p.GetValue(target), value, context);
					}
					else {
						p.SetValue(target, Convert(value, p.PropertyType, context));
					}
					return;
				}
			}
			throw new MissingMemberException(target.GetType().Name + " has no field or property " + name);
		}

		static bool IsListenerList(JsonElement value)
		{
			if (value.ValueKind == JsonValueKind.Object) {
				return value.TryGetProperty("method", out _);
			}
			if (value.ValueKind == JsonValueKind.Array) {
				foreach (JsonElement item in value.EnumerateArray()) {
					return item.ValueKind == JsonValueKind.Object && item.TryGetProperty("method", out _);
				}
			}
			return false;
		}

		static void AddListeners(object unityEvent, JsonElement value, Context context)
		{
			IEnumerable<JsonElement> calls = value.ValueKind == JsonValueKind.Array ? (IEnumerable<JsonElement>)value.EnumerateArray() : new[] { value };
			foreach (JsonElement call in calls) {
				string method = call.GetProperty("method").GetString();
				GameObject go = ResolvePath(call.TryGetProperty("target", out JsonElement target) ? target.GetString() : "", context);
				Object receiver = null;
				if (call.TryGetProperty("component", out JsonElement componentName)) {
					receiver = Reference(go, typeof(Object), call);
				}
				else {
					foreach (Component c in go.components) {
						for (Type t = c.GetType(); t != null && receiver == null; t = t.BaseType) {
							foreach (MethodInfo m in t.GetMethods(AnyInstance)) {
								if (m.Name == method) {
									receiver = c;
									break;
								}
							}
						}
					}
				}
				if (receiver == null) {
					throw new MissingMethodException("no component on " + go.name + " has a method " + method);
				}
				object argument = null;
				if (call.TryGetProperty("argument", out JsonElement a)) {
					argument = a.ValueKind == JsonValueKind.String ? a.GetString() : a.ValueKind == JsonValueKind.Number ? a.GetInt32() : Reference(ResolvePath(a.GetProperty("ref").GetString(), context), typeof(Object), a);
				}
				Engine.AddPersistentListener(unityEvent, receiver, method, argument);
			}
		}

		static GameObject ResolvePath(string path, Context context)
		{
			if (string.IsNullOrEmpty(path) || path == ".") {
				return context.root;
			}
			Transform found = context.root.transform.Find(path);
			if ((object)found == null) {
				throw new ArgumentException("no object at path " + path);
			}
			return found.gameObject;
		}

		static Object Reference(GameObject go, Type type, JsonElement element)
		{
			if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty("component", out JsonElement componentName)) {
				type = FindType(componentName.GetString());
			}
			if (type == typeof(GameObject) || type == typeof(Object)) {
				return go;
			}
			Component c = go.GetComponent(type);
			if ((object)c == null) {
				throw new ArgumentException(go.name + " has no " + type.Name);
			}
			return c;
		}

		static object Convert(JsonElement element, Type type, Context context)
		{
			if (element.ValueKind == JsonValueKind.Null) {
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null) {
				return Convert(element, underlying, context);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type) && element.ValueKind == JsonValueKind.Object && element.TryGetProperty("type", out JsonElement behaviourType)) {
				object behaviour = Activator.CreateInstance(FindType(behaviourType.GetString()), true);
				if (element.TryGetProperty("fields", out JsonElement fields)) {
					foreach (JsonProperty field in fields.EnumerateObject()) {
						SetMember(behaviour, field.Name, field.Value, context);
					}
				}
				return behaviour;
			}
			if (typeof(Object).IsAssignableFrom(type) || type.IsInterface) {
				bool sceneType = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type.IsInterface;
				if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty("resource", out JsonElement resource)) {
					return Resources.Load(resource.GetString(), type);
				}
				if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty("ref", out JsonElement reference)) {
					return Reference(ResolvePath(reference.GetString(), context), type, element);
				}
				if (element.ValueKind == JsonValueKind.String) {
					return sceneType || type == typeof(Object) ? Reference(ResolvePath(element.GetString(), context), type, element) : Resources.Load(element.GetString(), type);
				}
				throw new FormatException("a reference is a path, {\"ref\": path} or {\"resource\": path}");
			}
			if (type == typeof(string)) {
				return element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText();
			}
			if (type == typeof(bool)) {
				return element.ValueKind == JsonValueKind.String ? bool.Parse(element.GetString()) : element.GetBoolean();
			}
			if (type.IsEnum) {
				return element.ValueKind == JsonValueKind.String ? Enum.Parse(type, element.GetString(), true) : Enum.ToObject(type, element.GetInt64());
			}
			if (type.IsPrimitive || type == typeof(decimal)) {
				string text = element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText();
				return System.Convert.ChangeType(double.Parse(text, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
			}
			if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Quaternion) || type == typeof(Color) || type == typeof(Color32) || type == typeof(Rect)) {
				return Maths(element, type);
			}
			if (type.IsArray) {
				Type elementType = type.GetElementType();
				List<object> items = new List<object>();
				foreach (JsonElement item in element.EnumerateArray()) {
					items.Add(Convert(item, elementType, context));
				}
				Array array = Array.CreateInstance(elementType, items.Count);
				for (int i = 0; i < items.Count; i++) {
					array.SetValue(items[i], i);
				}
				return array;
			}
			if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType) {
				IList list = (IList)Activator.CreateInstance(type);
				foreach (JsonElement item in element.EnumerateArray()) {
					list.Add(Convert(item, type.GetGenericArguments()[0], context));
				}
				return list;
			}
			if (typeof(IDictionary).IsAssignableFrom(type) && type.IsGenericType) {
				IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
				Type[] arguments = type.GetGenericArguments();
				foreach (JsonProperty entry in element.EnumerateObject()) {
					object key = arguments[0].IsEnum ? Enum.Parse(arguments[0], entry.Name, true) : System.Convert.ChangeType(entry.Name, arguments[0], CultureInfo.InvariantCulture);
					dictionary[key] = Convert(entry.Value, arguments[1], context);
				}
				return dictionary;
			}
			object result = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
			foreach (JsonProperty member in element.EnumerateObject()) {
				SetMember(result, member.Name, member.Value, context);
			}
			return result;
		}

		static object Maths(JsonElement element, Type type)
		{
			if (type == typeof(Color) && element.ValueKind == JsonValueKind.String) {
				string hex = element.GetString().TrimStart('#');
				float Channel(int i) { return i + 2 <= hex.Length ? int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber) / 255f : 1f; }
				return new Color(Channel(0), Channel(2), Channel(4), Channel(6));
			}
			List<float> v = new List<float>();
			foreach (JsonElement item in element.EnumerateArray()) {
				v.Add(item.GetSingle());
			}
			float At(int i, float fallback) { return i < v.Count ? v[i] : fallback; }
			if (type == typeof(Vector2)) {
				return new Vector2(At(0, 0f), At(1, 0f));
			}
			if (type == typeof(Vector3)) {
				return new Vector3(At(0, 0f), At(1, 0f), At(2, 0f));
			}
			if (type == typeof(Vector4)) {
				return new Vector4(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 0f));
			}
			if (type == typeof(Quaternion)) {
				return v.Count == 4 ? new Quaternion(v[0], v[1], v[2], v[3]) : Quaternion.Euler(At(0, 0f), At(1, 0f), At(2, 0f));
			}
			if (type == typeof(Color)) {
				return new Color(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 1f));
			}
			if (type == typeof(Color32)) {
				return new Color32((byte)At(0, 0f), (byte)At(1, 0f), (byte)At(2, 0f), (byte)At(3, 255f));
			}
			return new Rect(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 0f));
		}
	}
}
