using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Castle.DynamicProxy;

namespace DisplayInfo.Wcf
{
    /// <summary>
    /// A sensor's readings at one moment, as they cross WCF; on the other side a sensor that
    /// implements the same sensor interfaces answers with them.
    /// </summary>
    [DataContract]
    public sealed class SavedSensor
    {
        private static readonly ProxyGenerator ProxyGenerator = new ProxyGenerator();

        /// <summary>
        /// Full names of the sensor interfaces (<see cref="ISensor"/> and those deriving from it).
        /// </summary>
        [DataMember]
        public List<string> InterfaceTypes { get; private set; }

        [DataMember]
        public Dictionary<string, object> Values { get; private set; }

        public static SavedSensor FromSensor(ISensor sensor)
        {
            var interfaces = sensor.GetType().GetInterfaces().Where(type => typeof(ISensor).IsAssignableFrom(type)).ToList();
            return new SavedSensor
            {
                InterfaceTypes = interfaces.Select(type => type.FullName).ToList(),
                Values = interfaces.SelectMany(type => type.GetProperties()).GroupBy(property => property.Name).ToDictionary(group => group.Key, group => group.First().GetValue(sensor))
            };
        }

        public ISensor ToSensor()
        {
            var interfaces = InterfaceTypes.Select(name => typeof(ISensor).Assembly.GetType(name)).Where(type => type != null).ToArray();
            return (ISensor)ProxyGenerator.CreateInterfaceProxyWithoutTarget(typeof(ISensor), interfaces, new ReadingsInterceptor(Values));
        }

        private sealed class ReadingsInterceptor : IInterceptor
        {
            private readonly Dictionary<string, object> _values;

            public ReadingsInterceptor(Dictionary<string, object> values)
            {
                _values = values;
            }

            /// <summary>
            /// Sensors have getters only.
            /// </summary>
            public void Intercept(IInvocation invocation)
            {
                object value;
                _values.TryGetValue(invocation.Method.Name.Substring(4), out value);
                invocation.ReturnValue = value;
            }
        }
    }
}
