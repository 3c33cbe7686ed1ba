/*
 * Exposes a COM edit-manager component to .NET as a dispatch-only interface, a creatable class
 * whose extern members the runtime forwards to the COM object by DispId, and an event side. The
 * event interface and its managed counterpart declare no members. The event provider locates the
 * container's connection point and keeps a list for sink helpers, each of which carries a cookie
 * field that starts at zero. The provider's constructor only stores the container, so Init must
 * run before the connection point and helper list are non-null.
 */
namespace InstrumentEditorControlEDITMGRLib
{

    /// <summary>
    /// FHidden keeps the helper out of type browsers, and ClassInterfaceType.None means it exposes
    /// no class interface of its own, only the event interface it implements. That interface has no
    /// members, so the helper has nothing to forward.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeLibType(global::System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [global::System.Runtime.InteropServices.ClassInterface(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class _DInstrumentEditorControlEditMgrEvents_SinkHelper : _DInstrumentEditorControlEditMgrEvents
    {
        /// <summary>
        /// This field is public and writable; the constructor sets it to zero.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Being internal, this constructor lets only this assembly create helpers.
        /// </summary>
        internal _DInstrumentEditorControlEditMgrEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
        }
    }

    // Event provider for Event Interface InstrumentEditorControlEDITMGRLib._DInstrumentEditorControlEditMgrEvents
    // Implements Connection Point Container pattern or standard eventing for native event (COM) interfaces.
    internal sealed partial class _DInstrumentEditorControlEditMgrEvents_EventProvider : _DInstrumentEditorControlEditMgrEvents_Event, global::System.IDisposable
    {

        /// <summary>
        /// This is set from the constructor argument and is the only source Init uses to find the
        /// connection point.
        /// </summary>
        private global::System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// This list stays null until Init creates it.
        /// </summary>
        private global::System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// This stays null until Init succeeds; if the lookup fails, it is not assigned.
        /// </summary>
        private global::System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Init depends on the constructor having stored a container. It looks up the connection
        /// point first and creates the helper list only afterwards, so a lookup that throws leaves
        /// both fields null.
        /// </summary>
        private void Init()
        {
            global::System.Runtime.InteropServices.ComTypes.IConnectionPoint pCP = null;
            //Find the ConnectionPoint for the default interface we want to handle
            global::System.Guid g = new global::System.Guid(new byte[] { 0xA9, 0x5A, 0x71, 0x12, 0xB4, 0x42, 0x8C, 0x4D, 0x88, 0xC4, 0x01, 0xAB, 0x73, 0xBB, 0x55, 0xBE });
            // FindConnectionPoint takes the interface ID by ref. A failing HRESULT, such as one
            // for an unsupported ID, surfaces as a COMException here.
            m_ConnectionPointContainer.FindConnectionPoint(ref g, out pCP);
            m_ConnectionPoint = (global::System.Runtime.InteropServices.ComTypes.IConnectionPoint)pCP;
            m_aEventSinkHelpers = new global::System.Collections.ArrayList();
        }

        /// <summary>
        /// The cast throws InvalidCastException if pContainer does not expose
        /// IConnectionPointContainer. A null argument passes the cast and is stored, so Init would
        /// then fail with a NullReferenceException.
        /// </summary>
        public _DInstrumentEditorControlEditMgrEvents_EventProvider(object pContainer)
        {
            m_ConnectionPointContainer = (global::System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)pContainer;
        }

        public void Dispose()
        {
            // Reflection fetches object's non-public Finalize. Invoke dispatches virtually, so
            // this runs whatever Finalize override this instance has.
            typeof(object).GetMethod("Finalize", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            // Suppressing finalization afterwards stops the garbage collector from running
            // Finalize a second time.
            global::System.GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// ComImport with this Guid makes instantiation create the COM object registered under that
    /// class ID. ComSourceInterfaces lists the source interfaces as a null-separated string ending
    /// in a double null.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
        [global::System.Runtime.InteropServices.ClassInterface(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
        [global::System.Runtime.InteropServices.TypeLibType(global::System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate | global::System.Runtime.InteropServices.TypeLibTypeFlags.FControl)]
        [global::System.Runtime.InteropServices.ComSourceInterfaces("InstrumentEditorControlEDITMGRLib._DInstrumentEditorControlEditMgrEvents\0\0")]
        [global::System.Runtime.InteropServices.Guid("2B9595FB-148D-4CAD-B64D-BB401FC399FF")]
        public class InstrumentEditorControlEditMgrClass : _DInstrumentEditorControlEditMgr, InstrumentEditorControlEditMgr, _DInstrumentEditorControlEditMgrEvents_Event
    {
        /// <summary>
        /// Reads and writes of this property go to the COM object's DispId 1, with the string
        /// marshaled as a BSTR in both directions.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1)]
        public virtual extern string Method
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Modified maps to DispId 2 and carries no explicit marshaling attribute.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(2)]
        public virtual extern bool Modified
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// DispId -552 is the standard ActiveX DISPID_ABOUTBOX, so hosts can invoke the component's
        /// about box without knowing this interface.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(-552)]
        public virtual extern void AboutBox();

        /// <summary>
        /// NewMethod maps to DispId 3 and takes no arguments.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(3)]
        public virtual extern void NewMethod();

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(4)]
        public virtual extern void ShowHelp();

        /// <summary>
        /// PreserveSig returns the native result as is instead of turning a failing HRESULT into an
        /// exception. The options string is passed as a BSTR.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(5)]
        public virtual extern bool Initialize([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string options);

        /// <summary>
        /// The parameter named Method is a separate argument to DispId 6 and does not touch the
        /// Method property at DispId 1.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(6)]
        public virtual extern bool Show([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Method);
    }

    // Default Interface for InstrumentEditorControlEDITMGRLib.InstrumentEditorControlEditMgr
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.TypeLibType(global::System.Runtime.InteropServices.TypeLibTypeFlags.FHidden | global::System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [global::System.Runtime.InteropServices.Guid("7990F63C-D5AF-4F13-94C9-A46B1EDB4F68")]
    public interface _DInstrumentEditorControlEditMgr
    {
        /// <summary>
        /// The interface is IDispatch-only, so every call goes through dispatch by these DispIds,
        /// and they must match the COM object's numbering.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1)]
        string Method
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// DispId 2 must match the class member of the same name, since both reach the same
        /// dispatch slot.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(2)]
        bool Modified { get; set; }

        /// <summary>
        /// The interface repeats the class's DispId -552 so that calls made through either type
        /// reach the same member.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(-552)]
        void AboutBox();

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(3)]
        void NewMethod();

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(4)]
        void ShowHelp();

        /// <summary>
        /// The interface's Initialize carries the same PreserveSig and BStr marshaling as the class
        /// member, so callers get the same result through either.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(5)]
        bool Initialize([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string options);

        /// <summary>
        /// Show has the same signature and DispId here as on the class, which keeps calls through
        /// the interface and through the class consistent.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(6)]
        bool Show([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Method);
    }

    // Event Interface for InstrumentEditorControlEDITMGRLib.InstrumentEditorControlEditMgr
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.TypeLibType(global::System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [global::System.Runtime.InteropServices.Guid("12715AA9-42B4-4D8C-88C4-01AB73BB55BE")]
    public interface _DInstrumentEditorControlEditMgrEvents
    {
    }

    // Managed events of _DInstrumentEditorControlEditMgrEvents, served by its event provider.
    [global::System.Runtime.InteropServices.ComEventInterface(typeof(_DInstrumentEditorControlEditMgrEvents), typeof(_DInstrumentEditorControlEditMgrEvents_EventProvider))]
    [global::System.Runtime.InteropServices.TypeLibType(global::System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public interface _DInstrumentEditorControlEditMgrEvents_Event
    {
    }

    // CoClass Interface for InstrumentEditorControlEDITMGRLib.InstrumentEditorControlEditMgr
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.CoClass(typeof(InstrumentEditorControlEditMgrClass))]
    [global::System.Runtime.InteropServices.Guid("7990F63C-D5AF-4F13-94C9-A46B1EDB4F68")]
    public interface InstrumentEditorControlEditMgr : _DInstrumentEditorControlEditMgr, _DInstrumentEditorControlEditMgrEvents_Event
    {
    }
}
