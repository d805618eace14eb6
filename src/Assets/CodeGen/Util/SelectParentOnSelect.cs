/*
 * Declares a Unity component that adds no fields or behavior.
 */
using UnityEngine;

namespace Rebar.Util {
public class SelectParentOnSelect : MonoBehaviour {
}
}
