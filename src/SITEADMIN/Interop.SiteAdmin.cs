/*
 * Declares the .NET view of a COM control and its event interface, so managed code can create the
 * control, read and set its font, and receive its events. Calls on SiteAdminXClass go straight to
 * the COM object. Events come back through ISiteAdminXEvents, whose calls land on
 * ISiteAdminXEvents_SinkHelper. The helper passes each event to the delegate stored in its
 * matching field. The enums mirror type-library types by Guid, with values counted from zero.
 */
namespace SITEADMIN
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A creatable COM class with no class interface of its own; its members are extern and
    /// InternalCall, so the runtime forwards each call to the COM object. The three Font methods
    /// share dispatch id -512, the standard font property id, as a getter, a by-value put and a
    /// by-reference put.
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
    [Guid("ADF280EC-991C-4D6B-913F-4A23B9550250")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("SITEADMIN.ISiteAdminXEvents\0\0")]
    public class SiteAdminXClass : ISiteAdminX, SiteAdminX, ISiteAdminXEvents_Event { [DispId(-512)] [MethodImpl(MethodImplOptions.InternalCall)] [SpecialName] [return: ComAliasName("stdole.IFontDisp")] [return: MarshalAs(UnmanagedType.Interface)] public virtual extern stdole.IFontDisp get_Font(); [DispId(-512)] [MethodImpl(MethodImplOptions.InternalCall)] [SpecialName] public virtual extern void let_Font([In][MarshalAs(UnmanagedType.Interface)][ComAliasName("stdole.IFontDisp")] stdole.IFontDisp Value); [DispId(-512)] [MethodImpl(MethodImplOptions.InternalCall)] [SpecialName] public virtual extern void set_Font([In][MarshalAs(UnmanagedType.Interface)][ComAliasName("stdole.IFontDisp")] ref stdole.IFontDisp Value); }

    /// <summary>
    /// Receives calls on ISiteAdminXEvents and hands each one to the delegate in the matching
    /// field; an event whose field is null is ignored.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class ISiteAdminXEvents_SinkHelper : ISiteAdminXEvents
    {
        public ISiteAdminXEvents_OnActivateEventHandler m_OnActivateDelegate;
        public ISiteAdminXEvents_OnClickEventHandler m_OnClickDelegate;
        public ISiteAdminXEvents_OnCreateEventHandler m_OnCreateDelegate;
        public ISiteAdminXEvents_OnDblClickEventHandler m_OnDblClickDelegate;
        public ISiteAdminXEvents_OnDestroyEventHandler m_OnDestroyDelegate;
        public ISiteAdminXEvents_OnDeactivateEventHandler m_OnDeactivateDelegate;
        public ISiteAdminXEvents_OnKeyPressEventHandler m_OnKeyPressDelegate;
        public ISiteAdminXEvents_OnPaintEventHandler m_OnPaintDelegate;
        /// <summary>
        /// Starts at zero; nothing in this class reads or changes it.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Reading the field into a local first means a handler removed on another thread between
        /// the null check and the call cannot cause a null dereference.
        /// </summary>
        public void OnActivate() { ISiteAdminXEvents_OnActivateEventHandler handler = this.m_OnActivateDelegate; if (handler != null) { handler(); } }

        public void OnClick() { ISiteAdminXEvents_OnClickEventHandler handler = this.m_OnClickDelegate; if (handler != null) { handler(); } }

        public void OnCreate() { ISiteAdminXEvents_OnCreateEventHandler handler = this.m_OnCreateDelegate; if (handler != null) { handler(); } }

        public void OnDblClick() { ISiteAdminXEvents_OnDblClickEventHandler handler = this.m_OnDblClickDelegate; if (handler != null) { handler(); } }

        public void OnDestroy() { ISiteAdminXEvents_OnDestroyEventHandler handler = this.m_OnDestroyDelegate; if (handler != null) { handler(); } }

        public void OnDeactivate() { ISiteAdminXEvents_OnDeactivateEventHandler handler = this.m_OnDeactivateDelegate; if (handler != null) { handler(); } }

        /// <summary>
        /// The key code is passed by ref, so a handler that changes it sends the new value back to
        /// the event's caller.
        /// </summary>
        public void OnKeyPress(ref short a) { ISiteAdminXEvents_OnKeyPressEventHandler handler = this.m_OnKeyPressDelegate; if (handler != null) { handler(ref a); } }

        public void OnPaint() { ISiteAdminXEvents_OnPaintEventHandler handler = this.m_OnPaintDelegate; if (handler != null) { handler(); } }

        /// <summary>
        /// Internal, so only code in this assembly can build a sink.
        /// </summary>
        internal ISiteAdminXEvents_SinkHelper()
        {
            // These assignments only repeat the field defaults; a new sink forwards no events
            // until its delegate fields are set.
            this.m_dwCookie = 0;
            this.m_OnActivateDelegate = null;
            this.m_OnClickDelegate = null;
            this.m_OnCreateDelegate = null;
            this.m_OnDblClickDelegate = null;
            this.m_OnDestroyDelegate = null;
            this.m_OnDeactivateDelegate = null;
            this.m_OnKeyPressDelegate = null;
            this.m_OnPaintDelegate = null;
        }
    }

    [ComVisible(false)]
    public delegate void ISiteAdminXEvents_OnActivateEventHandler();

    [ComVisible(false)]
    public delegate void ISiteAdminXEvents_OnClickEventHandler();

    [ComVisible(false)]
    public delegate void ISiteAdminXEvents_OnCreateEventHandler();

    [ComVisible(false)]
    public delegate void ISiteAdminXEvents_OnDblClickEventHandler();

    [ComVisible(false)]
    public delegate void ISiteAdminXEvents_OnDeactivateEventHandler();

    [ComVisible(false)]
    public delegate void ISiteAdminXEvents_OnDestroyEventHandler();

    /// <summary>
    /// Like every delegate here, it is hidden from COM, so only managed code subscribes. Key is
    /// [In][Out], matching the event interface, so edits flow back.
    /// </summary>
    [ComVisible(false)]
    public delegate void ISiteAdminXEvents_OnKeyPressEventHandler([In][Out] ref short Key);

    [ComVisible(false)]
    public delegate void ISiteAdminXEvents_OnPaintEventHandler();

    /// <summary>
    /// Values follow declaration order from zero: afbNone is 0 and afbRaised is 3; reordering
    /// members would change the numbers COM sees.
    /// </summary>
    [Guid("61567198-B8B0-11D4-9D5C-0050DAC7E21E")]
    public enum TxActiveFormBorderStyle
    {
        afbNone,
        afbSingle,
        afbSunken,
        afbRaised
    }

    [Guid("6156719B-B8B0-11D4-9D5C-0050DAC7E21E")]
    public enum TxBiDiMode
    {
        bdLeftToRight,
        bdRightToLeft,
        bdRightToLeftNoAlign,
        bdRightToLeftReadingOnly
    }

    [Guid("6156719A-B8B0-11D4-9D5C-0050DAC7E21E")]
    public enum TxMouseButton
    {
        mbLeft,
        mbRight,
        mbMiddle
    }

    [Guid("61567199-B8B0-11D4-9D5C-0050DAC7E21E")]
    public enum TxPrintScale
    {
        poNone,
        poProportional,
        poPrintToFit
    }

    /// <summary>
    /// Dual interface: callers may use its vtable directly or go through IDispatch using the
    /// dispatch ids.
    /// </summary>
    [Guid("61567192-B8B0-11D4-9D5C-0050DAC7E21E"), ComImport]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface ISiteAdminX { [MethodImpl(MethodImplOptions.InternalCall)] [SpecialName] [DispId(-512)] [return: ComAliasName("stdole.IFontDisp")] [return: MarshalAs(UnmanagedType.Interface)] stdole.IFontDisp get_Font(); [MethodImpl(MethodImplOptions.InternalCall)] [DispId(-512)] [SpecialName] void let_Font([In] [MarshalAs(UnmanagedType.Interface)] [ComAliasName("stdole.IFontDisp")] stdole.IFontDisp Value); [MethodImpl(MethodImplOptions.InternalCall)] [SpecialName] [DispId(-512)] void set_Font([ComAliasName("stdole.IFontDisp")] [In] [MarshalAs(UnmanagedType.Interface)] ref stdole.IFontDisp Value); }

    /// <summary>
    /// A pure dispinterface: events arrive through IDispatch by DispId, not by member position. So
    /// the scrambled order here is harmless, e.g. id 10 always reaches OnKeyPress. PreserveSig
    /// stops the runtime from turning returned HRESULTs into exceptions.
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [Guid("61567194-B8B0-11D4-9D5C-0050DAC7E21E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISiteAdminXEvents { [MethodImpl(MethodImplOptions.InternalCall)] [PreserveSig] [DispId(15)] void OnPaint(); [MethodImpl(MethodImplOptions.InternalCall)] [PreserveSig] [DispId(5)] void OnDestroy(); [DispId(1)] [PreserveSig] [MethodImpl(MethodImplOptions.InternalCall)] void OnActivate(); [DispId(3)] [MethodImpl(MethodImplOptions.InternalCall)] [PreserveSig] void OnCreate(); [DispId(4)] [PreserveSig] [MethodImpl(MethodImplOptions.InternalCall)] void OnDblClick(); [PreserveSig] [MethodImpl(MethodImplOptions.InternalCall)] [DispId(6)] void OnDeactivate(); [DispId(2)] [MethodImpl(MethodImplOptions.InternalCall)] [PreserveSig] void OnClick(); [PreserveSig] [DispId(10)] [MethodImpl(MethodImplOptions.InternalCall)] void OnKeyPress([In][Out] ref short Key); }
}
