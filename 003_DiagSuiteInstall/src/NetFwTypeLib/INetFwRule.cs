using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    [ComImport]
    [Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface INetFwRule
    {
    }
}
