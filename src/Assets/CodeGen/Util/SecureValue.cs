using System;
using System.Runtime.Serialization;

namespace Rebar.Util {
[Serializable]
public struct SecureValue : ISerializable, IEquatable<SecureValue> {
	//These are encodings of whatever it's initialized to using various
	//strategies to prevent memory editors from just doing 'search for
	//number' to find where this thing is stored. The SecureValue is
	//decoded when it is implicitly converted to an int, and should
	//be used as soon as possible after that conversion.
	private const uint OffsetFrom = 12986697;
	private const uint XorWith = 2720832070;
	private const uint XorWith2 = 781539049;

	readonly uint encodedValue1;
	readonly uint encodedValue2;

	public SecureValue(int unencodedValue) {
		encodedValue1 = (uint)(OffsetFrom - (unencodedValue ^ unchecked((int)XorWith)));
		uint unencoded = (uint)(unencodedValue ^ (int)XorWith2);
		encodedValue2 = (unencoded << 14) | (unencoded >> 18);
	}

	public SecureValue(SerializationInfo info, StreamingContext context) {
		SecureValue deserialized = (SecureValue)(int)info.GetValue("v", typeof(int));
		encodedValue1 = deserialized.encodedValue1;
		encodedValue2 = deserialized.encodedValue2;
	}

	bool IEquatable<SecureValue>.Equals(SecureValue other) {
		try {
			return (int)this == (int)other;
		}catch(InvalidOperationException) {
			return false;
		}
	}

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("v", (int)this);
	}

	public override string ToString() {
		try {
			return ((int)this).ToString();
		}catch(InvalidOperationException) {
			return "<corrupt>";
		}
	}

	public bool Validate() {
		try {
			int value = (int)this;
			return true;
		}catch(InvalidOperationException) {
			return false;
		}
	}

	public bool HasNontrivialData() {
		try {
			return (int)this != 0;
		}catch(InvalidOperationException) {
			return false;
		}
	}

	public bool HasNontrivialData(object trivialValue) {
		int value;
		try {
			value = (int)this;
		}catch(InvalidOperationException) {
			return false;
		}

		int trivial = 0;
		if(trivialValue is SecureValue) {
			try {
				trivial = (int)(SecureValue)trivialValue;
			}catch(InvalidOperationException) {
			}
		}else {
			try {
				trivial = (int)Convert.ChangeType(trivialValue, typeof(int));
			}catch(Exception) {}
		}

		return value != trivial;
	}

	public static implicit operator SecureValue(int unencodedValue) {

		return new SecureValue(unencodedValue);
	}

	public static implicit operator int(SecureValue value) {
		int first = (int)OffsetFrom - (int)value.encodedValue1 ^ unchecked((int)XorWith);
		int second = (int)(value.encodedValue2 << 18 | value.encodedValue2 >> 14) ^ (int)XorWith2;
		if(first != second) {
			throw new InvalidOperationException("Memory value is corrupt");
		}

		return first;
	}
}
}
