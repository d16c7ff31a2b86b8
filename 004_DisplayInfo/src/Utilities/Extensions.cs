using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;

namespace DisplayInfo.Utilities
{
    public static class MathHelpers
    {
        public static float Clamp(float value, float min, float max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }

    public static class EnumerableExtensions
    {
        /// <summary>
        /// Splits the sequence into consecutive groups of <paramref name="size"/> items; the last
        /// group may be shorter.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int size)
        {
            return source.Select((item, index) => new { item, index })
                .GroupBy(x => x.index / size, x => x.item);
        }
    }

    public static class TcpClientExtensions
    {
        /// <summary>
        /// Connects, giving up with a <see cref="TimeoutException"/> after <paramref name="timeout"/>.
        /// </summary>
        public static void Connect(this TcpClient client, string host, int port, TimeSpan timeout)
        {
            var result = client.BeginConnect(host, port, null, null);
            if (!result.AsyncWaitHandle.WaitOne(timeout))
            {
                client.Close();
                throw new TimeoutException($"Connecting to {host}:{port} timed out");
            }

            client.EndConnect(result);
        }
    }

    public static class TypeExtensions
    {
        private static readonly Type[] NumericTypes =
        {
            typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
            typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal)
        };

        public static bool IsNumericType(this Type type)
        {
            return NumericTypes.Contains(type);
        }

        public static object GetDefaultValue(this Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// Converts invariant-culture text to a value of exactly <paramref name="type"/>.
        /// </summary>
        public static object Parse(this string text, Type type)
        {
            return TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, text);
        }
    }

    public static class StringUtilities
    {
        /// <summary>
        /// Converts a parameter received as text; a command property of type int is hexadecimal.
        /// Throws <see cref="NotSupportedException"/> for text that is no value of the type.
        /// </summary>
        public static T ConvertParameterFromString<T>(string value, bool isCommandProperty)
        {
            try
            {
                if (isCommandProperty && typeof(T) == typeof(int))
                {
                    return (T)(object)int.Parse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                return (T)value.Parse(typeof(T));
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException || ex.InnerException is FormatException)
            {
                throw new NotSupportedException($"'{value}' is not a {typeof(T).Name}", ex);
            }
        }
    }
}
