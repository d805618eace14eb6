// Stand-in for the Unity engine: Instantiate, a deep copy of a GameObject hierarchy with references inside the copy remapped; an Animator's state machine behaviours are copied with it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050

namespace UnityEngine
{
	public static partial class Engine
	{
		sealed class PersistentCall
		{
			public Object target;
			public MethodInfo method;
			public object argument;
		}

		static readonly ConditionalWeakTable<Delegate, PersistentCall> persistentCalls = new ConditionalWeakTable<Delegate, PersistentCall>();
		static readonly object dropped = new object();
		static readonly Assembly engineAssembly = typeof(Object).Assembly;

		/// <summary>
		/// Unity's runtime UnityEvent has no such method; Unity keeps persistent calls as
		/// serialized data.
		/// </summary>
		public static void AddPersistentListener(object unityEvent, Object target, string methodName, object argument = null)
		{
			MethodInfo addListener = null;
			foreach (MethodInfo m in unityEvent.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				if (m.Name == "AddListener" && m.GetParameters().Length == 1 && typeof(Delegate).IsAssignableFrom(m.GetParameters()[0].ParameterType)) {
					addListener = m;
					break;
				}
			}
			if (addListener == null) {
				throw new ArgumentException(unityEvent.GetType().Name + " has no AddListener");
			}
			Type delegateType = addListener.GetParameters()[0].ParameterType;
			int arity = delegateType.GetMethod("Invoke").GetParameters().Length;
			MethodInfo method = null;
			foreach (MethodInfo m in MethodsNamed(target.GetType(), methodName)) {
				int count = m.GetParameters().Length;
				if (argument != null) {
					if (count == 1) {
						method = m;
						break;
					}
				}
				else if (count == arity || count == 0) {
					method = m;
					if (count == arity) {
						break;
					}
				}
			}
			if (method == null) {
				throw new ArgumentException(target.GetType().Name + " has no method " + methodName + " for " + unityEvent.GetType().Name);
			}
			addListener.Invoke(unityEvent, new object[] { MakePersistentDelegate(delegateType, target, method, argument) });
		}

		static Delegate MakePersistentDelegate(Type delegateType, Object target, MethodInfo method, object argument)
		{
			ParameterInfo[] eventParameters = delegateType.GetMethod("Invoke").GetParameters();
			Delegate d;
			if (argument == null && method.GetParameters().Length == eventParameters.Length) {
				d = Delegate.CreateDelegate(delegateType, target, method);
			}
			else {
				ParameterExpression[] parameters = new ParameterExpression[eventParameters.Length];
				for (int i = 0; i < parameters.Length; i++) {
					parameters[i] = Expression.Parameter(eventParameters[i].ParameterType);
				}
				Expression[] arguments = argument == null ? new Expression[0] : new Expression[] { Expression.Constant(argument, method.GetParameters()[0].ParameterType) };
				d = Expression.Lambda(delegateType, Expression.Call(Expression.Constant(target), method, arguments), parameters).Compile();
			}
			persistentCalls.AddOrUpdate(d, new PersistentCall { target = target, method = method, argument = argument });
			return d;
		}

		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool hasPose, Vector3 position, Quaternion rotation)
		{
			if ((object)original == null) {
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject;
			if ((object)source == null && original is Component component) {
				source = component.gameObject;
			}
			if ((object)source == null) {
				Object copy = original.CloneObject();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root;
			suspendLifecycle++;
			try {
				root = CloneTree(source, map);
				root.name = source.name + "(Clone)";
				foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map)) {
					if (pair.Key is Component from) {
						CopyFields(from, pair.Value, map, from is Transform ? typeof(Transform) : null);
					}
				}
				Transform rootTransform = root.m_Transform;
				Transform sourceTransform = source.m_Transform;
				if ((object)parent != null && !worldPositionStays) {
					Reparent(rootTransform, parent);
				}
				else {
					rootTransform.m_LocalPosition = sourceTransform.position;
					rootTransform.m_LocalRotation = sourceTransform.rotation;
					rootTransform.m_LocalScale = sourceTransform.lossyScale;
					if ((object)parent != null) {
						rootTransform.SetParent(parent, true);
					}
				}
				if (hasPose) {
					rootTransform.position = position;
					rootTransform.rotation = rotation;
				}
			}
			finally {
				suspendLifecycle--;
			}
			RefreshActive(root);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(source.name, source.m_Transform.GetType());
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.m_ActiveSelf = source.m_ActiveSelf;
			copy.hideFlags = source.hideFlags;
			Transform t = copy.m_Transform;
			t.m_LocalPosition = source.m_Transform.m_LocalPosition;
			t.m_LocalRotation = source.m_Transform.m_LocalRotation;
			t.m_LocalScale = source.m_Transform.m_LocalScale;
			map[source] = copy;
			map[source.m_Transform] = t;
			foreach (Component c in source.components) {
				if (c is Transform || c.isDestroyed) {
					continue;
				}
				Component cc = AddComponentRaw(copy, c.GetType());
				if (c is Behaviour b) {
					((Behaviour)cc).m_Enabled = b.m_Enabled;
				}
				map[c] = cc;
			}
			foreach (Transform child in source.m_Transform.m_Children) {
				GameObject childCopy = CloneTree(child.gameObject, map);
				Reparent(childCopy.m_Transform, t);
			}
			return copy;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map, Type stopAt)
		{
			for (Type t = from.GetType(); t != null && t != stopAt && t != typeof(object) && !IsCoreType(t); t = t.BaseType) {
				bool engineOwned = t.Assembly == engineAssembly;
				foreach (FieldInfo f in t.GetFields(AnyInstance)) {
					if (!engineOwned && !IsSerialized(f)) {
						continue;
					}
					object value = CopyValue(f.GetValue(from), map);
					f.SetValue(to, value == dropped ? null : value);
				}
			}
		}

		static bool IsCoreType(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(GameObject);
		}

		static bool IsSerialized(FieldInfo f)
		{
			if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly || f.IsLiteral) {
				return false;
			}
			if (!f.IsPublic) {
				bool marked = false;
				foreach (object attribute in f.GetCustomAttributes(true)) {
					string name = attribute.GetType().Name;
					if (name == "SerializeField" || name == "SerializeFieldAttribute") {
						marked = true;
					}
				}
				if (!marked) {
					return false;
				}
			}
			return IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || type.Assembly == engineAssembly) {
				return true;
			}
			if (typeof(Delegate).IsAssignableFrom(type)) {
				return false;
			}
			if (type.IsArray) {
				return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType());
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				return IsSerializableType(type.GetGenericArguments()[0]);
			}
			return (type.Attributes & TypeAttributes.Serializable) != 0 && !type.IsInterface && !type.IsAbstract && !type.IsGenericType && type.Assembly != typeof(object).Assembly;
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			// A null field stays null in the copy, unlike Unity, which gives a null string field
			// an empty string and a null array, list or serializable class field a new empty
			// instance on Instantiate.
			if (value == null) {
				return null;
			}
			if (value is Object obj) {
				if (obj is StateMachineBehaviour && !map.ContainsKey(obj)) {
					map[obj] = obj.CloneObject();
				}
				return map.TryGetValue(obj, out object mapped) ? mapped : obj;
			}
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string) {
				return value;
			}
			if (value is Delegate d) {
				return RemapDelegate(d, map);
			}
			if (type.IsValueType) {
				if (type.Assembly == engineAssembly && !type.IsPrimitive) {
					object boxed = RuntimeHelpers.GetUninitializedObject(type);
					CopyAllFields(value, boxed, map);
					return boxed;
				}
				return value;
			}
			if (map.TryGetValue(value, out object existing)) {
				return existing;
			}
			if (value is Array array) {
				if (array.Rank != 1) {
					return array.Clone();
				}
				List<object> items = new List<object>();
				foreach (object item in array) {
					object copied = CopyValue(item, map);
					if (copied != dropped) {
						items.Add(copied);
					}
				}
				Array result = Array.CreateInstance(type.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++) {
					result.SetValue(items[i], i);
				}
				map[value] = result;
				return result;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				IList result = (IList)Activator.CreateInstance(type);
				map[value] = result;
				foreach (object item in (IList)value) {
					object copied = CopyValue(item, map);
					if (copied != dropped) {
						result.Add(copied);
					}
				}
				return result;
			}
			if (value is IDictionary dictionary && type.GetConstructor(Type.EmptyTypes) != null) {
				IDictionary result = (IDictionary)Activator.CreateInstance(type);
				map[value] = result;
				foreach (DictionaryEntry entry in dictionary) {
					object copied = CopyValue(entry.Value, map);
					result[entry.Key] = copied == dropped ? null : copied;
				}
				return result;
			}
			if (type.Assembly == engineAssembly) {
				object result = RuntimeHelpers.GetUninitializedObject(type);
				map[value] = result;
				CopyAllFields(value, result, map);
				return result;
			}
			if (IsSerializableType(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
				object result = Activator.CreateInstance(type, true);
				// Through map, an instance reached from several fields stays one shared instance
				// in the copy and cycles are kept; Unity's serializer gives each field of a
				// serializable class its own copy and cuts nesting off at a fixed depth.
				map[value] = result;
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(AnyInstance)) {
						if (IsSerialized(f)) {
							object copied = CopyValue(f.GetValue(value), map);
							f.SetValue(result, copied == dropped ? null : copied);
						}
					}
				}
				return result;
			}
			return value;
		}

		static void CopyAllFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(AnyInstance)) {
					object copied = CopyValue(f.GetValue(from), map);
					f.SetValue(to, copied == dropped ? null : copied);
				}
			}
		}

		static object RemapDelegate(Delegate d, Dictionary<object, object> map)
		{
			Delegate result = null;
			foreach (Delegate single in d.GetInvocationList()) {
				if (!persistentCalls.TryGetValue(single, out PersistentCall call)) {
					continue;
				}
				Object target = map.TryGetValue(call.target, out object mapped) ? (Object)mapped : call.target;
				object argument = call.argument != null && map.TryGetValue(call.argument, out object mappedArgument) ? mappedArgument : call.argument;
				result = Delegate.Combine(result, MakePersistentDelegate(single.GetType(), target, call.method, argument));
			}
			return (object)result ?? dropped;
		}
	}
}
