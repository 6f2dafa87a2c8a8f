using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Privobex.BuildMaster.Extensibility.Actions;

namespace Privobex.BuildMaster.Util
{
    /// <summary>
    /// Helpers for the persistent state of objects.
    /// </summary>
    public static class Persistence
    {
        /// <summary>
        /// Gets the properties of <paramref name="type"/> that are marked with <see cref="PersistentAttribute"/>.
        /// </summary>
        /// <param name="type">The type whose properties are returned.</param>
        /// <param name="includeInherited">Whether properties declared by base types are included.</param>
        public static PropertyInfo[] GetPersistentProperties(Type type, bool includeInherited)
        {
            // Only public instance properties are considered. DeclaredOnly drops those declared by
            // base types.
            var flags = BindingFlags.Public | BindingFlags.Instance;
            if (!includeInherited)
                flags |= BindingFlags.DeclaredOnly;

            return type.GetProperties(flags).Where(p => p.IsDefined(typeof(PersistentAttribute), true)).ToArray();
        }

        /// <summary>
        /// Serializes <paramref name="value"/> and returns the bytes as base 64.
        /// </summary>
        public static string SerializeToBase64String(object value)
        {
            using (var stream = new MemoryStream())
            {
                // Every object reachable from value must be serializable, or
                // SerializationException is thrown. ProviderBase marks its event non-serialized so
                // subscribers are not pulled in.
                new BinaryFormatter().Serialize(stream, value);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Deserializes the object whose bytes <paramref name="base64"/> holds.
        /// </summary>
        public static object DeSerializeFromBase64String(string base64)
        {
            // Invalid base 64 throws FormatException. The result has whatever type the bytes name,
            // and callers cast it.
            using (var stream = new MemoryStream(Convert.FromBase64String(base64)))
                return new BinaryFormatter().Deserialize(stream);
        }
    }
}
