/*
 * Receives loader callbacks through the ILoaderEvents interface and turns each one into a .NET
 * event on the owning AxLoader. Each method wraps its arguments in an event-args object, or a
 * plain EventArgs when there are none, and calls the matching RaiseOn method with the parent as
 * sender. The delegates after the class give handler signatures for the events that carry data.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SPIDERLib;

namespace AxSPIDERLib {
	/// <summary>
	/// With ClassInterfaceType.None, COM sees only the implemented ILoaderEvents interface and no
	/// generated class interface.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class AxLoaderEventMulticaster: ILoaderEvents {
		/// <summary>
		/// Set once by the constructor and used by every callback, so a null parent makes each
		/// callback throw.
		/// </summary>
		private AxLoader parent;

		public AxLoaderEventMulticaster(AxLoader parent) {
			this.parent = parent;
		}

		public virtual void OnReady() {
			parent.RaiseOnOnReady(parent, new EventArgs());
		}

		public virtual void OnUIActive() {
			parent.RaiseOnOnUIActive(parent, new EventArgs());
		}

		/// <summary>
		/// The file counts and description are passed on unchanged, with no range check.
		/// </summary>
		public virtual void OnDownloadProgress(int fileNo, int totalFiles, string description) {
			parent.RaiseOnOnDownloadProgress(parent, new ILoaderEvents_OnDownloadProgressEvent(fileNo, totalFiles, description));
		}

		public virtual void OnFileDownloadProgress(int percentage) {
			parent.RaiseOnOnFileDownloadProgress(parent, new ILoaderEvents_OnFileDownloadProgressEvent(percentage));
		}

		public virtual void OnError(string message) {
			parent.RaiseOnOnError(parent, new ILoaderEvents_OnErrorEvent(message));
		}

		public virtual void OnFailure(string message) {
			parent.RaiseOnOnFailure(parent, new ILoaderEvents_OnFailureEvent(message));
		}

		public virtual void OnDownloadStart() {
			parent.RaiseOnOnDownloadStart(parent, new EventArgs());
		}
	}

	public delegate void ILoaderEvents_OnDownloadProgressEventHandler(object sender, ILoaderEvents_OnDownloadProgressEvent e);

	public delegate void ILoaderEvents_OnErrorEventHandler(object sender, ILoaderEvents_OnErrorEvent e);

	public delegate void ILoaderEvents_OnFailureEventHandler(object sender, ILoaderEvents_OnFailureEvent e);

	public delegate void ILoaderEvents_OnFileDownloadProgressEventHandler(object sender, ILoaderEvents_OnFileDownloadProgressEvent e);
}
