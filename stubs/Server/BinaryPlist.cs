// Stands in for the game's servers: writes the binary property list ("bplist00") that the client reads its app config from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AldedexServer {

// Dictionaries are lists of key/value pairs (kept in order), arrays are List<object>; leaves are string, long, double and bool.
public sealed class BinaryPlist {
	private readonly List<object> objects = new List<object>();
	private readonly List<int[]> references = new List<int[]>();
	private int referenceSize;

	public static byte[] Write(object root) {
		return new BinaryPlist().WriteDocument(root);
	}

	private int Collect(object value) {
		int index = objects.Count;
		objects.Add(value);
		references.Add(null);
		if (value is List<KeyValuePair<string, object>> dict) {
			int[] refs = new int[dict.Count * 2];
			for (int i = 0; i < dict.Count; i++) {
				refs[i] = Collect(dict[i].Key);
			}
			for (int i = 0; i < dict.Count; i++) {
				refs[dict.Count + i] = Collect(dict[i].Value);
			}
			references[index] = refs;
		} else if (value is List<object> array) {
			int[] refs = new int[array.Count];
			for (int i = 0; i < array.Count; i++) {
				refs[i] = Collect(array[i]);
			}
			references[index] = refs;
		}
		return index;
	}

	private byte[] WriteDocument(object root) {
		Collect(root);
		referenceSize = BytesFor((ulong)objects.Count);
		MemoryStream output = new MemoryStream();
		output.Write(Encoding.ASCII.GetBytes("bplist00"), 0, 8);
		long[] offsets = new long[objects.Count];
		for (int i = 0; i < objects.Count; i++) {
			offsets[i] = output.Position;
			WriteObject(output, objects[i], references[i]);
		}
		long offsetTableStart = output.Position;
		int offsetSize = BytesFor((ulong)offsetTableStart);
		foreach (long offset in offsets) {
			WriteSized(output, (ulong)offset, offsetSize);
		}
		output.Write(new byte[6], 0, 6);
		output.WriteByte((byte)offsetSize);
		output.WriteByte((byte)referenceSize);
		WriteSized(output, (ulong)objects.Count, 8);
		WriteSized(output, 0, 8);
		WriteSized(output, (ulong)offsetTableStart, 8);
		return output.ToArray();
	}

	private void WriteObject(Stream output, object value, int[] refs) {
		switch (value) {
		case bool flag:
			output.WriteByte(flag ? (byte)0x09 : (byte)0x08);
			break;
		case long number:
			WriteInteger(output, number);
			break;
		case double real:
			output.WriteByte(0x23);
			WriteSized(output, (ulong)BitConverter.DoubleToInt64Bits(real), 8);
			break;
		case string text:
			WriteString(output, text);
			break;
		case List<KeyValuePair<string, object>> _:
			WriteMarker(output, 0xD0, refs.Length / 2);
			WriteReferences(output, refs);
			break;
		case List<object> _:
			WriteMarker(output, 0xA0, refs.Length);
			WriteReferences(output, refs);
			break;
		default:
			throw new InvalidDataException("No plist form for " + value.GetType());
		}
	}

	private void WriteReferences(Stream output, int[] refs) {
		foreach (int r in refs) {
			WriteSized(output, (ulong)r, referenceSize);
		}
	}

	private static void WriteString(Stream output, string text) {
		bool ascii = true;
		foreach (char ch in text) {
			if (ch > 0x7F) {
				ascii = false;
				break;
			}
		}
		if (ascii) {
			WriteMarker(output, 0x50, text.Length);
			output.Write(Encoding.ASCII.GetBytes(text));
		} else {
			WriteMarker(output, 0x60, text.Length);
			output.Write(Encoding.BigEndianUnicode.GetBytes(text));
		}
	}

	private static void WriteMarker(Stream output, int type, int count) {
		if (count < 0x0F) {
			output.WriteByte((byte)(type | count));
		} else {
			output.WriteByte((byte)(type | 0x0F));
			WriteInteger(output, count);
		}
	}

	private static void WriteInteger(Stream output, long value) {
		int size = value < 0 ? 8 : BytesFor((ulong)value);
		int power = size <= 1 ? 0 : size <= 2 ? 1 : size <= 4 ? 2 : 3;
		output.WriteByte((byte)(0x10 | power));
		WriteSized(output, (ulong)value, 1 << power);
	}

	private static int BytesFor(ulong value) {
		int bytes = 1;
		while ((value >>= 8) != 0) {
			bytes++;
		}
		return bytes;
	}

	private static void WriteSized(Stream output, ulong value, int size) {
		for (int shift = (size - 1) * 8; shift >= 0; shift -= 8) {
			output.WriteByte((byte)(value >> shift));
		}
	}
}

}
