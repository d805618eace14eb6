namespace Rebar.Util
{
    /// <summary>
    /// The generator of java.util.Random: the same seed gives the same sequence as in Java.
    /// </summary>
    public class JavaRandom
    {
        private const long Multiplier = 0x5DEECE66DL;
        private const long Addend = 0xBL;
        private const long Mask = (1L << 48) - 1;

        private long seed;

        public JavaRandom(long seed)
        {
            SetSeed(seed);
        }

        public void SetSeed(long seed)
        {
            this.seed = (seed ^ Multiplier) & Mask;
        }

        public int NextInt()
        {
            return Next(32);
        }

        private int Next(int bits)
        {
            seed = (seed * Multiplier + Addend) & Mask;
            return (int)(seed >> (48 - bits));
        }
    }
}
