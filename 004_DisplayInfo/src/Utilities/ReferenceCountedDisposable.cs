using System.Threading;

namespace DisplayInfo.Utilities
{
    /// <summary>
    /// A disposable shared by several holders: each <see cref="AddReference"/> needs one more
    /// <see cref="BaseDisposable.Dispose()"/>, and only the last one disposes the object.
    /// </summary>
    public abstract class ReferenceCountedDisposable
        : BaseDisposable
    {
        private int _references = 1;

        public void AddReference()
        {
            ThrowIfDisposed();
            Interlocked.Increment(ref _references);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && Interlocked.Decrement(ref _references) > 0)
            {
                return;
            }

            base.Dispose(isDisposing);
        }
    }
}
