namespace VideoClipBuilder
{
	partial class MainForm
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pictureBoxFrame = new System.Windows.Forms.PictureBox();
			this.labelStatus = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxFrame)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBoxFrame
			// 
			this.pictureBoxFrame.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBoxFrame.Location = new System.Drawing.Point(0, 0);
			this.pictureBoxFrame.Name = "pictureBoxFrame";
			this.pictureBoxFrame.Size = new System.Drawing.Size(464, 338);
			this.pictureBoxFrame.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBoxFrame.TabIndex = 0;
			this.pictureBoxFrame.TabStop = false;
			// 
			// labelStatus
			// 
			this.labelStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.labelStatus.Location = new System.Drawing.Point(0, 338);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(464, 23);
			this.labelStatus.TabIndex = 1;
			this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(464, 361);
			this.Controls.Add(this.pictureBoxFrame);
			this.Controls.Add(this.labelStatus);
			this.Name = "MainForm";
			this.Text = "Video Clip Builder";
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxFrame)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.PictureBox pictureBoxFrame;
		private System.Windows.Forms.Label labelStatus;
	}
}
