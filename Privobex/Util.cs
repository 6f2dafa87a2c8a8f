using System;
using System.Diagnostics;
using System.Linq;
using Privobex.Diagnostics;
using System.Reflection;

namespace Privobex
{
    /// <summary>
    /// Static utility methods supporting .NET environ
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// "Executes" a piece of code if TalroVel was compiled with the DOTNET2 preprocessor symbol defined.
        /// This allows writing code that executes in .NET2 and (best effort) supporting .NET1.1.
        /// </summary>
        [Conditional("DOTNET2")]
        public static void ExecuteForDotNet2(this System.Action	action)
        {
            if (action == null)
                throw new ArgumentNullException("@delegate");

            action();
        }

		[CLSCompliant(false)]
		public static bool In(this IConvertible i, params IConvertible[] isOneOf)
		{
			// A null isOneOf throws, and an empty list returns false.
			foreach (IConvertible convertible in isOneOf)
			{
				// Uses the Equals of i, so boxed values of different types never match: 1.In(1L)
				// is false, 1.In(2, 1) is true. A null i throws NullReferenceException.
				if (i.Equals(convertible)) return true;
			}
			return false;
		}
        
        /// <summary>
        /// Returns the first of <paramref name="values"/> that is not null, or null.
        /// </summary>
        public static object Coalesce(params object[] values)
        {
            // An empty array gives null, and a null array makes FirstOrDefault throw
            // ArgumentNullException.
            return values.FirstOrDefault(v => v != null);
        }

        /// <summary>
        /// Returns the text of the first of <paramref name="values"/> whose text is not empty, or null.
        /// </summary>
        public static string CoalesceStr(params object[] values)
        {
            // Values whose ToString is empty are skipped: CoalesceStr(null, "", 5) returns "5",
            // while CoalesceStr(null, "") returns null.
            return values.Select(v => v == null ? null : v.ToString()).FirstOrDefault(s => !string.IsNullOrEmpty(s));
        }

        /// <summary>
        /// Concatenates <paramref name="values"/>, or returns an empty string when any of them is null or empty.
        /// </summary>
        public static string ConcatNE(params string[] values)
        {
            // ConcatNE("a", "b") gives "ab" and ConcatNE("a", "", "b") gives "". No values at all
            // also give "".
            return values.Any(string.IsNullOrEmpty) ? string.Empty : string.Concat(values);
        }

        /// <summary>
        /// Checks if the provided, non-null object has any attributes of type <typeparamref name="T"/> and returns the first if possible; 
        /// otherwise null/default(<typeparamref name="T"/>).
        /// </summary>
        /// <typeparam name="T">The type of the attribute.</typeparam>
        /// <param name="member">The member/type to check for a custom attribute.  Must not be null.</param>
        /// <returns>the first <typeparamref name="T"/> attribute found on <paramref name="member"/></returns>
        public static T GetCustomAttribute<T>(this ICustomAttributeProvider member) where T : Attribute
        {
            if (member == null)
                throw new ArgumentNullException("member");

            // With inherit true, attributes declared on base types count as well.
            object[] attributes = member.GetCustomAttributes(typeof(T), true);

            if (attributes.Length > 0)
                return attributes[0] as T;
            else
                return null;
        }

        /// <summary>
        /// Given a type and a genericTypeDefinition of a parent type, 
        /// returns the <see cref="Type.GetGenericArguments() GenericArguments()"/> that were
        /// used to build the type, both directly from the parent or from the parent's ancestors
        /// from all of <paramref name="type"/>'s ancestors.
        /// </summary>
        public static Type[] GetGenericArgumentsFromAncestor(this Type type, Type genericTypeDefinition)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            if (genericTypeDefinition == null)
                throw new ArgumentNullException("genericTypeDefinition");

            // Matching uses ==, so only an open definition such as typeof(List<>) can match, never
            // a constructed type such as List<int>.
            if (!genericTypeDefinition.IsGenericTypeDefinition)
                throw new ArgumentException("genericTypeDefinition is not a Generic Type Definition", "genericTypeDefinition");

            // Starts at type itself and walks the BaseType chain up to object. Interfaces are
            // never examined.
            do
            {
                // The nearest match wins. For class A : List<int>, A with List<> gives [int].
                if (type.IsGenericType && type.GetGenericTypeDefinition() == genericTypeDefinition)
                {
                    return type.GetGenericArguments();
                }

                type = type.BaseType;
            } while (type!=null);

            // No match gives an empty array, never null.
            return new Type[] { };
        }
    }
}
