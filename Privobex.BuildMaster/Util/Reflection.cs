using System;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.BuildMaster.Util
{
    public static class Reflection
    {
        /// <summary>
        /// Gets the attributes of type <typeparamref name="T"/> on <paramref name="type"/>, inherited ones included.
        /// </summary>
        public static IEnumerable<T> GetCustomAttributes<T>(Type type) where T : Attribute
        {
            // Passing true also returns attributes declared on base classes when the attribute
            // allows inheritance, as RequiresInterfaceAttribute does.
            return type.GetCustomAttributes(typeof(T), true).Cast<T>();
        }

        /// <summary>
        /// Tells whether <paramref name="type"/> implements <paramref name="interfaceType"/>.
        /// </summary>
        public static bool ImplementsInterface(Type type, Type interfaceType)
        {
            // Gives false for a class or other non-interface type, even when type derives from it.
            return interfaceType.IsInterface && interfaceType.IsAssignableFrom(type);
        }
    }
}
