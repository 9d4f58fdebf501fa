/*
 * Lays out a hidden, zooming splash picture docked along the top over a read-only, vertically
 * scrolling multiline text box that fills the rest; callers fill both.
 */
using SharpShell.SharpPreviewHandler;

namespace PDCViewerShellExt.Handlers
{
    /// <summary>
    /// The preview pane's control: the file's details as lines, over an .llv file's splash image.
    /// </summary>
    public class LLVPreviewHandlerControl : PreviewHandlerControl
    {
        public System.Windows.Forms.PictureBox pictSplash;
        public System.Windows.Forms.TextBox txtPreview;

        public LLVPreviewHandlerControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.pictSplash = new System.Windows.Forms.PictureBox();
            this.txtPreview = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictSplash)).BeginInit();
            this.SuspendLayout();
            // 
            // pictSplash
            // 
            this.pictSplash.Dock = System.Windows.Forms.DockStyle.Top;
            this.pictSplash.Location = new System.Drawing.Point(0, 0);
            this.pictSplash.Name = "pictSplash";
            this.pictSplash.Size = new System.Drawing.Size(400, 150);
            this.pictSplash.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictSplash.TabIndex = 0;
            this.pictSplash.TabStop = false;
            this.pictSplash.Visible = false;
            // 
            // txtPreview
            // 
            this.txtPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtPreview.Location = new System.Drawing.Point(0, 150);
            this.txtPreview.Multiline = true;
            this.txtPreview.Name = "txtPreview";
            this.txtPreview.ReadOnly = true;
            this.txtPreview.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtPreview.Size = new System.Drawing.Size(400, 250);
            this.txtPreview.TabIndex = 1;
            // 
            // LLVPreviewHandlerControl
            // 
            this.Controls.Add(this.txtPreview);
            this.Controls.Add(this.pictSplash);
            this.Name = "LLVPreviewHandlerControl";
            this.Size = new System.Drawing.Size(400, 400);
            ((System.ComponentModel.ISupportInitialize)(this.pictSplash)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
