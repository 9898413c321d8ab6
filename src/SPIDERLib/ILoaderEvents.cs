/*
 * Declares the dispatch-only callback interface through which a COM loader reports readiness, UI
 * activation, overall and per-file download progress, errors and failures. Callers reach each
 * method through IDispatch by its DispId rather than its position, so the DispId values must stay
 * as declared.
 */
namespace SPIDERLib;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// TypeIdentifier makes this local declaration equivalent to the COM type carrying the same Guid,
/// so the Guid must match it exactly.
/// </summary>
[ComImport]
[Guid("1506D254-407C-4F06-A8F1-193A9B8DBC84")]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[TypeIdentifier]
public interface ILoaderEvents
{
    [DispId(1)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void OnReady();

    [DispId(2)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void OnUIActive();

    /// <summary>
    /// The description arrives as a BSTR and is marshaled into a managed string.
    /// </summary>
    [DispId(3)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void OnDownloadProgress(int fileNo, int totalFiles, [MarshalAs(UnmanagedType.BStr)] string description);

    [DispId(4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void OnFileDownloadProgress(int percentage);

    [DispId(5)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void OnError([MarshalAs(UnmanagedType.BStr)] string message);

    [DispId(6)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void OnFailure([MarshalAs(UnmanagedType.BStr)] string message);

    [DispId(7)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void OnDownloadStart();

    [DispId(8)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
    void OnSlo();
}
