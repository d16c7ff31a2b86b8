using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace DisplayInfo.Wcf
{
    /// <summary>
    /// Gives a display's members by name to callers on another machine, in values that cross WCF:
    /// lists as arrays, sensors as <see cref="SavedSensor"/>s.
    /// </summary>
    public sealed class DisplayProxy
    {
        public DisplayProxy(IDisplay display)
        {
            Display = display ?? throw new ArgumentNullException(nameof(display));
        }

        public IDisplay Display { get; }

        public List<string> GetInterfaceTypes()
        {
            return DisplayInterfaces.Where(type => type.Name.StartsWith("IDisplayHas", StringComparison.Ordinal)).Select(type => type.FullName).ToList();
        }

        public Tuple<bool, object> GetMember(string name)
        {
            var property = DisplayInterfaces.Select(type => type.GetProperty(name)).FirstOrDefault(p => p != null && p.CanRead);
            if (property == null)
                return Tuple.Create(false, (object)null);

            var value = Call(() => property.GetValue(Display));
            var sensors = value as IEnumerable<ISensor>;
            return Tuple.Create(true, sensors != null ? sensors.Select(SavedSensor.FromSensor).ToArray() : SavedDisplay.ToStoredValue(value, property.PropertyType));
        }

        public bool SetMember(string name, object value)
        {
            var property = DisplayInterfaces.Select(type => type.GetProperty(name)).FirstOrDefault(p => p != null && p.CanWrite);
            if (property == null)
                return false;

            Call(() => { property.SetValue(Display, value); return null; });
            return true;
        }

        public Tuple<bool, object> InvokeMember(string name, object[] args)
        {
            args = args ?? new object[0];
            var method = DisplayInterfaces.SelectMany(type => type.GetMethods()).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            if (method == null)
                return Tuple.Create(false, (object)null);

            return Tuple.Create(true, SavedDisplay.ToStoredValue(Call(() => method.Invoke(Display, args)), method.ReturnType));
        }

        /// <summary>
        /// The types that <see cref="Remote.IRemoteDisplay"/> values may have beyond the primitives.
        /// </summary>
        public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider)
        {
            return SavedDisplay.GetKnownTypes().Concat(new[] { typeof(SavedSensor[]) });
        }

        /// <summary>
        /// The display's interfaces of this library (not <see cref="IDisposable"/>: its owner disposes it).
        /// </summary>
        private IEnumerable<Type> DisplayInterfaces => Display.GetType().GetInterfaces().Where(type => type.Assembly == typeof(IDisplay).Assembly);

        /// <summary>
        /// Throws what the display threw, not the reflection wrapper.
        /// </summary>
        private static object Call(Func<object> member)
        {
            try
            {
                return member();
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
