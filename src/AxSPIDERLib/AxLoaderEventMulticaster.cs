using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SPIDERLib;

namespace AxSPIDERLib {
	/// <summary>
	/// Sink object for the COM connection point: each ILoaderEvents callback is turned into a .NET
	/// event on the hosting AxLoader, with the control itself passed as sender.
	/// ClassInterfaceType.None means COM sees only the ILoaderEvents methods.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class AxLoaderEventMulticaster: ILoaderEvents {
		private AxLoader parent;

		/// <summary>
		/// parent must be non-null; every callback dereferences it without a check.
		/// </summary>
		public AxLoaderEventMulticaster(AxLoader parent) {
			this.parent = parent;
		}

		public virtual void OnReady() {
			EventArgs e = new EventArgs();
			parent.RaiseOnOnReady(parent, e);
		}

		public virtual void OnUIActive() {
			EventArgs e = new EventArgs();
			parent.RaiseOnOnUIActive(parent, e);
		}

		public virtual void OnDownloadProgress(int fileNo, int totalFiles, string description) {
			// fileNo, totalFiles and description are passed through unchanged, so any range or
			// numbering rule is whatever the component sends.
			ILoaderEvents_OnDownloadProgressEvent e = new ILoaderEvents_OnDownloadProgressEvent(fileNo, totalFiles, description);
			parent.RaiseOnOnDownloadProgress(parent, e);
		}

		public virtual void OnFileDownloadProgress(int percentage) {
			ILoaderEvents_OnFileDownloadProgressEvent e = new ILoaderEvents_OnFileDownloadProgressEvent(percentage);
			parent.RaiseOnOnFileDownloadProgress(parent, e);
		}

		public virtual void OnError(string message) {
			ILoaderEvents_OnErrorEvent e = new ILoaderEvents_OnErrorEvent(message);
			parent.RaiseOnOnError(parent, e);
		}

		public virtual void OnFailure(string message) {
			ILoaderEvents_OnFailureEvent e = new ILoaderEvents_OnFailureEvent(message);
			parent.RaiseOnOnFailure(parent, e);
		}

		public virtual void OnDownloadStart() {
			EventArgs e = new EventArgs();
			parent.RaiseOnOnDownloadStart(parent, e);
		}
	}

	/// <summary>
	/// Handler types for the events that carry data; the argument-less events use EventArgs.
	/// </summary>
	public delegate void ILoaderEvents_OnDownloadProgressEventHandler(object sender, ILoaderEvents_OnDownloadProgressEvent e);

	public delegate void ILoaderEvents_OnErrorEventHandler(object sender, ILoaderEvents_OnErrorEvent e);

	public delegate void ILoaderEvents_OnFailureEventHandler(object sender, ILoaderEvents_OnFailureEvent e);

	public delegate void ILoaderEvents_OnFileDownloadProgressEventHandler(object sender, ILoaderEvents_OnFileDownloadProgressEvent e);
}
