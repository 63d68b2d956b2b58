/*
 * Declares the COM add-in connection interface, with its five lifecycle callbacks, and the two
 * enums that tell an add-in how it was loaded and why it is being unloaded. The interface is
 * imported rather than defined here, so its GUID and dispatch ids must equal the host's.
 */
using System.Runtime.InteropServices;
using System;

namespace Extensibility
{
   [ComImport, Guid("B65AD801-ABAF-11D0-BB8B-00A0C90F2744"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IDTExtensibility2
	{
		[DispId(1)]
		void OnConnection([In, MarshalAs(UnmanagedType.IDispatch)] object Application, [In] ext_ConnectMode ConnectMode, [In, MarshalAs(UnmanagedType.IDispatch)] object AddInInst, [In] ref Array custom);
		[DispId(2)]
		void OnDisconnection([In] ext_DisconnectMode RemoveMode, [In] ref Array custom);
		[DispId(3)]
		void OnAddInsUpdate([In] ref Array custom);
		[DispId(4)]
		void OnStartupComplete([In] ref Array custom);
		[DispId(5)]
		void OnBeginShutdown([In] ref Array custom);
	}

   [Guid("289E9AF1-4973-11D1-AE81-00A0C90F26F4")]
   public enum ext_ConnectMode
	{
		/// <summary>
		/// Members take the implicit values 0, 1, 2 and so on, which are the numbers the host
		/// passes, so reordering them changes what each callback receives.
		/// </summary>
		ext_cm_AfterStartup,
		ext_cm_Startup,
		ext_cm_External,
		ext_cm_CommandLine,
		ext_cm_Solution,
		ext_cm_UISetup
	}

   [Guid("289E9AF2-4973-11D1-AE81-00A0C90F26F4")]
   public enum ext_DisconnectMode
	{
		ext_dm_HostShutdown,
		ext_dm_UserClosed,
		ext_dm_UISetupComplete,
		ext_dm_SolutionClosed
	}
}
