// Stand-in for the Unity engine: GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool activeState;
		internal bool isAsset;
		internal bool dontDestroyOnLoad;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			Engine.InitGameObject(this, typeof(Transform));
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Type transformType = typeof(Transform);
			foreach (Type type in components) {
				if (typeof(Transform).IsAssignableFrom(type)) {
					transformType = type;
				}
			}
			Engine.InitGameObject(this, transformType);
			foreach (Type type in components) {
				if (!typeof(Transform).IsAssignableFrom(type)) {
					AddComponent(type);
				}
			}
		}

		public Transform transform { get { return m_Transform; } }

		/// <summary>
		/// Any integer is stored, unlike Unity, which accepts only layers 0 to 31 and logs an error
		/// otherwise.
		/// </summary>
		public int layer { get; set; }

		public string tag
		{
			get { return m_Tag; }
			// Any non-empty string is accepted as a tag, unlike Unity, which throws for a tag not
			// defined in the project; null or empty becomes Untagged here.
			set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		/// <summary>
		/// A plain string comparison, so an undefined tag just gives false here, whereas Unity
		/// reports an error for it.
		/// </summary>
		public bool CompareTag(string tag) { return m_Tag == tag; }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get {
				if (!m_ActiveSelf) {
					return false;
				}
				Transform parent = (object)m_Transform != null ? m_Transform.m_Parent : null;
				return (object)parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public GameObject gameObject { get { return this; } }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) {
				return;
			}
			m_ActiveSelf = value;
			Engine.RefreshActive(this);
		}

		public Component AddComponent(Type componentType)
		{
			return Engine.AddComponent(this, componentType);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c)) {
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			GetComponents(found);
			return found.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in components) {
				if (c is T t) {
					results.Add(t);
				}
			}
		}

		void CollectComponents(Type type, List<Component> found)
		{
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c)) {
					found.Add(c);
				}
			}
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) {
				return null;
			}
			Component c = GetComponent(type);
			if ((object)c != null) {
				return c;
			}
			foreach (Transform child in m_Transform.m_Children.ToArray()) {
				c = child.gameObject.GetComponentInChildren(type, includeInactive);
				if ((object)c != null) {
					return c;
				}
			}
			return null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, found);
			return found.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy) {
				return;
			}
			CollectComponents(type, found);
			foreach (Transform child in m_Transform.m_Children.ToArray()) {
				child.gameObject.CollectInChildren(type, includeInactive, found);
			}
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			GetComponentsInChildren(includeInactive, found);
			return found.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
		{
			result.Clear();
			foreach (Component c in GetComponentsInChildren(typeof(T), includeInactive)) {
				result.Add((T)(object)c);
			}
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; (object)t != null; t = t.m_Parent) {
				if (!t.gameObject.activeInHierarchy) {
					continue;
				}
				Component c = t.gameObject.GetComponent(type);
				if ((object)c != null) {
					return c;
				}
			}
			return null;
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Engine.SendMessage(new[] { this }, methodName, value, options);
		}

		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			List<GameObject> targets = new List<GameObject>();
			CollectActive(targets);
			Engine.SendMessage(targets, methodName, parameter, options);
		}

		void CollectActive(List<GameObject> targets)
		{
			if (!activeInHierarchy) {
				return;
			}
			targets.Add(this);
			foreach (Transform child in m_Transform.m_Children) {
				child.gameObject.CollectActive(targets);
			}
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/")) {
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in Engine.SceneObjects()) {
					if ((object)go.m_Transform.m_Parent != null || go.name != rootName) {
						continue;
					}
					Transform found = slash < 0 ? go.m_Transform : go.m_Transform.Find(path.Substring(slash + 1));
					if ((object)found != null && found.gameObject.activeInHierarchy) {
						return found.gameObject;
					}
				}
				return null;
			}
			foreach (GameObject go in Engine.SceneObjects()) {
				if (go.name == name && go.activeInHierarchy) {
					return go;
				}
			}
			return null;
		}
	}
}
