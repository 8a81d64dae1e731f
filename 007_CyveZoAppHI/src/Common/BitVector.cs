using System.Text;

namespace Common
{
    /// <summary>
    /// A fixed number of flags over a byte array, flag i being bit (i % 8) of byte (i / 8).
    /// ToString gives two lines: the labels, then the flags (1/0) under them.
    /// </summary>
    public class BitVector
    {
        private byte[] data;
        private readonly string[] labels;

        public BitVector(int n) : this(new byte[(n + 7) / 8], n, null)
        {
        }

        public BitVector(int n, string[] labels) : this(new byte[(n + 7) / 8], n, labels)
        {
        }

        public BitVector(byte[] data, int n, string[] labels)
        {
            FlagCount = n;
            this.labels = labels;
            this.data = new byte[(n + 7) / 8];
            System.Array.Copy(data, this.data, System.Math.Min(data.Length, this.data.Length));
        }

        public BitVector(BitVector copy) : this(copy.data, copy.FlagCount, copy.labels)
        {
        }

        public int FlagCount { get; }

        public bool this[int index]
        {
            get
            {
                return index / 8 < data.Length && (data[index / 8] & (1 << (index % 8))) != 0;
            }

            set
            {
                if (value)
                    data[index / 8] |= (byte)(1 << (index % 8));
                else
                    data[index / 8] &= (byte)~(1 << (index % 8));
            }
        }

        /// <summary>
        /// Takes the given bytes as the flags' storage.
        /// </summary>
        public void Wrap(byte[] bytes)
        {
            data = bytes;
        }

        public override string ToString()
        {
            var names = new StringBuilder();
            var bits = new StringBuilder();
            for (int i = 0; i < FlagCount; i++)
            {
                string label = labels != null && i < labels.Length ? labels[i] : i.ToString();
                if (i > 0)
                {
                    names.Append(' ');
                    bits.Append(' ');
                }
                names.Append(label);
                bits.Append((this[i] ? "1" : "0").PadRight(label.Length));
            }
            return names + "\n" + bits;
        }
    }
}
