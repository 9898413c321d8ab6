// Stand-in for AxSPIDERLib.AxLoader, the client loader ActiveX that LegacySpiderForm hosts. The
// real control downloads and registers the client; this one only makes the deployment folder
// for the server it was given, once it is shown, and reports ready.
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace AxSPIDERLib
{
    public class AxLoader : Control, ISupportInitialize
    {
        private bool m_started;

        public bool IsolatedDeployment { get; set; }
        public string TdRootURL { get; set; }
        public string SetupFile { get; set; }
        public string SetupExtFile { get; set; }
        public string PluginExtFiles { get; set; }
        public string AdditionalParams { get; set; }
        public string DomainName { get; set; }
        public string DomainPassword { get; set; }

        /// <summary>
        /// The folder the client was deployed to; set when OnReady is raised.
        /// </summary>
        public string DeploymentLocation { get; private set; }

        public event EventHandler OnReady;

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible && !m_started)
            {
                m_started = true;
                BeginInvoke(new MethodInvoker(Deploy));
            }
        }

        /// <summary>
        /// One folder per server, named after its host and port, under the user's local
        /// application data.
        /// </summary>
        private void Deploy()
        {
            Uri server = new Uri(TdRootURL);
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "PELROBEX", "client", server.Host + "_" + server.Port);
            Directory.CreateDirectory(folder);
            DeploymentLocation = folder;
            OnReady?.Invoke(this, EventArgs.Empty);
        }
    }
}
