using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Castle.DynamicProxy;

namespace DisplayInfo.Wcf
{
    /// <summary>
    /// The values of a display's <c>IDisplayHas*</c> properties at one moment, kept with a snapshot
    /// so the display can be shown later, read-only, as if it were still connected.
    /// </summary>
    [DataContract]
    [KnownType(nameof(GetKnownTypes))]
    public sealed class SavedDisplay
    {
        private static readonly ProxyGenerator ProxyGenerator = new ProxyGenerator();

        /// <summary>
        /// Full names of the <c>IDisplayHas*</c> interfaces the display implements.
        /// </summary>
        [DataMember]
        public List<string> InterfaceTypes { get; private set; }

        /// <summary>
        /// Property values by property name; lists are kept as arrays.
        /// </summary>
        [DataMember]
        public Dictionary<string, object> Values { get; private set; }

        public static SavedDisplay FromDisplay(IDisplay display)
        {
            if (display == null)
                throw new ArgumentNullException(nameof(display));

            var savedDisplay = new SavedDisplay
            {
                InterfaceTypes = new List<string>(),
                Values = new Dictionary<string, object>()
            };

            try
            {
                savedDisplay.Values[nameof(IDisplay.DisplayType)] = display.DisplayType;
            }
            catch
            {
                // A display that is off or disposed cannot give its type now; it reads as the default.
            }

            foreach (var displayInterface in display.GetType().GetInterfaces().Where(type => type.Name.StartsWith("IDisplayHas", StringComparison.Ordinal)))
            {
                savedDisplay.InterfaceTypes.Add(displayInterface.FullName);
                foreach (var property in displayInterface.GetProperties())
                {
                    try
                    {
                        savedDisplay.Values[property.Name] = ToStoredValue(property.GetValue(display), property.PropertyType);
                    }
                    catch (TargetInvocationException)
                    {
                        // A value the display cannot give now is left out; it reads as the default.
                    }
                }
            }

            return savedDisplay;
        }

        /// <summary>
        /// A display that implements the same <c>IDisplayHas*</c> interfaces and answers with the
        /// saved values. Setting a property or calling a method throws <see cref="NotSupportedException"/>;
        /// it has no sensors and raises no events.
        /// </summary>
        public IDisplay ToDisplay()
        {
            var interfaces = InterfaceTypes
                .Select(name => typeof(IDisplay).Assembly.GetType(name))
                .Where(type => type != null)
                .ToArray();

            return (IDisplay)ProxyGenerator.CreateInterfaceProxyWithoutTarget(typeof(IDisplay), interfaces, new SavedValuesInterceptor(Values));
        }

        internal static object ToStoredValue(object value, Type propertyType)
        {
            if (value == null || value is string || !(value is IEnumerable))
                return value;

            var items = ((IEnumerable)value).Cast<object>().ToArray();
            var array = Array.CreateInstance(propertyType.IsGenericType ? propertyType.GetGenericArguments()[0] : typeof(object), items.Length);
            Array.Copy(items, array, items.Length);
            return array;
        }

        /// <summary>
        /// The values are enums of this library, their arrays, strings, string arrays and primitives.
        /// </summary>
        internal static IEnumerable<Type> GetKnownTypes()
        {
            return typeof(IDisplay).Assembly.GetExportedTypes()
                .Where(type => type.IsEnum)
                .SelectMany(type => new[] { type, type.MakeArrayType() })
                .Concat(new[] { typeof(string[]) });
        }

        private sealed class SavedValuesInterceptor : IInterceptor
        {
            private readonly Dictionary<string, object> _values;

            public SavedValuesInterceptor(Dictionary<string, object> values)
            {
                _values = values;
            }

            public void Intercept(IInvocation invocation)
            {
                var method = invocation.Method;
                if (method.Name.StartsWith("get_", StringComparison.Ordinal))
                {
                    object value;
                    invocation.ReturnValue = _values.TryGetValue(method.Name.Substring(4), out value) ? value : DefaultValue(method.ReturnType);
                    return;
                }

                // Subscribing to events and disposing do nothing: a saved display never changes
                // and holds no connection.
                if (method.Name.StartsWith("add_", StringComparison.Ordinal) ||
                    method.Name.StartsWith("remove_", StringComparison.Ordinal) ||
                    method.Name == nameof(IDisposable.Dispose))
                    return;

                throw new NotSupportedException("A saved display is read-only");
            }

            private static object DefaultValue(Type type)
            {
                if (type.IsValueType)
                    return Activator.CreateInstance(type);
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IReadOnlyList<>))
                    return Array.CreateInstance(type.GetGenericArguments()[0], 0);
                return null;
            }
        }
    }
}
