using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    [ComImport]
    [Guid("9C27C8DA-189B-4DDE-89F7-8B39A316782C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface INetFwRule2 : INetFwRule
    {
        [DispId(1)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(5)]
        int Protocol
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
            [param: In]
            set;
        }

        [DispId(6)]
        string LocalPorts
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(14)]
        bool Enabled
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(14)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(14)]
            [param: In]
            set;
        }

        [DispId(16)]
        int Profiles
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(16)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(16)]
            [param: In]
            set;
        }

        [DispId(18)]
        NET_FW_ACTION_ Action
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(18)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(18)]
            [param: In]
            set;
        }
    }
}
