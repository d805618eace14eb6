// Stands in for the game's servers: big-endian reading and writing in the form of Java's DataInputStream and DataOutputStream.
using System;
using System.IO;
using System.Text;

namespace AldedexServer {

public sealed class JavaDataReader {
	private readonly Stream input;

	public JavaDataReader(Stream input) {
		this.input = input;
	}

	/// <summary>
	/// Java's readFully fills an array the caller passes; this one takes a count and returns a new
	/// array.
	/// </summary>
	public byte[] ReadFully(int count) {
		byte[] buffer = new byte[count];
		int read = 0;
		while (read < count) {
			int n = input.Read(buffer, read, count - read);
			if (n <= 0) {
				throw new EndOfStreamException("Wanted " + count + " bytes, got " + read);
			}
			read += n;
		}
		return buffer;
	}

	public ushort ReadUnsignedShort() {
		byte[] b = ReadFully(2);
		return (ushort)((b[0] << 8) | b[1]);
	}

	public int ReadInt() {
		byte[] b = ReadFully(4);
		return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
	}

	public long ReadLong() {
		byte[] b = ReadFully(8);
		long value = 0;
		for (int i = 0; i < 8; i++) {
			value = (value << 8) | b[i];
		}
		return value;
	}

	/// <summary>
	/// Malformed bytes throw InvalidDataException here; Java's readUTF throws
	/// UTFDataFormatException.
	/// </summary>
	public string ReadUTF() {
		int length = ReadUnsignedShort();
		return DecodeModifiedUtf8(ReadFully(length));
	}

	private static string DecodeModifiedUtf8(byte[] bytes) {
		StringBuilder text = new StringBuilder(bytes.Length);
		int i = 0;
		while (i < bytes.Length) {
			int a = bytes[i++];
			if (a < 0x80) {
				text.Append((char)a);
			} else if ((a & 0xE0) == 0xC0) {
				int b = Continuation(bytes, i++);
				text.Append((char)(((a & 0x1F) << 6) | b));
			} else if ((a & 0xF0) == 0xE0) {
				int b = Continuation(bytes, i++);
				int c = Continuation(bytes, i++);
				text.Append((char)(((a & 0x0F) << 12) | (b << 6) | c));
			} else {
				throw new InvalidDataException("Malformed modified UTF-8 at byte " + (i - 1));
			}
		}
		return text.ToString();
	}

	private static int Continuation(byte[] bytes, int index) {
		if (index >= bytes.Length || (bytes[index] & 0xC0) != 0x80) {
			throw new InvalidDataException("Malformed modified UTF-8 at byte " + index);
		}
		return bytes[index] & 0x3F;
	}
}

public sealed class JavaDataWriter {
	private readonly Stream output;

	public JavaDataWriter(Stream output) {
		this.output = output;
	}

	public void Write(byte[] bytes) {
		output.Write(bytes, 0, bytes.Length);
	}

	public void WriteByte(int value) {
		output.WriteByte((byte)value);
	}

	public void WriteShort(int value) {
		WriteByte(value >> 8);
		WriteByte(value);
	}

	public void WriteInt(int value) {
		WriteByte(value >> 24);
		WriteByte(value >> 16);
		WriteByte(value >> 8);
		WriteByte(value);
	}

	public void WriteUnsignedInt(long value) {
		WriteInt((int)(uint)value);
	}

	public void WriteLong(long value) {
		for (int shift = 56; shift >= 0; shift -= 8) {
			WriteByte((int)(value >> shift));
		}
	}

	public void WriteUnsignedLong(ulong value) {
		WriteLong((long)value);
	}

	/// <summary>
	/// A null string goes out as an empty one here, where Java's writeUTF throws
	/// NullPointerException; too long a string throws InvalidDataException, not
	/// UTFDataFormatException.
	/// </summary>
	public void WriteUTF(string value) {
		byte[] bytes = EncodeModifiedUtf8(value ?? string.Empty);
		if (bytes.Length > 0xFFFF) {
			throw new InvalidDataException("String too long for WriteUTF: " + bytes.Length + " bytes");
		}
		WriteShort(bytes.Length);
		Write(bytes);
	}

	private static byte[] EncodeModifiedUtf8(string value) {
		using (MemoryStream bytes = new MemoryStream(value.Length)) {
			foreach (char ch in value) {
				if (ch >= 0x01 && ch < 0x80) {
					bytes.WriteByte((byte)ch);
				} else if (ch < 0x800) {
					bytes.WriteByte((byte)(0xC0 | (ch >> 6)));
					bytes.WriteByte((byte)(0x80 | (ch & 0x3F)));
				} else {
					bytes.WriteByte((byte)(0xE0 | (ch >> 12)));
					bytes.WriteByte((byte)(0x80 | ((ch >> 6) & 0x3F)));
					bytes.WriteByte((byte)(0x80 | (ch & 0x3F)));
				}
			}
			return bytes.ToArray();
		}
	}
}

}
