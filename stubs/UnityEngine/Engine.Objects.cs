// Stand-in for the Unity engine: the scene's objects and their lifecycle (Awake, OnEnable, Start, OnDisable, OnDestroy).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Engine
	{
		static readonly List<GameObject> sceneObjects = new List<GameObject>();
		static readonly List<Transform> roots = new List<Transform>();
		static readonly List<Component> sceneComponents = new List<Component>();
		static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
		static int suspendLifecycle;
		[ThreadStatic] internal static int buildingAsset;

		internal static IEnumerable<GameObject> SceneObjects()
		{
			return sceneObjects.ToArray();
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			foreach (GameObject go in sceneObjects.ToArray()) {
				if (go.isDestroyed || !go.activeInHierarchy) {
					continue;
				}
				if (type.IsInstanceOfType(go)) {
					yield return go;
				}
				foreach (Component c in go.components.ToArray()) {
					if (type.IsInstanceOfType(c) && !c.isDestroyed) {
						yield return c;
					}
				}
			}
		}

		internal static void InitGameObject(GameObject go, Type transformType)
		{
			go.isAsset = buildingAsset > 0;
			Transform t = (Transform)CreateComponent(go, transformType);
			go.m_Transform = t;
			go.components.Add(t);
			if (!go.isAsset) {
				sceneObjects.Add(go);
				roots.Add(t);
				sceneComponents.Add(t);
				RefreshActive(go);
			}
		}

		static Component CreateComponent(GameObject go, Type type)
		{
			Component.constructingOwner = go;
			try {
				Component c = (Component)Activator.CreateInstance(type, true);
				c.m_GameObject = go;
				return c;
			}
			finally {
				Component.constructingOwner = null;
			}
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) {
				Debug.LogError("AddComponent asking for invalid type " + type);
				return null;
			}
			if (go.isDestroyed) {
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type)) {
				return type.IsInstanceOfType(go.m_Transform) ? go.m_Transform : ReplaceTransform(go, type);
			}
			foreach (Type required in RequiredComponents(type)) {
				if ((object)go.GetComponent(required) == null) {
					AddComponent(go, required);
				}
			}
			Component c = AddComponentRaw(go, type);
			if (!go.isAsset && suspendLifecycle == 0 && go.activeState) {
				ActivateComponent(c);
			}
			return c;
		}

		static Component AddComponentRaw(GameObject go, Type type)
		{
			Component c = CreateComponent(go, type);
			go.components.Add(c);
			if (!go.isAsset) {
				sceneComponents.Add(c);
			}
			return c;
		}

		static IEnumerable<Type> RequiredComponents(Type type)
		{
			foreach (object attribute in type.GetCustomAttributes(true)) {
				Type attributeType = attribute.GetType();
				if (attributeType.Name != "RequireComponent" && attributeType.Name != "RequireComponentAttribute") {
					continue;
				}
				foreach (FieldInfo f in attributeType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					if (f.FieldType == typeof(Type) && f.GetValue(attribute) is Type t && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) {
						yield return t;
					}
				}
			}
		}

		static Transform ReplaceTransform(GameObject go, Type type)
		{
			Transform old = go.m_Transform;
			Transform t = (Transform)CreateComponent(go, type);
			t.m_LocalPosition = old.m_LocalPosition;
			t.m_LocalRotation = old.m_LocalRotation;
			t.m_LocalScale = old.m_LocalScale;
			t.m_Parent = old.m_Parent;
			t.m_Children.AddRange(old.m_Children);
			foreach (Transform child in t.m_Children) {
				child.m_Parent = t;
			}
			old.m_Children.Clear();
			if ((object)old.m_Parent != null) {
				List<Transform> siblings = old.m_Parent.m_Children;
				siblings[siblings.IndexOf(old)] = t;
			}
			else if (!go.isAsset) {
				roots[roots.IndexOf(old)] = t;
			}
			go.components[go.components.IndexOf(old)] = t;
			go.m_Transform = t;
			if (!go.isAsset) {
				sceneComponents[sceneComponents.IndexOf(old)] = t;
			}
			old.isDestroyed = true;
			return t;
		}

		internal static void Reparent(Transform t, Transform newParent)
		{
			bool inScene = !t.gameObject.isAsset;
			if ((object)t.m_Parent != null) {
				t.m_Parent.m_Children.Remove(t);
			}
			else if (inScene) {
				roots.Remove(t);
			}
			t.m_Parent = newParent;
			if ((object)newParent != null) {
				newParent.m_Children.Add(t);
			}
			else if (inScene) {
				roots.Add(t);
			}
		}

		internal static int RootSiblingIndex(Transform t)
		{
			return roots.IndexOf(t);
		}

		internal static void SetRootSiblingIndex(Transform t, int index)
		{
			if (roots.Remove(t)) {
				roots.Insert(Mathf.Clamp(index, 0, roots.Count), t);
			}
		}

		internal static void RefreshActive(GameObject go)
		{
			if (suspendLifecycle > 0 || go.isAsset || go.isDestroyed) {
				return;
			}
			bool active = go.activeInHierarchy;
			if (active != go.activeState) {
				go.activeState = active;
				foreach (Component c in go.components.ToArray()) {
					if (c.isDestroyed || (object)c.m_GameObject != (object)go) {
						continue;
					}
					if (active) {
						if (go.activeState) {
							ActivateComponent(c);
						}
					}
					else {
						DeactivateComponent(c);
					}
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray()) {
				RefreshActive(child.gameObject);
			}
		}

		static void ActivateComponent(Component c)
		{
			if (c.isDestroyed) {
				return;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (!c.awakeCalled) {
				c.awakeCalled = true;
				if ((object)mb != null) {
					CallMessage(MessagesOf(c).Awake, c);
				}
			}
			if ((object)mb != null && mb.m_Enabled && !mb.enableCalled && !mb.isDestroyed && mb.m_GameObject.activeState) {
				mb.enableCalled = true;
				CallMessage(MessagesOf(c).OnEnable, c);
			}
		}

		static void DeactivateComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb == null) {
				return;
			}
			StopCoroutines(mb, co => true);
			if (mb.enableCalled) {
				mb.enableCalled = false;
				CallMessage(MessagesOf(c).OnDisable, c);
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if ((object)mb == null || mb.isDestroyed || (object)mb.m_GameObject == null || !mb.m_GameObject.activeState || !mb.awakeCalled) {
				return;
			}
			if (mb.m_Enabled && !mb.enableCalled) {
				mb.enableCalled = true;
				CallMessage(MessagesOf(mb).OnEnable, mb);
			}
			else if (!mb.m_Enabled && mb.enableCalled) {
				mb.enableCalled = false;
				CallMessage(MessagesOf(mb).OnDisable, mb);
			}
		}

		static void RunStarts()
		{
			foreach (Component c in sceneComponents.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb == null || mb.startCalled || !mb.enableCalled || mb.isDestroyed) {
					continue;
				}
				mb.startCalled = true;
				if (CallMessage(MessagesOf(mb).Start, mb) is System.Collections.IEnumerator routine && mb.m_GameObject.activeState) {
					StartCoroutine(mb, routine);
				}
			}
		}

		static void RunUpdates(Func<Messages, MethodInfo> message)
		{
			foreach (Component c in sceneComponents.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb == null || !mb.startCalled || !mb.enableCalled || mb.isDestroyed) {
					continue;
				}
				MethodInfo m = message(MessagesOf(mb));
				if (m != null) {
					CallMessage(m, mb);
				}
			}
		}

		static void UpdateAnimators()
		{
			foreach (Component c in sceneComponents.ToArray()) {
				if (c is Animator animator && !animator.isDestroyed && animator.m_Enabled && animator.m_GameObject.activeInHierarchy) {
					animator.Update(Time.deltaTime);
				}
			}
		}

		static void SendApplicationMessage(Func<Messages, MethodInfo> message, object[] args)
		{
			foreach (Component c in sceneComponents.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb == null || !mb.awakeCalled || mb.isDestroyed || !mb.m_GameObject.activeState) {
					continue;
				}
				MethodInfo m = message(MessagesOf(mb));
				if (m != null) {
					CallMessage(m, mb, m.GetParameters().Length == 0 ? null : args);
				}
			}
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			pendingDestroys.Add(new KeyValuePair<Object, double>(obj, t > 0f ? Time.m_Time + t : double.MinValue));
		}

		static void RunPendingDestroys()
		{
			for (int i = 0; i < pendingDestroys.Count; i++) {
				KeyValuePair<Object, double> entry = pendingDestroys[i];
				if (entry.Value <= Time.m_Time) {
					pendingDestroys.RemoveAt(i--);
					DestroyNow(entry.Key);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.isDestroyed) {
				return;
			}
			if (obj is GameObject go) {
				DestroyGameObject(go);
			}
			else if (obj is Transform) {
				Debug.LogError("Destroying the transform component is not allowed.");
			}
			else if (obj is Component c) {
				DestroyComponent(c);
			}
			else {
				obj.isDestroyed = true;
			}
		}

		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go, tree);
			foreach (GameObject g in tree) {
				if (g.activeState) {
					g.activeState = false;
					foreach (Component c in g.components.ToArray()) {
						DeactivateComponent(c);
					}
				}
			}
			foreach (GameObject g in tree) {
				foreach (Component c in g.components.ToArray()) {
					if (c is MonoBehaviour mb) {
						StopCoroutines(mb, co => true);
						CancelInvokes(mb, null);
						if (mb.awakeCalled && !mb.isDestroyed) {
							CallMessage(MessagesOf(mb).OnDestroy, mb);
						}
					}
				}
			}
			if ((object)go.m_Transform.m_Parent != null && !go.m_Transform.m_Parent.isDestroyed) {
				go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
			}
			foreach (GameObject g in tree) {
				foreach (Component c in g.components) {
					c.isDestroyed = true;
					sceneComponents.Remove(c);
				}
				g.isDestroyed = true;
				sceneObjects.Remove(g);
				roots.Remove(g.m_Transform);
			}
		}

		static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.m_Transform.m_Children) {
				CollectTree(child.gameObject, tree);
			}
		}

		/// <summary>
		/// Destroys the component even when another component on the same object requires it
		/// through RequireComponent; Unity refuses that and logs an error instead.
		/// </summary>
		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb) {
				DeactivateComponent(mb);
				CancelInvokes(mb, null);
				if (mb.awakeCalled) {
					CallMessage(MessagesOf(mb).OnDestroy, mb);
				}
			}
			c.isDestroyed = true;
			if ((object)c.m_GameObject != null) {
				c.m_GameObject.components.Remove(c);
			}
			sceneComponents.Remove(c);
		}
	}
}
