/*
 * Declares the shell's folder item collection as an enumerable COM type, so the result of
 * Folder.Items can be walked with foreach.
 */
namespace Shell32;

using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("744129E0-CBE5-11CE-8350-444553540000")]
[TypeIdentifier]
public interface FolderItems : IEnumerable
{
    /// <summary>
    /// DispId -4 is the standard COM enumerator member, and the custom marshaler exposes the
    /// returned IEnumVARIANT as an IEnumerator.
    /// </summary>
    [DispId(-4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    new IEnumerator GetEnumerator();
}
