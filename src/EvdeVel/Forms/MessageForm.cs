/*
 * Shows a message in a modal dialog with a read-only text box and an OK button. The constructor
 * calls InitializeComponent first, because the controls it then sets are created there. The three
 * mouse handlers swap the OK button's background image for hover, leave and mouse-down.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvdeVel.Forms
{
    public partial class MessageForm : BaseForm
    {
        public MessageForm(string message)
        {
            this.InitializeComponent();
            this.Title = EvdeVel.Resources.Strings.Message;
            // Overrides the designer's ShowTitleIcon = true.
            this.ShowTitleIcon = false;
            this.TitleLineColor = Color.Gray;
            // A null or empty message leaves the text box as the designer set it.
            if (!string.IsNullOrEmpty(message))
            {
                this.m_messageTextBox.Text = message;
            }
        }

        public static void Show(string message)
        {
            // Modal: blocks the caller until OK or close, then the form is disposed.
            using (MessageForm form = new MessageForm(message))
            {
                form.ShowDialog();
            }
        }

        private void OnOKButtonMouseHover(object sender, EventArgs e)
        {
            this.m_okButton.BackgroundImage = Resources.Images.MessageFormOKHover;
        }

        private void OnOKButtonMouseLeave(object sender, EventArgs e)
        {
            this.m_okButton.BackgroundImage = Resources.Images.MessageFormOKNormal;
        }

        private void OnOKButtonMouseDown(object sender, MouseEventArgs e)
        {
            this.m_okButton.BackgroundImage = Resources.Images.MessageFormOKHighlight;
        }
    }
}
