/*
 * Declares the shell's folder automation object, which exposes its title, its items and a
 * copy-into operation.
 */
namespace Shell32;

using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Title is both the default member and DispId 0, so a late-bound read of the object with no member
/// name yields the title.
/// </summary>
[ComImport]
[TypeIdentifier]
[Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
[DefaultMember("Title")]
public interface Folder
{
    [DispId(0)]
    string Title
    {
        [DispId(0)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    [DispId(1610743812)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    FolderItems Items();

    /// <summary>
    /// Both arguments are marshaled as VARIANTs, and vOptions may be omitted.
    /// </summary>
    [DispId(1610743816)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void CopyHere([In][MarshalAs(UnmanagedType.Struct)] object vItem, [In][Optional][MarshalAs(UnmanagedType.Struct)] object vOptions);
}
