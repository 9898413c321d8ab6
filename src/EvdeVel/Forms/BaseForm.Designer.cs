#pragma warning disable 1591

namespace EvdeVel.Forms
{
    partial class BaseForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel m_titleTextPanel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
        protected void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseForm));
            this.m_iconImagePanel = new System.Windows.Forms.Panel();
            this.m_titleLabel = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.m_formPanel = new System.Windows.Forms.Panel();
            this.m_minimizeButtonPictureBox = new System.Windows.Forms.PictureBox();
            this.m_linePanel = new System.Windows.Forms.Panel();
            this.m_bodyPanel = new System.Windows.Forms.Panel();
            this.m_titlePanel = new EvdeVel.Forms.CustomPanel();
            this.m_closeButtonPictureBox = new System.Windows.Forms.PictureBox();
            this.m_titleTextPanel = new System.Windows.Forms.Panel();
            this.m_formPanel.SuspendLayout();
            this.m_titlePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_minimizeButtonPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_closeButtonPictureBox)).BeginInit();
            this.m_titleTextPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_iconImagePanel
            // 
            this.m_iconImagePanel.BackColor = System.Drawing.Color.White;
            this.m_iconImagePanel.BackgroundImage = EvdeVel.Properties.Resources.DialogPELROBEXLogo;
            this.m_iconImagePanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_iconImagePanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_iconImagePanel.Location = new System.Drawing.Point(0, 0);
            this.m_iconImagePanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_iconImagePanel.Name = "m_iconImagePanel";
            this.m_iconImagePanel.Size = new System.Drawing.Size(39, 39);
            this.m_iconImagePanel.TabIndex = 0;
            this.m_iconImagePanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnIconImagePanelMouseDown);
            this.m_iconImagePanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnIconImagePanelMouseMove);
            this.m_iconImagePanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnIconImagePanelMouseUp);
            // 
            // m_titleLabel
            // 
            this.m_titleLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_titleLabel.Font = new System.Drawing.Font("Arial", 13.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_titleLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.m_titleLabel.Location = new System.Drawing.Point(0, 0);
            this.m_titleLabel.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.m_titleLabel.Name = "m_titleLabel";
            this.m_titleLabel.Size = new System.Drawing.Size(514, 39);
            this.m_titleLabel.TabIndex = 1;
            this.m_titleLabel.Text = "PELROBEX Client Launcher 4.2";
            this.m_titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_titleLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTitleLabelMouseDown);
            this.m_titleLabel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnTitleLabelMouseMove);
            this.m_titleLabel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnTitleLabelMouseUp);
            // 
            // m_formPanel
            // 
            this.m_formPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_formPanel.Controls.Add(this.m_linePanel);
            this.m_formPanel.Controls.Add(this.m_bodyPanel);
            this.m_formPanel.Controls.Add(this.m_titlePanel);
            this.m_formPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_formPanel.Location = new System.Drawing.Point(0, 0);
            this.m_formPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_formPanel.Name = "m_formPanel";
            this.m_formPanel.Size = new System.Drawing.Size(555, 182);
            this.m_formPanel.TabIndex = 10;
            // 
            // m_minimizeButtonPictureBox
            // 
            this.m_minimizeButtonPictureBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_minimizeButtonPictureBox.BackgroundImage")));
            this.m_minimizeButtonPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_minimizeButtonPictureBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_minimizeButtonPictureBox.Location = new System.Drawing.Point(475, 0);
            this.m_minimizeButtonPictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.m_minimizeButtonPictureBox.Name = "m_minimizeButtonPictureBox";
            this.m_minimizeButtonPictureBox.Size = new System.Drawing.Size(39, 39);
            this.m_minimizeButtonPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.m_minimizeButtonPictureBox.TabIndex = 2;
            this.m_minimizeButtonPictureBox.TabStop = false;
            this.toolTip1.SetToolTip(this.m_minimizeButtonPictureBox, "Minimize");
            this.m_minimizeButtonPictureBox.Click += new System.EventHandler(this.OnMinimize);
            this.m_minimizeButtonPictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMinimizeButtonMouseDown);
            this.m_minimizeButtonPictureBox.MouseLeave += new System.EventHandler(this.OnMinimizeButtonMouseLeave);
            this.m_minimizeButtonPictureBox.MouseHover += new System.EventHandler(this.OnMinimizeButtonMouseHover);
            // 
            // m_linePanel
            // 
            this.m_linePanel.BackColor = System.Drawing.SystemColors.ControlText;
            this.m_linePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_linePanel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.m_linePanel.Location = new System.Drawing.Point(0, 39);
            this.m_linePanel.Margin = new System.Windows.Forms.Padding(4);
            this.m_linePanel.Name = "m_linePanel";
            this.m_linePanel.Size = new System.Drawing.Size(553, 1);
            this.m_linePanel.TabIndex = 0;
            // 
            // m_bodyPanel
            // 
            this.m_bodyPanel.BackColor = System.Drawing.Color.White;
            this.m_bodyPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_bodyPanel.Location = new System.Drawing.Point(0, 39);
            this.m_bodyPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_bodyPanel.Name = "m_bodyPanel";
            this.m_bodyPanel.Size = new System.Drawing.Size(553, 141);
            this.m_bodyPanel.TabIndex = 1;
            // 
            // m_titlePanel
            // 
            this.m_titlePanel.BackColor = System.Drawing.Color.White;
            this.m_titlePanel.BorderColor = System.Drawing.Color.Black;
            this.m_titlePanel.BorderWidth = 0;
            this.m_titlePanel.BottomBorderWidth = 1;
            this.m_titlePanel.Controls.Add(this.m_minimizeButtonPictureBox);
            this.m_titlePanel.Controls.Add(this.m_closeButtonPictureBox);
            this.m_titlePanel.Controls.Add(this.m_titleTextPanel);
            this.m_titlePanel.Controls.Add(this.m_iconImagePanel);
            this.m_titlePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_titlePanel.LeftBorderWidth = 0;
            this.m_titlePanel.Location = new System.Drawing.Point(0, 0);
            this.m_titlePanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_titlePanel.Name = "m_titlePanel";
            this.m_titlePanel.RightBorderWidth = 0;
            this.m_titlePanel.Size = new System.Drawing.Size(553, 39);
            this.m_titlePanel.TabIndex = 7;
            this.m_titlePanel.TopBorderWidth = 0;
            this.m_titlePanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTopPanelMouseDown);
            this.m_titlePanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnTopPanelMouseMove);
            this.m_titlePanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnTopPanelMouseUp);
            // 
            // m_closeButtonPictureBox
            // 
            this.m_closeButtonPictureBox.BackgroundImage = global::EvdeVel.Properties.Resources.CloseNormal;
            this.m_closeButtonPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_closeButtonPictureBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_closeButtonPictureBox.Location = new System.Drawing.Point(514, 0);
            this.m_closeButtonPictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.m_closeButtonPictureBox.Name = "m_closeButtonPictureBox";
            this.m_closeButtonPictureBox.Size = new System.Drawing.Size(39, 39);
            this.m_closeButtonPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.m_closeButtonPictureBox.TabIndex = 2;
            this.m_closeButtonPictureBox.TabStop = false;
            this.toolTip1.SetToolTip(this.m_closeButtonPictureBox, "Close");
            this.m_closeButtonPictureBox.Click += new System.EventHandler(this.OnXButtonClicked);
            this.m_closeButtonPictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnCloseButtonMouseDown);
            this.m_closeButtonPictureBox.MouseLeave += new System.EventHandler(this.OnCloseButtonMouseLeave);
            this.m_closeButtonPictureBox.MouseHover += new System.EventHandler(this.OnCloseButtonMouseHover);
            // 
            // m_titleTextPanel
            // 
            this.m_titleTextPanel.AutoSize = true;
            this.m_titleTextPanel.Controls.Add(this.m_titleLabel);
            this.m_titleTextPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_titleTextPanel.Location = new System.Drawing.Point(39, 0);
            this.m_titleTextPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_titleTextPanel.Name = "m_titleTextPanel";
            this.m_titleTextPanel.Size = new System.Drawing.Size(514, 39);
            this.m_titleTextPanel.TabIndex = 3;
            this.m_titleTextPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTitleTextPanelMouseDown);
            this.m_titleTextPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnTitleTextPanelMouseMove);
            this.m_titleTextPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnTitleTextPanelMouseUp);
            // 
            // BaseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(555, 182);
            this.ControlBox = false;
            this.Controls.Add(this.m_formPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MinimizeBox = false;
            this.Name = "BaseForm";
            this.Text = "BaseForm";
            this.Shown += new System.EventHandler(this.OnFormShown);
            this.m_formPanel.ResumeLayout(false);
            this.m_titlePanel.ResumeLayout(false);
            this.m_titlePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_minimizeButtonPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_closeButtonPictureBox)).EndInit();
            this.m_titleTextPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        protected System.Windows.Forms.PictureBox m_closeButtonPictureBox;
        protected System.Windows.Forms.Panel m_bodyPanel;
        protected System.Windows.Forms.Panel m_formPanel;
        protected System.Windows.Forms.Label m_titleLabel;
        protected System.Windows.Forms.Panel m_iconImagePanel;
        protected System.Windows.Forms.ToolTip toolTip1;
        protected EvdeVel.Forms.CustomPanel m_titlePanel;
        protected System.Windows.Forms.PictureBox m_minimizeButtonPictureBox;
        private System.Windows.Forms.Panel m_linePanel;
    }
}

#pragma warning restore 1591
