namespace AxSITEADMIN {
    
    
    /// <summary>
    /// With ClassInterfaceType.None, COM sees only the ISiteAdminXEvents interface, so the control
    /// calls these methods through it.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxSiteAdminXEventMulticaster : SITEADMIN.ISiteAdminXEvents {
        
        /// <summary>
        /// Every event is raised on this wrapper with it as sender, never on the sink.
        /// </summary>
        private AxSiteAdminX parent;
        
        public AxSiteAdminXEventMulticaster(AxSiteAdminX parent) {
            this.parent = parent;
        }
        
        public virtual void OnActivate() {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnOnActivate(parent, e);
        }
        
        public virtual void OnClick() {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnOnClick(parent, e);
        }
        
        public virtual void OnCreate() {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnOnCreate(parent, e);
        }
        
        public virtual void OnDblClick() {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnOnDblClick(parent, e);
        }
        
        public virtual void OnDestroy() {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnOnDestroy(parent, e);
        }
        
        public virtual void OnDeactivate() {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnOnDeactivate(parent, e);
        }
        
        public virtual void OnKeyPress(ref short key) {
            ISiteAdminXEvents_OnKeyPressEvent e = new ISiteAdminXEvents_OnKeyPressEvent(key);
            this.parent.RaiseOnOnKeyPress(parent, e);
            // Handlers may change e.key, so it is copied back through the ref parameter only after
            // they have all run; that value reaches the control.
            key = e.key;
        }
        
        public virtual void OnPaint() {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnOnPaint(parent, e);
        }
    }
}
