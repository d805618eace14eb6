// Stand-in for the Unity engine: Component and Behaviour.
using System;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public partial class Component : Object
	{
		[ThreadStatic] internal static GameObject constructingOwner;

		internal GameObject m_GameObject;
		internal bool awakeCalled;
		internal bool enableCalled;
		internal bool startCalled;

		public Component()
		{
			// The owner comes from a thread-static value that is set just before construction and
			// then cleared, so a component built with new at any other time has no GameObject;
			// Unity does not support constructing components with new.
			m_GameObject = constructingOwner;
			constructingOwner = null;
		}

		internal override string GetName() { return (object)m_GameObject != null ? m_GameObject.name : base.GetName(); }
		internal override void SetName(string value)
		{
			if ((object)m_GameObject != null) {
				m_GameObject.name = value;
			}
			else {
				base.SetName(value);
			}
		}

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return (object)m_GameObject != null ? m_GameObject.transform : null; } }

		/// <summary>
		/// This property is write-only here, whereas Unity's Component.tag can also be read.
		/// </summary>
		public string tag
		{
			set { gameObject.tag = value; }
		}

		public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }

		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter) { gameObject.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, parameter, options); }
	}

	public partial class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set {
				if (m_Enabled == value) {
					return;
				}
				m_Enabled = value;
				Engine.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_Enabled && (object)m_GameObject != null && m_GameObject.activeInHierarchy && enableCalled; }
		}
	}
}
