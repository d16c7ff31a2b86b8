using System;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// Attribute for declaring which type of display the decorated class can handle
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisplayPropertyViewModelAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DisplayPropertyViewModelAttribute"/>
        /// </summary>
        /// <param name="readOnlyInterface">Interface of display which this ViewModel can handle at its most basic (read only)</param>
        public DisplayPropertyViewModelAttribute(Type readOnlyInterface)
        {
            // Only the read-only interface is recorded here; ReadWriteInterface stays null, which
            // marks a view model that can never write to the display.
            ReadOnlyInterface = readOnlyInterface;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayPropertyViewModelAttribute"/>
        /// </summary>
        /// <param name="readOnlyInterface">Interface of display which this ViewModel can handle at its most basic (read only)</param>
        /// <param name="readWriteInterface">Interface of display which this ViewModel will be able to handle (read/write)</param>
        public DisplayPropertyViewModelAttribute(Type readOnlyInterface, Type readWriteInterface)
        {
            // Both interfaces are stored; the read-only one is still needed because reads go
            // through it even when writing is possible.
            ReadOnlyInterface = readOnlyInterface;
            ReadWriteInterface = readWriteInterface;
        }

        /// <summary>
        /// The interface of display which this ViewModel can handle at its most basic (read only)
        /// </summary>
        public Type ReadOnlyInterface { get; set; }

        /// <summary>
        /// The interface of display which this ViewModel can handle with setting capabilities (read/write)
        /// </summary>
        public Type ReadWriteInterface { get; set; }
    }
}
