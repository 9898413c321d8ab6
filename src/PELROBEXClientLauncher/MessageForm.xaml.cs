/*
 * Shows a modal message box whose title bar has no icon. The static Show overloads build the form
 * with caption, text and optional owner, then block in ShowDialog until the OK button closes it.
 * Once the native window exists, OnSourceInitialized strips the icon through user32 calls.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace PELROBEXClientLauncher
{
    /// <summary>
    /// Interaction logic for MessageForm.xaml
    /// </summary>
    public partial class MessageForm : Window
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_DLGMODALFRAME = 0x00000001;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;
        private const uint WM_SETICON = 0x0080;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(System.IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(System.IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(
            System.IntPtr hwnd, System.IntPtr hwndInsertAfter,
            int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll")]
        static extern System.IntPtr SendMessage(
            System.IntPtr hwnd, uint msg,
            System.IntPtr wParam, System.IntPtr lParam);

        public MessageForm()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle exists only from this point, so RemoveIcon cannot run earlier, for
            // example in the constructor.
            this.RemoveIcon();
        }

        private void OnOKButtonClicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Write-only and goes straight into the label, which exists once the constructor has run
        /// InitializeComponent.
        /// </summary>
        public string Message
        {
            set
            {
                this.m_messageLabel.Text = value;
            }
        }

        public static void Show(string message)
        {
            MessageForm.Show(message, string.Empty, null);
        }

        public static void Show(string message, string caption)
        {
            MessageForm.Show(message, caption, null);
        }

        public static void Show(string message, string caption, Window parent)
        {
            // A null parent leaves the dialog without an owner.
            MessageForm messageForm = new MessageForm
            {
                Title = caption,
                Message = message,
                Owner = parent
            };

            messageForm.ShowDialog();
        }

        private void RemoveIcon()
        {
            // Get Window Handle
            var helper = new WindowInteropHelper(this);
            var hwnd = helper.Handle;

            var extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            // Adding the dialog-modal frame style drops the icon from the caption bar; the OR
            // keeps the other extended styles.
            SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_DLGMODALFRAME);
            // The new style takes effect only when the frame is recalculated; the flags leave
            // size, position and Z order unchanged.
            SetWindowPos(hwnd, System.IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
            // Sending a zero icon handle clears the big icon (wParam 1) here and the small icon
            // (wParam 0) on the next line.
            SendMessage(hwnd, WM_SETICON, new System.IntPtr(1), System.IntPtr.Zero);
            SendMessage(hwnd, WM_SETICON, System.IntPtr.Zero, System.IntPtr.Zero);
        }
    }
}
