using System;

namespace DisplayInfo.Controls
{
  /// <summary>
  /// Defines an interface that should be read or written by the Overview control.
  /// </summary>
  public sealed class EnablePropertyInterface
  {
    /// <summary>
    /// Initializes a new instance of the EnablePropertyInterface class.
    /// </summary>
    public EnablePropertyInterface()
    {
      // Interface and ReadOnlyInterface stay null here. This constructor allows object-element use
      // in XAML, where they are set as properties.
      this.AutoUpdate = true;
    }

    /// <summary>
    /// Initializes a new instance of the EnablePropertyInterface class.
    /// </summary>
    /// <param name="interfaceType">The display interface type to be polled.</param>
    /// <param name="readonlyInterfaceType">The alternate, read-only display interface type (in case the display does not support writing.</param>
    public EnablePropertyInterface(Type interfaceType, Type readonlyInterfaceType = null)
    {
      // A null readonlyInterfaceType means there is no read-only alternative.
      this.Interface = interfaceType;
      this.ReadOnlyInterface = readonlyInterfaceType;
      this.AutoUpdate = true;
    }

    /// <summary>
    /// Gets or sets the interface type to poll from the display.
    /// </summary>
    public Type Interface { get; set; }

    /// <summary>
    /// Gets or sets the interface type to poll from the display in case only read access is needed (when the display does not offer write to the interface).
    /// </summary>
    public Type ReadOnlyInterface { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this poperty updates automatically.
    /// </summary>
    /// <remarks>This property is deprecated.</remarks>
    public bool AutoUpdate { get; set; }
  }
}
