/*
 * Mirrors a native screen-description record field by field, so it can be marshaled to and from
 * unmanaged memory. Private fields fix the binary order, and matching properties give read/write
 * access to them. Create returns an instance whose leading size field already holds the marshaled
 * byte size.
 */
using System.Runtime.InteropServices;

namespace DisplayInfo.Native
{
    /// <summary>
    /// Pack=1 leaves no padding between fields, and CharSet.Unicode makes the inline string UTF-16.
    /// Reordering or retyping any field changes the binary layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal struct NativeLORVEREXScreenInfo
    {
        private uint _size;
        private short _index;
        private short _flags;
        private short _refreshRate;
        private short _bitsPerPixel;
        private ushort _offsetX;
        private ushort _offsetY;
        private ushort _resolutionX;
        private ushort _resolutionY;
        private ushort _visibleOffsetX;
        private ushort _visibleOffsetY;
        private ushort _visibleResolutionX;
        private ushort _visibleResolutionY;
        private short _bootOrder;
        private short _screenOrder;
        /// <summary>
        /// With no MarshalAs attribute, a bool field marshals as a 4-byte Win32 BOOL, not as 1
        /// byte.
        /// </summary>
        private bool _isDisplayManagementSupported;
        private bool _isDisplayManagementConfigured;
        /// <summary>
        /// ByValTStr stores the text inline as a fixed buffer of 260 UTF-16 characters, which is
        /// 520 bytes, rather than as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string DisplayConnectionString;

        /// <summary>
        /// This is the marshaled size, not the managed size: 4 + 14 two-byte fields × 2 + 2 BOOLs ×
        /// 4 + 260 × 2 = 560 bytes.
        /// </summary>
        public static int SizeInBytes
        {
            get { return Marshal.SizeOf<NativeLORVEREXScreenInfo>(); }
        }

        public uint Size { get { return _size; } set { _size = value; } }

        public short Index { get { return _index; } set { _index = value; } }

        public short Flags { get { return _flags; } set { _flags = value; } }

        public short RefreshRate { get { return _refreshRate; } set { _refreshRate = value; } }

        public short BitsPerPixel { get { return _bitsPerPixel; } set { _bitsPerPixel = value; } }

        public ushort OffsetX { get { return _offsetX; } set { _offsetX = value; } }

        public ushort OffsetY { get { return _offsetY; } set { _offsetY = value; } }

        public ushort ResolutionX { get { return _resolutionX; } set { _resolutionX = value; } }

        public ushort ResolutionY { get { return _resolutionY; } set { _resolutionY = value; } }

        public ushort VisibleOffsetX { get { return _visibleOffsetX; } set { _visibleOffsetX = value; } }

        public ushort VisibleOffsetY { get { return _visibleOffsetY; } set { _visibleOffsetY = value; } }

        public ushort VisibleResolutionX { get { return _visibleResolutionX; } set { _visibleResolutionX = value; } }

        public ushort VisibleResolutionY { get { return _visibleResolutionY; } set { _visibleResolutionY = value; } }

        public short BootOrder { get { return _bootOrder; } set { _bootOrder = value; } }

        public short ScreenOrder { get { return _screenOrder; } set { _screenOrder = value; } }

        public bool IsDisplayManagementSupported { get { return _isDisplayManagementSupported; } set { _isDisplayManagementSupported = value; } }

        public bool IsDisplayManagementConfigured { get { return _isDisplayManagementConfigured; } set { _isDisplayManagementConfigured = value; } }

        /// <summary>
        /// Starting from this factory means the record carries its own byte size in the first
        /// field; an instance made with new has a size of 0.
        /// </summary>
        public static NativeLORVEREXScreenInfo Create()
        {
            return new NativeLORVEREXScreenInfo
            {
                Size = (uint)SizeInBytes
            };
        }
    }
}
