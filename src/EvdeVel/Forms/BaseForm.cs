/*
 * Gives borderless windows a custom title bar in place of the system caption, made of an icon,
 * title text, and minimize and close picture boxes. Mouse down, move and up on the header panel,
 * icon, title text panel and label all route to one drag start, update and stop trio that shares
 * three fields. A move relocates the window only between a start and a stop. Setter-only
 * properties toggle the header parts, the close button sets a Cancel result, and on Shown the
 * buttons are pinned to the header's right edge.
 */
using EvdeVel.Resources;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvdeVel.Forms
{
    public partial class BaseForm : Form
    {
        /// <summary>
        /// Set by a mouse down and cleared by a mouse up on the header controls; while false,
        /// OnFormDragging ignores mouse moves.
        /// </summary>
        private bool m_isDragging;

        /// <summary>
        /// Screen cursor position captured at drag start, from which each move measures how far the
        /// cursor has travelled.
        /// </summary>
        private Point m_dragCursorPoint;

        /// <summary>
        /// Window location at drag start; each move sets the location to this plus the cursor
        /// travel, keeping the grab point under the cursor.
        /// </summary>
        private Point m_dragFromPoint;

        // Constructors
        public BaseForm()
        {
            InitializeComponent();
            // Minimize starts hidden; ShowMinimizeButton or MessageFormStyle set to false shows it
            // again.
            m_minimizeButtonPictureBox.Visible = false;
            m_titlePanel.BackColor = ColorTranslator.FromHtml("#0073E7");
        }

        // Methods
        protected void OnFormDragging()
        {
            if (m_isDragging)
            {
                // Uses screen coordinates from Cursor.Position, so the result does not depend on
                // which child raised the event. Example: cursor start (500,300), form start
                // (400,250), cursor now (530,310) gives travel (30,10) and a new location of
                // (430,260).
                Point location = Point.Subtract(Cursor.Position, new Size(m_dragCursorPoint));
                Location = Point.Add(m_dragFromPoint, new Size(location));
            }
        }

        // Properties
        public string Title
        {
            set
            {
                m_titleLabel.Text = value;
            }
        }

        public Color TitleLineColor
        {
            set
            {
                m_linePanel.BackColor = value;
            }
        }

        public bool MessageFormStyle
        {
            set
            {
                // True hides all three header parts; false shows all three, including the minimize
                // button the constructor hid.
                ShowTitleIcon = !value;
                ShowMinimizeButton = !value;
                ShowCloseButton = !value;
            }
        }

        public bool ShowTitleIcon
        {
            get
            {
                return m_iconImagePanel.Visible;
            }
            set
            {
                m_iconImagePanel.Visible = value;

                // With the icon at X 0 and 39 wide, visible puts the title text at X 39 and hidden
                // puts it at X 0.
                int nX = 0;
                if (value)
                {
                    nX = m_iconImagePanel.Location.X + m_iconImagePanel.Width;
                }
                else
                {
                    nX = m_iconImagePanel.Location.X;
                }
                m_titleTextPanel.Location = new Point(nX, m_titleTextPanel.Location.Y);
            }
        }

        public bool ShowCloseButton
        {
            set
            {
                m_closeButtonPictureBox.Visible = value;
            }
        }

        public bool ShowMinimizeButton
        {
            set
            {
                m_minimizeButtonPictureBox.Visible = value;
            }
        }

        protected void OnFormDragStart()
        {
            m_isDragging = true;
            // Both points are captured together, so the first move after a press yields zero
            // travel and the window does not jump.
            m_dragCursorPoint = Cursor.Position;
            m_dragFromPoint = Location;
        }

        protected void OnFormDragStop()
        {
            m_isDragging = false;
        }

        protected virtual void OnXButtonClicked(object sender, EventArgs e)
        {
            // Set before Close so a caller of ShowDialog receives Cancel; virtual so subclasses
            // can replace the close behaviour.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected void OnMinimize(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
        }

        // Event handlers
        private void OnTopPanelMouseUp(object sender, MouseEventArgs e)
        {
            OnFormDragStop();
        }
        private void OnTopPanelMouseDown(object sender, MouseEventArgs e)
        {
            OnFormDragStart();
        }
        private void OnTopPanelMouseMove(object sender, MouseEventArgs e)
        {
            OnFormDragging();
        }
        private void OnIconImagePanelMouseDown(object sender, MouseEventArgs e)
        {
            OnFormDragStart();
        }

        private void OnIconImagePanelMouseUp(object sender, MouseEventArgs e)
        {
            OnFormDragStop();
        }

        private void OnIconImagePanelMouseMove(object sender, MouseEventArgs e)
        {
            OnFormDragging();
        }

        private void OnTitleLabelMouseDown(object sender, MouseEventArgs e)
        {
            OnFormDragStart();
        }

        private void OnTitleLabelMouseUp(object sender, MouseEventArgs e)
        {
            OnFormDragStop();
        }

        private void OnTitleLabelMouseMove(object sender, MouseEventArgs e)
        {
            OnFormDragging();
        }

        private void OnTitleTextPanelMouseDown(object sender, MouseEventArgs e)
        {
            OnFormDragStart();
        }

        private void OnTitleTextPanelMouseUp(object sender, MouseEventArgs e)
        {
            OnFormDragStop();
        }

        private void OnTitleTextPanelMouseMove(object sender, MouseEventArgs e)
        {
            OnFormDragging();
        }

        private void OnCloseButtonMouseDown(object sender, MouseEventArgs e)
        {
            // No mouse-up handler restores the image, so the pressed image stays until the cursor
            // leaves the button.
            m_closeButtonPictureBox.BackgroundImage = Images.CloseHighlight;
        }

        private void OnCloseButtonMouseHover(object sender, EventArgs e)
        {
            m_closeButtonPictureBox.BackgroundImage = Images.CloseHover;
        }

        private void OnCloseButtonMouseLeave(object sender, EventArgs e)
        {
            m_closeButtonPictureBox.BackgroundImage = Images.CloseNormal;
        }

        private void OnMinimizeButtonMouseDown(object sender, MouseEventArgs e)
        {
            m_minimizeButtonPictureBox.BackgroundImage = Images.MinimizeHighlight;
        }

        private void OnMinimizeButtonMouseHover(object sender, EventArgs e)
        {
            m_minimizeButtonPictureBox.BackgroundImage = Images.MinimizeHover;
        }

        private void OnMinimizeButtonMouseLeave(object sender, EventArgs e)
        {
            m_minimizeButtonPictureBox.BackgroundImage = Images.MinimizeNormal;
        }

        private void OnFormShown(object sender, EventArgs e)
        {
            // Right-aligns close, with minimize just left of it. Example: header at X 0 and 553
            // wide, buttons 39 wide: close goes to 514 and minimize to 475.
            int x = m_titlePanel.Location.X + m_titlePanel.Width - m_closeButtonPictureBox.Width;
            int y = m_closeButtonPictureBox.Location.Y;
            m_closeButtonPictureBox.Location = new Point(x,y);
            m_minimizeButtonPictureBox.Location = new Point(x - m_closeButtonPictureBox.Width, y);
        }
    }
}
