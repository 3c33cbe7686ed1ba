/*
 * Hosts an ActiveX control in Windows Forms through AxHost and exposes its two properties and its
 * methods as managed members that forward to the control's dispatch interface. AxHost calls
 * AttachInterfaces to fetch the control object into the ocx field. It calls CreateSink and
 * DetachSink to connect and disconnect an event multicaster through a connection point. Every
 * forwarding member checks ocx first and throws InvalidActiveXStateException while it is null, so
 * callers must wait until the underlying control has been created.
 */
namespace AxInstrumentEditorControlEDITMGRLib
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    

    [ClsidAttribute("{2b9595fb-148d-4cad-b64d-bb401fc399ff}"), DesignTimeVisible(true)]
    public class AxInstrumentEditorControlEditMgr : AxHost
    {

        /// <summary>
        /// Set only by AttachInterfaces. It stays null before that runs, or if the cast there
        /// fails.
        /// </summary>
        private InstrumentEditorControlEDITMGRLib._DInstrumentEditorControlEditMgr ocx;

        private AxInstrumentEditorControlEditMgrEventMulticaster eventMulticaster;
        /// <summary>
        /// Handle from advising the multicaster on the control's event interface. DetachSink uses
        /// it to disconnect.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;
            
        /// <summary>
        /// The class id passed to AxHost matches the ClsidAttribute value, so the designer and the
        /// runtime create the same COM class.
        /// </summary>
        public AxInstrumentEditorControlEditMgr() : 
                base("2b9595fb-148d-4cad-b64d-bb401fc399ff")
        {
            // Registers the AboutBox method as the handler AxHost uses when it is asked to show
            // the control's about box.
            this.SetAboutBoxDelegate(new AboutBoxDelegate(this.AboutBox));
        }


        /// <summary>
        /// Hidden keeps the designer from writing this property into generated initialization code,
        /// where it would be set before the control exists and throw.
        /// </summary>
        [DispId(1), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string Method
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Method", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Method;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Method", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.Method = value;
            }
        }
        [DispId(2), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool Modified
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Modified", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Modified;
            }
            set
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Modified", AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.Modified = value;
            }
        }
        public virtual void AboutBox()
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("AboutBox", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.AboutBox();
        }
        /// <summary>
        /// The options string and the returned flag are passed through unchanged, so their meaning
        /// is defined by the control itself.
        /// </summary>
        public virtual bool Initialize(string options)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("Initialize", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.Initialize(options);
        }
        public virtual void NewMethod()
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("NewMethod", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.NewMethod();
        }
        public virtual bool Show(string method)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("Show", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.Show(method);
        }
        public virtual void ShowHelp()
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("ShowHelp", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.ShowHelp();
        }
        /// <summary>
        /// Creates a multicaster with this wrapper as its parent and advises it on the events
        /// interface. If that fails, the exception is caught and no sink is attached, which leaves
        /// cookie unset.
        /// </summary>
        protected override void CreateSink() 
        {
            try
            {
                eventMulticaster = new AxInstrumentEditorControlEditMgrEventMulticaster(this);
                cookie = new AxHost.ConnectionPointCookie(ocx, eventMulticaster, typeof(InstrumentEditorControlEDITMGRLib._DInstrumentEditorControlEditMgrEvents));
            }
            catch(Exception) 
            {
            }
        }
        protected override void DetachSink()
        {
            try
            {
                // If CreateSink did not attach a sink, cookie is null here, and the resulting
                // exception is caught by the same handler.
                cookie.Disconnect();
            }
            catch(Exception) 
            {
            }
        }
        protected override void AttachInterfaces() 
        {
            try 
            {
                // If GetOcx does not return the expected interface, the cast throws, ocx stays
                // null, and every forwarding member then throws InvalidActiveXStateException.
                ocx = (InstrumentEditorControlEDITMGRLib._DInstrumentEditorControlEditMgr)GetOcx();
            }
            catch(Exception) 
            {
            }
        }
    }

    /// <summary>
    ///The multicaster class is what actually gets called when an event is fired on the .NET object
    ///The multicaster class will then actually fire the managed event on the managed object.
    ///This is done to prevent leaking implementation.
    ///</summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxInstrumentEditorControlEditMgrEventMulticaster : 
        InstrumentEditorControlEDITMGRLib._DInstrumentEditorControlEditMgrEvents
    {
        /// <summary>
        /// Back-reference to the wrapper that created this sink, supplied by CreateSink.
        /// </summary>
        private AxInstrumentEditorControlEditMgr parent;

        public AxInstrumentEditorControlEditMgrEventMulticaster(AxInstrumentEditorControlEditMgr parent) 
        {
            this.parent = parent;
        }
    }
}
