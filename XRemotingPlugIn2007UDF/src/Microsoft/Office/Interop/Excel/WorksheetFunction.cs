/*
 * Gives managed code late-bound access to one host worksheet function, the real-time-data lookup,
 * through the host's dispatch-only interface. Callers obtain an instance from the application
 * object and invoke RTD on it.
 */
namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System;

    /// <summary>
    /// Interop declaration of the worksheet-function interface. The GUID must match the
    /// host's interface, and only the members declared here can be called.
    /// </summary>
    [Guid("00020845-0000-0000-C000-000000000046")]
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface WorksheetFunction
	{
		/// <summary>
		/// With an IDispatch-only interface the call is dispatched by this id, not by its slot or
		/// name, so it must equal the host's id for this function. Every argument and the result
		/// marshal as a VARIANT. progID, server and topic1 are required. topic2 through topic28 are
		/// optional, for 28 topic strings in all. A call such as RTD(progId, "", "A", "B") fills
		/// the first two topics and leaves the other 26 unsupplied.
		/// </summary>
		[DispId(0x417b), MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object RTD([In, MarshalAs(UnmanagedType.Struct)] object progID, [In, MarshalAs(UnmanagedType.Struct)] object server, [In, MarshalAs(UnmanagedType.Struct)] object topic1, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic2, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic3, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic4, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic5, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic6, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic7, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic8, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic9, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic10, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic11, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic12, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic13, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic14, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic15, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic16, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic17, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic18, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic19, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic20, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic21, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic22, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic23, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic24, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic25, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic26, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic27, [In, Optional, MarshalAs(UnmanagedType.Struct)] object topic28);
	}
}
