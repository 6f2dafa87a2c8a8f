namespace Privobex.Licensing
{
    /// <summary>
    /// A field of a license key: the unsigned value of a run of its bits, the most significant first.
    /// </summary>
    public class Entry
    {
        public Entry(bool[] bits, int startIndex, int length)
        {
            this.StartIndex = startIndex;
            this.Length = length;
            // Up to 31 bits give a non-negative Value; for example, bits 1,0,1 read as 5.
            for (int i = startIndex; i < startIndex + length; i++)
                this.Value = (this.Value << 1) | (bits[i] ? 1 : 0);
        }

        public int StartIndex { get; private set; }
        public int Length { get; private set; }
        public int Value { get; private set; }

        public static implicit operator int(Entry entry)
        {
            return entry.Value;
        }

        public override string ToString()
        {
            return this.Value.ToString();
        }
    }
}
