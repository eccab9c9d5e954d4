/*
 * Thin static helpers over reflection, list conversion, file access and UTF-8 decoding. Each
 * forwards to one framework call or runs a short loop, so calling code uses one fixed set of
 * names. The methods share no state and can be called in any order.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Text;

namespace WinRT_Extensions
{
    public static class WinRT_Extensions
    {
        /// <summary>
        /// A zero-length Type array; passing it to GetConstructor looks up the parameterless
        /// constructor.
        /// </summary>
        public static Type[] EmptyTypes
        {
            get
            {
                return Type.EmptyTypes;
            }
        }

        public static ConstructorInfo GetConstructor(this System.Type tType, Type[] types)
        {
            return tType.GetConstructor(types);
        }

        public static MethodInfo GetGetMethod(this PropertyInfo pi)
        {
            return pi.GetGetMethod();
        }

        /// <summary>
        /// Builds a new list by calling converter once per element, in order; an empty list gives
        /// an empty result, and the source list is left unchanged.
        /// </summary>
        public static List<TOutput> ConvertAll<T, TOutput>(this List<T> list, Converter<T, TOutput> converter)
        {
            List<TOutput> target = new List<TOutput>();

            foreach (T o in list)
            {
                target.Add(converter(o));
            }

            return target;
        }

        public static bool IsValueType(this System.Type tType)
        {
            return tType.IsValueType;
        }

        public static bool IsEnum(this System.Type tType)
        {
            return tType.IsEnum;
        }

        public static bool IsClass(this System.Type tType)
        {
            return tType.IsClass;
        }

        /// <summary>
        /// Runs the same loop as ConvertAll. Where List&lt;T&gt; has its own ConvertAll, that
        /// instance method wins overload resolution over the extension, and this name avoids the
        /// clash.
        /// </summary>
        public static List<TOutput> ConvertAllExt<T, TOutput>(this List<T> list, Converter<T, TOutput> converter)
        {
            List<TOutput> target = new List<TOutput>();

            foreach (T o in list)
            {
                target.Add(converter(o));
            }

            return target;
        }

        /// <summary>
        /// Without binding flags, only public fields are returned, both instance and static;
        /// GetTypeProperties behaves the same way for properties.
        /// </summary>
        public static FieldInfo[] GetTypeFields(this Type type)
        {
            return type.GetFields();
        }

        public static PropertyInfo[] GetTypeProperties(this Type tType)
        {
            return tType.GetProperties();
        }

        public static byte[] ReadFileBytes(string filePath)
        {
            return System.IO.File.ReadAllBytes(filePath);
        }

        /// <summary>
        /// Creates the file, or overwrites it entirely if it exists.
        /// </summary>
        public static void WriteFileBytes(string filePath, byte[] content)
        {
            System.IO.File.WriteAllBytes(filePath, content);
        }

        public static string ReadFileText(string filePath)
        {
            return System.IO.File.ReadAllText(filePath);
        }

        public static void WriteFileText(string filePath, string content)
        {
            System.IO.File.WriteAllText(filePath, content);
        }

        /// <summary>
        /// Invalid byte sequences decode to the replacement character instead of throwing.
        /// </summary>
        public static string GetEncodeUTF8String(byte[] content)
        {
            return Encoding.UTF8.GetString(content);
        }
    }
}
