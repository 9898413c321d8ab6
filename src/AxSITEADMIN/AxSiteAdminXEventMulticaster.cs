/*
 * Forwards event calls that arrive through the SITEADMIN.ISiteAdminXEvents interface to the
 * AxSiteAdminX given at construction, by calling its matching RaiseOn method with that instance as
 * the sender. Events without data pass a new EventArgs.
 */
namespace AxSITEADMIN {
    
    
    /// <summary>
    /// With ClassInterfaceType.None, no class interface is generated, so COM sees only the
    /// implemented event interface.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxSiteAdminXEventMulticaster : SITEADMIN.ISiteAdminXEvents {
        
        /// <summary>
        /// Set once by the constructor and used by every handler, so a null parent fails on the
        /// first event.
        /// </summary>
        private AxSiteAdminX parent;
        
        public AxSiteAdminXEventMulticaster(AxSiteAdminX parent) {
            this.parent = parent;
        }
        
        public virtual void OnActivate() {
            this.parent.RaiseOnOnActivate(parent, new System.EventArgs());
        }
        
        public virtual void OnClick() {
            this.parent.RaiseOnOnClick(parent, new System.EventArgs());
        }
        
        public virtual void OnCreate() {
            this.parent.RaiseOnOnCreate(parent, new System.EventArgs());
        }
        
        public virtual void OnDblClick() {
            this.parent.RaiseOnOnDblClick(parent, new System.EventArgs());
        }
        
        public virtual void OnDestroy() {
            this.parent.RaiseOnOnDestroy(parent, new System.EventArgs());
        }
        
        public virtual void OnDeactivate() {
            this.parent.RaiseOnOnDeactivate(parent, new System.EventArgs());
        }
        
        public virtual void OnKeyPress(ref short key) {
            ISiteAdminXEvents_OnKeyPressEvent e = new ISiteAdminXEvents_OnKeyPressEvent(key);
            this.parent.RaiseOnOnKeyPress(parent, e);
            // Writing e.key back through the ref parameter returns any key a handler changed to
            // the caller.
            key = e.key;
        }
        
        public virtual void OnPaint() {
            this.parent.RaiseOnOnPaint(parent, new System.EventArgs());
        }
    }
}
