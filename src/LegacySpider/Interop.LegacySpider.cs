/*
 * COM interop declarations for a loader and deployment component. DeploymentHelperClass binds to a
 * creatable COM class through its GUID. The class exposes activation-context calls and two
 * write-only string settings through IDeploymentHelper and IDeploymentHelper2. ILoaderEvents
 * describes the dispatch events the component raises. ILoaderEvents_SinkHelper implements those
 * events and forwards each one to a managed delegate held in a public field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace LegacySpider
{
	/// <summary>
	/// The constructor is internal, so only code in this assembly can create the sink. A null
	/// delegate field means that event is dropped without error.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
	public sealed class ILoaderEvents_SinkHelper : ILoaderEvents
	{
		internal ILoaderEvents_SinkHelper()
		{
			// Every delegate starts null, so each incoming event does nothing until a handler
			// field is assigned.
			this.m_dwCookie = 0;
			this.m_OnReadyDelegate = null;
			this.m_OnUIActiveDelegate = null;
			this.m_OnDownloadProgressDelegate = null;
			this.m_OnFileDownloadProgressDelegate = null;
			this.m_OnErrorDelegate = null;
			this.m_OnFailureDelegate = null;
			this.m_OnDownloadStartDelegate = null;
		}
		public void OnReady()
		{
			// The null check means an event that arrives before a handler is attached is ignored
			// rather than throwing NullReferenceException.
			if (this.m_OnReadyDelegate != null)
			{
				this.m_OnReadyDelegate();
			}
		}
		public void OnUIActive()
		{
			if (this.m_OnUIActiveDelegate != null)
			{
				this.m_OnUIActiveDelegate();
			}
		}
		public void OnDownloadProgress(int fileNo, int totalFiles, string description)
		{
			if (this.m_OnDownloadProgressDelegate != null)
			{
				// Arguments pass through unchanged with no range check; for example, fileNo 2 and
				// totalFiles 5 reach the handler exactly as received.
				this.m_OnDownloadProgressDelegate(fileNo, totalFiles, description);
			}
		}
		public void OnFileDownloadProgress(int percentage)
		{
			if (this.m_OnFileDownloadProgressDelegate != null)
			{
				// The percentage is forwarded as received and is not clamped to 0 to 100 here.
				this.m_OnFileDownloadProgressDelegate(percentage);
			}
		}
		public void OnError(string message)
		{
			if (this.m_OnErrorDelegate != null)
			{
				this.m_OnErrorDelegate(message);
			}
		}
		public void OnFailure(string message)
		{
			if (this.m_OnFailureDelegate != null)
			{
				this.m_OnFailureDelegate(message);
			}
		}
		public void OnDownloadStart()
		{
			if (this.m_OnDownloadStartDelegate != null)
			{
				this.m_OnDownloadStartDelegate();
			}
		}
		/// <summary>
		/// Attaching a handler is a plain field assignment that replaces any earlier handler;
		/// several handlers run only if a combined multicast delegate is stored.
		/// </summary>
		public ILoaderEvents_OnReadyEventHandler m_OnReadyDelegate;
		public ILoaderEvents_OnUIActiveEventHandler m_OnUIActiveDelegate;
		public ILoaderEvents_OnDownloadProgressEventHandler m_OnDownloadProgressDelegate;
		public ILoaderEvents_OnFileDownloadProgressEventHandler m_OnFileDownloadProgressDelegate;
		public ILoaderEvents_OnErrorEventHandler m_OnErrorDelegate;
		public ILoaderEvents_OnFailureEventHandler m_OnFailureDelegate;
		public ILoaderEvents_OnDownloadStartEventHandler m_OnDownloadStartDelegate;
		/// <summary>
		/// Holds a plain int that the constructor sets to 0.
		/// </summary>
		public int m_dwCookie;
	}
	/// <summary>
	/// Members are extern with InternalCall, so the runtime routes each call to the COM object that
	/// the GUID identifies; FCanCreate allows that object to be instantiated.
	/// </summary>
	[ComImport, Guid("BD8A4AD6-A0E9-40F9-BFA5-C0F44E18E1ED"), TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None)]
	public class DeploymentHelperClass : IDeploymentHelper, DeploymentHelper, IDeploymentHelper2
	{
		// Methods
		[DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void CreateActivationContext();
		[MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
		public virtual extern void DestroyActivationContext();
		/// <summary>
		/// Explicit implementations give IDeploymentHelper2 its own slots for the same two
		/// operations that the public methods expose.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IDeploymentHelper2.CreateActivationContext();
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IDeploymentHelper2.DestroyActivationContext();

		// Properties
		extern string IDeploymentHelper2.DeploymentFolder
		{
			// The property has a setter only, so the value can be pushed to the component but
			// never read back; the string is marshaled in as a BSTR.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: MarshalAs(UnmanagedType.BStr), In]
			set;
		}

		extern string IDeploymentHelper2.DeploymentFlavor
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}
	/// <summary>
	/// Declared as a dual interface, so DispIds 1 and 2 work both through the vtable and through
	/// IDispatch.
	/// </summary>
	[ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), Guid("7745C9F0-E2E8-43EF-8652-796E76B4CC70")]
	public interface IDeploymentHelper
	{
		// Methods
		[MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
		void CreateActivationContext();
		[DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
		void DestroyActivationContext();
	}
	/// <summary>
	/// The inherited methods are redeclared with new because COM interop lays out an interface's
	/// vtable only from its own declared members; this keeps the two methods ahead of the setters
	/// at DispIds 3 and 4.
	/// </summary>
	[ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), Guid("B0F98363-035F-450E-8C5B-A3A2A08DFB87")]
	public interface IDeploymentHelper2 : IDeploymentHelper
	{
		// Methods
		[MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
		new void CreateActivationContext();
		[DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
		new void DestroyActivationContext();

		// Properties
		[DispId(3)]
		string DeploymentFolder
		{
			[DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
			[param: MarshalAs(UnmanagedType.BStr), In]
			set;
		}

		[DispId(4)]
		string DeploymentFlavor
		{
			[DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
			[param: MarshalAs(UnmanagedType.BStr), In]
			set;
		}
	}
	/// <summary>
	/// A dispatch-only interface, so events are matched by DispIds 1 to 7 rather than by vtable
	/// position.
	/// </summary>
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), Guid("1506D254-407C-4F06-A8F1-193A9B8DBC84")]
	public interface ILoaderEvents
	{
		// Methods
		[DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
		void OnReady();
		[MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
		void OnUIActive();
		[MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
		void OnDownloadProgress(int fileNo, int totalFiles, [MarshalAs(UnmanagedType.BStr)] string description);
		[DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
		void OnFileDownloadProgress(int percentage);
		[MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
		void OnError([MarshalAs(UnmanagedType.BStr)] string message);
		[DispId(6), MethodImpl(MethodImplOptions.InternalCall)]
		void OnFailure([MarshalAs(UnmanagedType.BStr)] string message);
		[MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
		void OnDownloadStart();
	}
	/// <summary>
	/// The delegates are ComVisible(false) and serve only managed handlers; their BStr attributes
	/// match the event signatures.
	/// </summary>
	[ComVisible(false)]
	public delegate void ILoaderEvents_OnDownloadProgressEventHandler(int fileNo, int totalFiles, [MarshalAs(UnmanagedType.BStr)] string description);
	[ComVisible(false)]
	public delegate void ILoaderEvents_OnDownloadStartEventHandler();
	[ComVisible(false)]
	public delegate void ILoaderEvents_OnErrorEventHandler([MarshalAs(UnmanagedType.BStr)] string message);
	[ComVisible(false)]
	public delegate void ILoaderEvents_OnFailureEventHandler([MarshalAs(UnmanagedType.BStr)] string message);
	[ComVisible(false)]
	public delegate void ILoaderEvents_OnFileDownloadProgressEventHandler(int percentage);
	[ComVisible(false)]
	public delegate void ILoaderEvents_OnReadyEventHandler();
	[ComVisible(false)]
	public delegate void ILoaderEvents_OnUIActiveEventHandler();
}
