// Stand-in for the Unity engine: script messages found by reflection (private too), cached per type, and SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Engine
	{
		internal sealed class Messages
		{
			public MethodInfo Awake, Start, Update, LateUpdate, FixedUpdate, OnEnable, OnDisable, OnDestroy;
			public MethodInfo OnApplicationPause, OnApplicationFocus, OnApplicationQuit;
		}

		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> methodCache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

		internal static Messages MessagesOf(Component c)
		{
			Type type = c.GetType();
			lock (messageCache) {
				if (!messageCache.TryGetValue(type, out Messages m)) {
					m = new Messages {
						Awake = FindMessage(type, "Awake", null),
						Start = FindMessage(type, "Start", null),
						Update = FindMessage(type, "Update", null),
						LateUpdate = FindMessage(type, "LateUpdate", null),
						FixedUpdate = FindMessage(type, "FixedUpdate", null),
						OnEnable = FindMessage(type, "OnEnable", null),
						OnDisable = FindMessage(type, "OnDisable", null),
						OnDestroy = FindMessage(type, "OnDestroy", null),
						OnApplicationPause = FindMessage(type, "OnApplicationPause", typeof(bool)),
						OnApplicationFocus = FindMessage(type, "OnApplicationFocus", typeof(bool)),
						OnApplicationQuit = FindMessage(type, "OnApplicationQuit", null)
					};
					messageCache[type] = m;
				}
				return m;
			}
		}

		static MethodInfo FindMessage(Type type, string name, Type parameterType)
		{
			foreach (MethodInfo m in MethodsNamed(type, name)) {
				ParameterInfo[] parameters = m.GetParameters();
				if (parameterType == null ? parameters.Length == 0 : parameters.Length == 1 && parameters[0].ParameterType == parameterType) {
					return m;
				}
			}
			return null;
		}

		static MethodInfo[] MethodsNamed(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			lock (methodCache) {
				if (!methodCache.TryGetValue(key, out MethodInfo[] methods)) {
					List<MethodInfo> found = new List<MethodInfo>();
					for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType) {
						foreach (MethodInfo m in t.GetMethods(AnyInstance)) {
							if (m.Name == name && !m.IsGenericMethodDefinition && !m.IsAbstract && m.GetParameters().Length <= 1) {
								found.Add(m);
							}
						}
					}
					methods = found.ToArray();
					methodCache[key] = methods;
				}
				return methods;
			}
		}

		internal static object CallMessage(MethodInfo m, object target, object[] args = null)
		{
			if (m == null) {
				return null;
			}
			try {
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e) {
				Debug.LogException(e);
				return null;
			}
		}

		static MethodInfo PickMethod(Type type, string name, object value, out bool withArgument)
		{
			MethodInfo noArgument = null, oneArgument = null;
			foreach (MethodInfo m in MethodsNamed(type, name)) {
				ParameterInfo[] parameters = m.GetParameters();
				if (parameters.Length == 0) {
					noArgument = noArgument ?? m;
					continue;
				}
				Type p = parameters[0].ParameterType;
				bool accepts = value == null ? !p.IsValueType || Nullable.GetUnderlyingType(p) != null : p.IsInstanceOfType(value);
				if (accepts) {
					oneArgument = oneArgument ?? m;
				}
			}
			withArgument = oneArgument != null && (value != null || noArgument == null);
			return withArgument ? oneArgument : noArgument;
		}

		internal static void SendMessage(IEnumerable<GameObject> targets, string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject go in targets) {
				foreach (Component c in go.components.ToArray()) {
					if (!(c is MonoBehaviour) || c.isDestroyed) {
						continue;
					}
					MethodInfo m = PickMethod(c.GetType(), methodName, value, out bool withArgument);
					if (m == null) {
						continue;
					}
					received = true;
					CallMessage(m, c, withArgument ? new[] { value } : null);
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}
	}
}
