// Stand-in for Jon Skeet's MiscUtil library: the big-endian bit converter.
namespace MiscUtil.Conversion {
	public class BigEndianBitConverter {
		public byte[] GetBytes(short value) {
			return new byte[] { (byte)(value >> 8), (byte)value };
		}
	}
}
