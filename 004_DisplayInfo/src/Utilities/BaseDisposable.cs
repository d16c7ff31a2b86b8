using System;

namespace DisplayInfo.Utilities
{
    /// <summary>
    /// Base class for disposable objects: <see cref="Dispose(bool)"/> runs once, and members call
    /// <see cref="ThrowIfDisposed"/> to refuse use afterwards.
    /// </summary>
    public abstract class BaseDisposable
        : IDisposable
    {
        /// <summary>
        /// True once the object has been disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Throws <see cref="ObjectDisposedException"/> when the object has been disposed.
        /// </summary>
        protected void ThrowIfDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        /// <summary>
        /// Overrides release their resources when <paramref name="isDisposing"/> is true and call
        /// the base last, which marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            IsDisposed = true;
        }
    }
}
