/*
 * A WPF control for choosing a server URL: an editable combo box is filled from ServerUrls, the
 * Return key fires GoCommand, which raises GoSelected, and the configuration handler starts a tool
 * found beside the program. SelectedValue is how the host reads or presets the chosen URL.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using EvdeVel.Common;
using System.IO;

namespace EvdeVel
{
    public partial class MainControl
    {
        #region member variables

        private IList<UrlElement> m_serverUrls;
        /// <summary>
        /// Static, but each constructor replaces it, so it holds the command of the most recently
        /// built control.
        /// </summary>
        public static RoutedCommand GoCommand;

        #endregion

        public MainControl()
        {
            InitializeComponent();

            GoCommand = new RoutedCommand();
            GoCommand.InputGestures.Add(new KeyGesture(Key.Return));
            CommandBindings.Add(new CommandBinding(GoCommand, OnGoButtonClicked));

        }

        public IList<UrlElement> ServerUrls
        {
            get { return m_serverUrls; }
            set
            {
                m_serverUrls = value;
                UpdateContent();
            }
        }

        public void UpdateContent()
        {
            // Items are only appended; entries already in the combo box stay, and a null list adds
            // nothing.
            if (ServerUrls != null)
            {
                foreach (UrlElement server in ServerUrls)
                {
                    m_urlComboBox.Items.Add(server.Url);
                }
            }
        }

        public event EventHandler<EventArgs> GoSelected;

        private void OnGoButtonClicked(object sender, RoutedEventArgs e)
        {
            GoSelected?.Invoke(this, new EventArgs());
        }

        private void OnConfigButtonClicked(object sender, RoutedEventArgs e)
        {
            // The tool is looked up in the program's current directory; if it is missing, the
            // click only logs and returns.
            var configToolPath = Utility.GetCurrentDirectory() + "\\PELROBEXClientConfiguration.exe";
            if (!File.Exists(configToolPath))
            {
                Logger.LogFormat("Cannot locate {0}", configToolPath);
                return;
            }

            var info = new ProcessStartInfo(configToolPath) { UseShellExecute = true };
            Process.Start(info);
        }

        public string SelectedValue
        {
            get
            {
                // Typed text wins over the selected item, so a URL edited by hand is returned even
                // when a list entry is selected.
                if (!string.IsNullOrEmpty(m_urlComboBox.Text))
                    return m_urlComboBox.Text;

                if (m_urlComboBox.SelectedValue != null)
                    return m_urlComboBox.SelectedValue.ToString();

                return string.Empty;
            }
            set { m_urlComboBox.Text = value; }
        }
    }
}
