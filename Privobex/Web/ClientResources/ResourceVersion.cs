namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// Represents the major.minor version of a client resource, such as "2.1".
    /// </summary>
    public sealed class ResourceVersion
    {
        public ResourceVersion(int major, int minor)
        {
            this.Major = major;
            this.Minor = minor;
        }

        public int Major { get; private set; }
        public int Minor { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as ResourceVersion;
            // Equality is by value, so two separately created 2.1 instances are equal.
            return other != null && other.Major == this.Major && other.Minor == this.Minor;
        }

        public override int GetHashCode()
        {
            // The shift keeps 2.1 and 1.2 apart: (2<<16)^1 = 131073 and (1<<16)^2 = 65538.
            return (this.Major << 16) ^ this.Minor;
        }

        public override string ToString()
        {
            return this.Major + "." + this.Minor;
        }
    }
}
