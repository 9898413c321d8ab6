/*
 * Hosts an ActiveX loader control in a dialog that copies the spider's parameters onto the
 * control, starts it once the form is shown, and closes itself when the control reports ready. The
 * caller reads DeploymentPath after the dialog returns OK, because the path is taken from the
 * control just before closing.
 */
using EvdeVel.Common;
using AxSPIDERLib;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace EvdeVel.Spider
{
    public class LegacySpiderForm : Form
    {
        private const int WM_INITDIALOG = 0x0110;

        public LegacySpiderForm(LegacySpider spider)
        {
            // Must run first: it creates m_legacyLoader, which InitLegacyLoader then configures
            // and subscribes to.
            InitializeComponent();
            InitLegacyLoader(spider.Parameters);
        }

        /// <summary>
        /// Null until the loader's ready event fires; afterwards it holds the control's
        /// DeploymentLocation.
        /// </summary>
        public string DeploymentPath
        {
            get; set;
        }

        private void InitLegacyLoader(SpiderParameters spiderParameters)
        {
            m_legacyLoader.IsolatedDeployment = true;
            m_legacyLoader.TdRootURL = spiderParameters.TDRootURL;
            m_legacyLoader.SetupFile = spiderParameters.SetupFile;
            m_legacyLoader.SetupExtFile = spiderParameters.SetupExtFile;
            m_legacyLoader.PluginExtFiles = spiderParameters.PluginExtFiles;
            m_legacyLoader.AdditionalParams = spiderParameters.AdditionalParams;
            m_legacyLoader.DomainName = spiderParameters.DomainName;
            m_legacyLoader.DomainPassword = spiderParameters.DomainPassword;

            m_legacyLoader.OnReady += OnLegacyLoaderReady;
        }

        private void OnLegacyLoaderReady(object sender, EventArgs e)
        {
            // Unsubscribes so a repeated ready event cannot reset the path or close the form
            // again.
            m_legacyLoader.OnReady -= OnLegacyLoaderReady;
            DeploymentPath = m_legacyLoader.DeploymentLocation;
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void OnFormShown(object sender, EventArgs e)
        {
            // Sends WM_INITDIALOG to the control's window after the form is first displayed; the
            // form gives the control no other start signal.
            NativeMethods.SendMessage(m_legacyLoader.Handle, WM_INITDIALOG, IntPtr.Zero, IntPtr.Zero);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_legacyLoader = new AxSPIDERLib.AxLoader();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_legacyLoader)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_legacyLoader);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(908, 222);
            this.panel1.TabIndex = 0;
            // 
            // m_legacyLoader
            // 
            this.m_legacyLoader.Enabled = true;
            this.m_legacyLoader.Location = new System.Drawing.Point(113, 65);
            this.m_legacyLoader.Name = "m_legacyLoader";
            this.m_legacyLoader.Size = new System.Drawing.Size(512, 69);
            this.m_legacyLoader.TabIndex = 0;
            // 
            // LegacySpiderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(908, 222);
            this.Controls.Add(this.panel1);
            this.Name = "LegacySpiderForm";
            this.Text = "LegacySpiderForm";
            this.Shown += new System.EventHandler(this.OnFormShown);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_legacyLoader)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        private IContainer components;
        private Panel panel1;
        private AxLoader m_legacyLoader;
    }
}
