using System;
using System.Linq;
using System.Reflection;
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
            var flags = BindingFlags.Public | BindingFlags.Instance;
            if (!includeInherited)
                flags |= BindingFlags.DeclaredOnly;

            return type.GetProperties(flags).Where(p => p.IsDefined(typeof(PersistentAttribute), true)).ToArray();
        }
    }
}
