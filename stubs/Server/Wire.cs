// Stands in for the game's servers: the request frame Sauron's clients send, the record framing of the replies, gzip and CRC-32.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace AldedexServer {

public sealed class SauronFrame {
	public JavaDataReader Body { get; private set; }

	public static SauronFrame Parse(byte[] request) {
		if (request == null || request.Length < 4) {
			throw new InvalidDataException("Request shorter than the Sauron header");
		}
		SauronFrame frame = new SauronFrame();
		frame.Body = new JavaDataReader(new MemoryStream(Gzip.Decompress(request, 4, request.Length - 4)));
		return frame;
	}

	public Dictionary<string, string> ReadParameters() {
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		while (true) {
			string key = Body.ReadUTF();
			if (key.Length == 0) {
				return parameters;
			}
			parameters[key] = Body.ReadUTF();
		}
	}
}

public sealed class ResponseRecords {
	private readonly MemoryStream bytes = new MemoryStream();
	private readonly JavaDataWriter writer;

	public ResponseRecords() {
		writer = new JavaDataWriter(bytes);
	}

	public void Add(byte code, Action<JavaDataWriter> payload) {
		MemoryStream body = new MemoryStream();
		payload(new JavaDataWriter(body));
		writer.WriteByte(code);
		writer.WriteInt((int)body.Length);
		writer.Write(body.ToArray());
	}

	public byte[] Finish() {
		writer.WriteByte(0);
		return bytes.ToArray();
	}
}

public static class Gzip {
	public static byte[] Decompress(byte[] data, int offset, int count) {
		using (GZipStream unzip = new GZipStream(new MemoryStream(data, offset, count), CompressionMode.Decompress))
		using (MemoryStream plain = new MemoryStream()) {
			unzip.CopyTo(plain);
			return plain.ToArray();
		}
	}

	public static byte[] Decompress(byte[] data) {
		return Decompress(data, 0, data.Length);
	}

	public static byte[] Compress(byte[] data) {
		using (MemoryStream zipped = new MemoryStream()) {
			using (GZipStream zip = new GZipStream(zipped, CompressionLevel.Optimal, true)) {
				zip.Write(data, 0, data.Length);
			}
			return zipped.ToArray();
		}
	}

	public static bool IsGzip(byte[] data) {
		return data.Length >= 2 && data[0] == 0x1F && data[1] == 0x8B;
	}

	// A gzip member whose length is a multiple of the block size, filled out with an FEXTRA field, so that a block cipher
	// without padding can take it whole and the reader finds no bytes after the member.
	public static byte[] CompressToBlockMultiple(byte[] data, int blockSize) {
		byte[] plain = Compress(data);
		const int headerLength = 10;
		int extraLength = 4 + (blockSize - (plain.Length + 2 + 4) % blockSize) % blockSize;
		byte[] padded = new byte[plain.Length + 2 + extraLength];
		Array.Copy(plain, padded, headerLength);
		padded[3] |= 0x04;
		padded[headerLength] = (byte)extraLength;
		padded[headerLength + 1] = (byte)(extraLength >> 8);
		padded[headerLength + 2] = (byte)'A';
		padded[headerLength + 3] = (byte)'X';
		padded[headerLength + 4] = (byte)(extraLength - 4);
		padded[headerLength + 5] = (byte)((extraLength - 4) >> 8);
		Array.Copy(plain, headerLength, padded, headerLength + 2 + extraLength, plain.Length - headerLength);
		return padded;
	}
}

public static class Crc32 {
	private static readonly uint[] table = BuildTable();

	private static uint[] BuildTable() {
		uint[] result = new uint[256];
		for (uint n = 0; n < 256; n++) {
			uint c = n;
			for (int k = 0; k < 8; k++) {
				c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
			}
			result[n] = c;
		}
		return result;
	}

	public static uint Compute(byte[] data) {
		uint crc = 0xFFFFFFFFu;
		foreach (byte b in data) {
			crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
		}
		return crc ^ 0xFFFFFFFFu;
	}
}

}
