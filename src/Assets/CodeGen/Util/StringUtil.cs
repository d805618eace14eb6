using System;
using System.Globalization;

namespace Rebar.Util {
/// <summary>
/// Utility class to provide extension methods on <see cref="System.String"/>.
/// </summary>
public static class StringUtil {
	public static string SafeToString(this object obj) {
		if(obj == null) {
			return "null";
		}
		return obj.ToString();
	}

	public static string ToStringInvariant(this object self) {
		if(self == null) {
			return "null";
		}

		IFormattable formattable = self as IFormattable;
		if(formattable != null) {
			return formattable.ToString("G", CultureInfo.InvariantCulture);
		}else {
			return self.ToString();
		}
	}

	/// <summary>
	/// Checks whether the provided string begins with a vowel
	/// as defined by the set { 'a', 'e', 'i', 'o', 'u' }
	/// </summary>
	public static bool StartsWithVowel(this string value) {
		if(string.IsNullOrEmpty(value)) {
			return false;
		}
		char firstChar = char.ToLowerInvariant(value[0]);
		switch(firstChar) {
			case 'a':
			case 'e':
			case 'i':
			case 'o':
			case 'u':
				return true;
			default:
				return false;
		}
	}
}
}
