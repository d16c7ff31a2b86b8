using System;
using System.Threading;

namespace DisplayInfo.Utilities
{
    /// <summary>
    /// Counts the holders of one object, starting at one; the object is disposed (when it is
    /// disposable) as the last reference is removed.
    /// </summary>
    public sealed class ReferenceCounted<T>
    {
        private int _references;

        public ReferenceCounted(T value)
        {
            Object = value;
            _references = 1;
        }

        public T Object { get; }

        public void AddReference()
        {
            Interlocked.Increment(ref _references);
        }

        /// <summary>
        /// Returns true when this was the last reference.
        /// </summary>
        public bool RemoveReference()
        {
            if (Interlocked.Decrement(ref _references) != 0)
            {
                return false;
            }

            (Object as IDisposable)?.Dispose();
            return true;
        }
    }
}
