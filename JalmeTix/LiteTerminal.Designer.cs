namespace JalmeTix
{
    partial class LiteTerminal
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LiteTerminal));
            this.spCommPort = new System.IO.Ports.SerialPort(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemTypeMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTypeEsc = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemClearText = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTextSizePlus = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTextSizeMinus = new System.Windows.Forms.ToolStripMenuItem();
            this.tmrKermitStatus = new System.Windows.Forms.Timer(this.components);
            this.picBackground = new System.Windows.Forms.PictureBox();
            this.dbpnlPlaceHolder = new FancyControls.DoubleBufferedPanel();
            this.dbpnlKermitStatus = new FancyControls.DoubleBufferedPanel();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.fancyProgressBar1 = new FancyControls.FancyProgressBar();
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBackground)).BeginInit();
            this.dbpnlPlaceHolder.SuspendLayout();
            this.dbpnlKermitStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemTypeMenu,
            this.toolStripMenuItemTypeEsc,
            this.toolStripMenuItemClearText,
            this.toolStripMenuItemTextSizePlus,
            this.toolStripMenuItemTextSizeMinus});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(173, 114);
            // 
            // toolStripMenuItemTypeMenu
            // 
            this.toolStripMenuItemTypeMenu.Name = "toolStripMenuItemTypeMenu";
            this.toolStripMenuItemTypeMenu.Size = new System.Drawing.Size(172, 22);
            this.toolStripMenuItemTypeMenu.Text = "Type \'Menu\'";
            this.toolStripMenuItemTypeMenu.Click += new System.EventHandler(this.toolStripMenuItemTypeMenu_Click);
            // 
            // toolStripMenuItemTypeEsc
            // 
            this.toolStripMenuItemTypeEsc.Name = "toolStripMenuItemTypeEsc";
            this.toolStripMenuItemTypeEsc.Size = new System.Drawing.Size(172, 22);
            this.toolStripMenuItemTypeEsc.Text = "Type [Esc]";
            this.toolStripMenuItemTypeEsc.Click += new System.EventHandler(this.toolStripMenuItemTypeEsc_Click);
            // 
            // toolStripMenuItemClearText
            // 
            this.toolStripMenuItemClearText.Name = "toolStripMenuItemClearText";
            this.toolStripMenuItemClearText.Size = new System.Drawing.Size(172, 22);
            this.toolStripMenuItemClearText.Text = "Erase text";
            this.toolStripMenuItemClearText.Click += new System.EventHandler(this.toolStripMenuItemClearText_Click);
            // 
            // toolStripMenuItemTextSizePlus
            // 
            this.toolStripMenuItemTextSizePlus.Name = "toolStripMenuItemTextSizePlus";
            this.toolStripMenuItemTextSizePlus.Size = new System.Drawing.Size(172, 22);
            this.toolStripMenuItemTextSizePlus.Text = "Text size +";
            this.toolStripMenuItemTextSizePlus.Click += new System.EventHandler(this.toolStripMenuItemTextSizePlus_Click);
            // 
            // toolStripMenuItemTextSizeMinus
            // 
            this.toolStripMenuItemTextSizeMinus.Name = "toolStripMenuItemTextSizeMinus";
            this.toolStripMenuItemTextSizeMinus.Size = new System.Drawing.Size(172, 22);
            this.toolStripMenuItemTextSizeMinus.Text = "Text size -";
            this.toolStripMenuItemTextSizeMinus.Click += new System.EventHandler(this.toolStripMenuItemTextSizeMinus_Click);
            // 
            // tmrKermitStatus
            // 
            this.tmrKermitStatus.Interval = 10;
            this.tmrKermitStatus.Tick += new System.EventHandler(this.tmrKermitStatus_Tick);
            // 
            // picBackground
            // 
            this.picBackground.Image = global::JalmeTix.Properties.Resources.KermitBackground1;
            this.picBackground.Location = new System.Drawing.Point(30, 236);
            this.picBackground.Name = "picBackground";
            this.picBackground.Size = new System.Drawing.Size(100, 50);
            this.picBackground.TabIndex = 11;
            this.picBackground.TabStop = false;
            this.picBackground.Visible = false;
            // 
            // dbpnlPlaceHolder
            // 
            this.dbpnlPlaceHolder.Controls.Add(this.dbpnlKermitStatus);
            this.dbpnlPlaceHolder.Location = new System.Drawing.Point(0, 0);
            this.dbpnlPlaceHolder.Name = "dbpnlPlaceHolder";
            this.dbpnlPlaceHolder.Size = new System.Drawing.Size(835, 261);
            this.dbpnlPlaceHolder.TabIndex = 10;
            this.dbpnlPlaceHolder.Click += new System.EventHandler(this.dbpnlPlaceHolder_Click);
            this.dbpnlPlaceHolder.Paint += new System.Windows.Forms.PaintEventHandler(this.dbpnlPlaceHolder_Paint);
            this.dbpnlPlaceHolder.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dbpnlPlaceHolder_MouseDown);
            this.dbpnlPlaceHolder.MouseMove += new System.Windows.Forms.MouseEventHandler(this.dbpnlPlaceHolder_MouseMove);
            this.dbpnlPlaceHolder.MouseUp += new System.Windows.Forms.MouseEventHandler(this.dbpnlPlaceHolder_MouseUp);
            this.dbpnlPlaceHolder.Resize += new System.EventHandler(this.dbpnlPlaceHolder_Resize);
            // 
            // dbpnlKermitStatus
            // 
            this.dbpnlKermitStatus.BackColor = System.Drawing.Color.SteelBlue;
            this.dbpnlKermitStatus.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("dbpnlKermitStatus.BackgroundImage")));
            this.dbpnlKermitStatus.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.dbpnlKermitStatus.Controls.Add(this.buttonCancel);
            this.dbpnlKermitStatus.Controls.Add(this.fancyProgressBar1);
            this.dbpnlKermitStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dbpnlKermitStatus.Location = new System.Drawing.Point(13, 16);
            this.dbpnlKermitStatus.Name = "dbpnlKermitStatus";
            this.dbpnlKermitStatus.Size = new System.Drawing.Size(804, 200);
            this.dbpnlKermitStatus.TabIndex = 9;
            this.dbpnlKermitStatus.Visible = false;
            this.dbpnlKermitStatus.Paint += new System.Windows.Forms.PaintEventHandler(this.dbpnlKermitStatus_Paint);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(354, 161);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 10;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // fancyProgressBar1
            // 
            this.fancyProgressBar1.BackColor = System.Drawing.SystemColors.Control;
            this.fancyProgressBar1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fancyProgressBar1.Location = new System.Drawing.Point(4, 54);
            this.fancyProgressBar1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.fancyProgressBar1.Name = "fancyProgressBar1";
            this.fancyProgressBar1.Size = new System.Drawing.Size(100, 21);
            this.fancyProgressBar1.TabIndex = 8;
            this.fancyProgressBar1.TextMode = FancyControls.FancyProgressBar.ProgressBarTextMode.None;
            this.fancyProgressBar1.Value = 0.5F;
            this.fancyProgressBar1.ViewMode = FancyControls.FancyProgressBar.ProgressBarViewMode.Normal;
            this.fancyProgressBar1.Visible = false;
            this.fancyProgressBar1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.fancyProgressBar1_KeyPress);
            // 
            // LiteTerminal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ContextMenuStrip = this.contextMenuStrip1;
            this.Controls.Add(this.dbpnlPlaceHolder);
            this.Controls.Add(this.picBackground);
            this.DoubleBuffered = true;
            this.Name = "LiteTerminal";
            this.Size = new System.Drawing.Size(859, 303);
            this.SizeChanged += new System.EventHandler(this.LiteTerminal_SizeChanged);
            this.ControlRemoved += new System.Windows.Forms.ControlEventHandler(this.LiteTerminal_ControlRemoved);
            this.Enter += new System.EventHandler(this.LiteTerminal_Enter);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.LiteTerminal_KeyPress);
            this.Leave += new System.EventHandler(this.LiteTerminal_Leave);
            this.contextMenuStrip1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picBackground)).EndInit();
            this.dbpnlPlaceHolder.ResumeLayout(false);
            this.dbpnlKermitStatus.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.IO.Ports.SerialPort spCommPort;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemClearText;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemTypeMenu;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemTypeEsc;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemTextSizePlus;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemTextSizeMinus;
        private FancyControls.FancyProgressBar fancyProgressBar1;
        private FancyControls.DoubleBufferedPanel dbpnlKermitStatus;
        private FancyControls.DoubleBufferedPanel dbpnlPlaceHolder;
        private System.Windows.Forms.Timer tmrKermitStatus;
        private System.Windows.Forms.PictureBox picBackground;
        private System.Windows.Forms.Button buttonCancel;
    }
}
