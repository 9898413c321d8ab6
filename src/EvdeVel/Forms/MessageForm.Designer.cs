namespace EvdeVel.Forms
{
    partial class MessageForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageForm));
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_bodyTable = new System.Windows.Forms.TableLayoutPanel();
            this.m_buttonTable = new System.Windows.Forms.TableLayoutPanel();
            this.m_messageTable = new System.Windows.Forms.TableLayoutPanel();
            this.m_messageTextBox = new System.Windows.Forms.TextBox();
            this.m_titlePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_closeButtonPictureBox)).BeginInit();
            this.m_bodyPanel.SuspendLayout();
            this.m_formPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_minimizeButtonPictureBox)).BeginInit();
            this.m_bodyTable.SuspendLayout();
            this.m_buttonTable.SuspendLayout();
            this.m_messageTable.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_titleLabel
            // 
            this.m_titleLabel.BackColor = System.Drawing.Color.White;
            this.m_titleLabel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_titleLabel.Padding = new System.Windows.Forms.Padding(15, 0, 0, 0);
            this.m_titleLabel.Size = new System.Drawing.Size(459, 30);
            this.m_titleLabel.Text = "Warning";
            // 
            // m_iconImagePanel
            // 
            this.m_iconImagePanel.Size = new System.Drawing.Size(39, 30);
            // 
            // m_titlePanel
            // 
            this.m_titlePanel.Size = new System.Drawing.Size(498, 30);
            // 
            // m_closeButtonPictureBox
            // 
            this.m_closeButtonPictureBox.BackColor = System.Drawing.Color.White;
            this.m_closeButtonPictureBox.Location = new System.Drawing.Point(459, 0);
            this.m_closeButtonPictureBox.Size = new System.Drawing.Size(39, 30);
            // 
            // m_bodyPanel
            // 
            this.m_bodyPanel.AutoSize = true;
            this.m_bodyPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_bodyPanel.Controls.Add(this.m_bodyTable);
            this.m_bodyPanel.Location = new System.Drawing.Point(0, 30);
            this.m_bodyPanel.Size = new System.Drawing.Size(498, 88);
            // 
            // m_formPanel
            // 
            this.m_formPanel.Size = new System.Drawing.Size(500, 120);
            // 
            // m_minimizeButtonPictureBox
            // 
            this.m_minimizeButtonPictureBox.BackColor = System.Drawing.Color.White;
            this.m_minimizeButtonPictureBox.Location = new System.Drawing.Point(420, 0);
            this.m_minimizeButtonPictureBox.Size = new System.Drawing.Size(39, 30);
            // 
            // m_okButton
            // 
            this.m_okButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_okButton.BackgroundImage")));
            this.m_okButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_okButton.FlatAppearance.BorderSize = 0;
            this.m_okButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_okButton.Font = new System.Drawing.Font("Arial", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_okButton.Location = new System.Drawing.Point(423, 0);
            this.m_okButton.Margin = new System.Windows.Forms.Padding(0);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(64, 25);
            this.m_okButton.TabIndex = 0;
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnOKButtonMouseDown);
            this.m_okButton.MouseLeave += new System.EventHandler(this.OnOKButtonMouseLeave);
            this.m_okButton.MouseHover += new System.EventHandler(this.OnOKButtonMouseHover);
            // 
            // m_bodyTable
            // 
            this.m_bodyTable.ColumnCount = 1;
            this.m_bodyTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_bodyTable.Controls.Add(this.m_buttonTable, 0, 2);
            this.m_bodyTable.Controls.Add(this.m_messageTable, 0, 1);
            this.m_bodyTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_bodyTable.Location = new System.Drawing.Point(0, 0);
            this.m_bodyTable.Name = "m_bodyTable";
            this.m_bodyTable.RowCount = 3;
            this.m_bodyTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.m_bodyTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 80F));
            this.m_bodyTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.m_bodyTable.Size = new System.Drawing.Size(498, 88);
            this.m_bodyTable.TabIndex = 1;
            // 
            // m_buttonTable
            // 
            this.m_buttonTable.ColumnCount = 3;
            this.m_buttonTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_buttonTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 64F));
            this.m_buttonTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.m_buttonTable.Controls.Add(this.m_okButton, 1, 0);
            this.m_buttonTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_buttonTable.Location = new System.Drawing.Point(3, 60);
            this.m_buttonTable.Name = "m_buttonTable";
            this.m_buttonTable.RowCount = 1;
            this.m_buttonTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_buttonTable.Size = new System.Drawing.Size(492, 25);
            this.m_buttonTable.TabIndex = 1;
            // 
            // m_messageTable
            // 
            this.m_messageTable.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_messageTable.ColumnCount = 3;
            this.m_messageTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 4F));
            this.m_messageTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_messageTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 4F));
            this.m_messageTable.Controls.Add(this.m_messageTextBox, 1, 0);
            this.m_messageTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_messageTable.Location = new System.Drawing.Point(3, 14);
            this.m_messageTable.Name = "m_messageTable";
            this.m_messageTable.RowCount = 1;
            this.m_messageTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_messageTable.Size = new System.Drawing.Size(492, 40);
            this.m_messageTable.TabIndex = 2;
            // 
            // m_messageTextBox
            // 
            this.m_messageTextBox.BackColor = System.Drawing.Color.White;
            this.m_messageTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_messageTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_messageTextBox.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_messageTextBox.Location = new System.Drawing.Point(7, 3);
            this.m_messageTextBox.Multiline = true;
            this.m_messageTextBox.Name = "m_messageTextBox";
            this.m_messageTextBox.ReadOnly = true;
            this.m_messageTextBox.Size = new System.Drawing.Size(478, 34);
            this.m_messageTextBox.TabIndex = 0;
            this.m_messageTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // MessageForm
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(500, 120);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "MessageForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ShowTitleIcon = true;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MessageForm";
            this.m_titlePanel.ResumeLayout(false);
            this.m_titlePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_closeButtonPictureBox)).EndInit();
            this.m_bodyPanel.ResumeLayout(false);
            this.m_formPanel.ResumeLayout(false);
            this.m_formPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_minimizeButtonPictureBox)).EndInit();
            this.m_bodyTable.ResumeLayout(false);
            this.m_buttonTable.ResumeLayout(false);
            this.m_messageTable.ResumeLayout(false);
            this.m_messageTable.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.TableLayoutPanel m_bodyTable;
        private System.Windows.Forms.TableLayoutPanel m_buttonTable;
        private System.Windows.Forms.TableLayoutPanel m_messageTable;
        private System.Windows.Forms.TextBox m_messageTextBox;
    }
}
