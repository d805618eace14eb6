namespace Rebar.Util
{
    /// @ingroup Utilities
    /// @{

    /// <summary>
    /// Utilities for endian conversion
    /// </summary> 
    public class EndianUtil
    {
        public EndianUtil()
        { }

        /// <summary>
        /// Reverses the binary order of a byte array
        /// </summary>
        /// <param name="data">data to reverse</param>
        /// <returns>the byte[] passed in, after reversing it</returns>
        public static byte[] Reverse(byte[] data)
        {
            for (int i = 0; i < data.Length / 2; i++)
            {
                byte b = data[i];
                data[i] = data[data.Length - i - 1];
                data[data.Length - i - 1] = b;
            }

            return data;
        }
    }

    /// @}
}
