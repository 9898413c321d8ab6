/*
 * A Windows Forms panel that paints its own border: one straight line per side, each side with its
 * own width, all in one color. OnPaint builds four pens from the stored widths and draws a line
 * for each side whose width is not zero. It places those lines along the edges of the area being
 * repainted, then disposes the pens. BorderWidth sets all four sides at once, and the per-side
 * properties can then change single sides.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;



namespace EvdeVel.Forms
{
    public class CustomPanel : Panel
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Transparent by default, so no border is visible until BorderColor is set.
        /// </summary>
        Color m_borderColor = Color.Transparent;

        int m_borderWidth = 1;
        int m_leftBorderWidth = 1;
        int m_rightBorderWidth = 1;
        int m_topBorderWidth = 1;
        int m_bottomBorderWidth = 1;

        public CustomPanel()
        {
            // UserPaint makes the control paint itself, so OnPaint draws the border on every
            // repaint.
            SetStyle(ControlStyles.UserPaint, true);
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Pens are created on every paint with the current widths, so changes show on the next
            // repaint; they are disposed at the end of it.
            Pen l = new Pen(m_borderColor, m_leftBorderWidth);
            Pen r = new Pen(m_borderColor, m_rightBorderWidth);
            Pen t = new Pen(m_borderColor, m_topBorderWidth);
            Pen b = new Pen(m_borderColor, m_bottomBorderWidth);

            // A side with width zero is skipped, because a GDI+ pen of width zero still draws a
            // line one pixel wide.
            if (m_leftBorderWidth != 0)
            {
                // The edges come from e.ClipRectangle, the area being repainted. This matches the
                // whole panel only when the whole panel is repainted.
                e.Graphics.DrawLine(
                    l,
                    new Point(e.ClipRectangle.Left, e.ClipRectangle.Top),
                    new Point(e.ClipRectangle.Left, e.ClipRectangle.Bottom));
            }

            if (m_topBorderWidth != 0)
            {
                e.Graphics.DrawLine(
                    t,
                    new Point(e.ClipRectangle.Left, e.ClipRectangle.Top),
                    new Point(e.ClipRectangle.Right, e.ClipRectangle.Top));
            }

            if (m_rightBorderWidth != 0)
            {
                // Right is exclusive, so the last visible column is Right - 1. For example, with
                // Left 0 and a width of 100, Right is 100 and the line is drawn at x = 99. Bottom
                // is handled the same way.
                e.Graphics.DrawLine(
                    r,
                    new Point(e.ClipRectangle.Right - 1, e.ClipRectangle.Top),
                    new Point(e.ClipRectangle.Right - 1, e.ClipRectangle.Bottom));
            }

            if (m_bottomBorderWidth != 0)
            {
                e.Graphics.DrawLine(
                    b,
                    new Point(e.ClipRectangle.Left, e.ClipRectangle.Bottom - 1),
                    new Point(e.ClipRectangle.Right, e.ClipRectangle.Bottom - 1));
            }

            l.Dispose();
            r.Dispose();
            t.Dispose();
            b.Dispose();
        }

        public Color BorderColor
        {
            get { return m_borderColor; }
            set { m_borderColor = value; }
        }

        public int BorderWidth
        {
            get { return m_borderWidth; }
            set
            {
                // Chained assignment gives all four sides the same value: BorderWidth = 3 makes
                // every side 3. Setting a single side later does not update m_borderWidth, so this
                // getter can differ from the sides.
                LeftBorderWidth = TopBorderWidth = RightBorderWidth = BottomBorderWidth = m_borderWidth = value;
            }
        }

        public int LeftBorderWidth
        {
            get { return m_leftBorderWidth; }
            set { m_leftBorderWidth = value; }
        }

        public int TopBorderWidth
        {
            get { return m_topBorderWidth; }
            set { m_topBorderWidth = value; }
        }

        public int RightBorderWidth
        {
            get { return m_rightBorderWidth; }
            set { m_rightBorderWidth = value; }
        }

        public int BottomBorderWidth
        {
            get { return m_bottomBorderWidth; }
            set { m_bottomBorderWidth = value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomPanel));
            this.SuspendLayout();
            // 
            // CustomPanel
            // 
            this.ResumeLayout(false);
        }
    }
}
