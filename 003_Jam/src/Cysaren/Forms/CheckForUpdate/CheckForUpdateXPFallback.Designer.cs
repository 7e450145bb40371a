namespace Jam.Forms.CheckForUpdate
{
	partial class CheckForUpdateXPFallback
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel iconPanel;
		private System.Windows.Forms.CheckBox checkRegularlyCheckBox;
		private System.Windows.Forms.Panel buttonPanel;
		private System.Windows.Forms.Button yesButton;
		private System.Windows.Forms.Button noButton;
		private System.Windows.Forms.Label textLabel;
		private System.Windows.Forms.Panel textPanel;
		private System.Windows.Forms.Panel panel;

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( CheckForUpdateXPFallback ) );
			this.iconPanel = new System.Windows.Forms.Panel();
			this.checkRegularlyCheckBox = new System.Windows.Forms.CheckBox();
			this.buttonPanel = new System.Windows.Forms.Panel();
			this.yesButton = new System.Windows.Forms.Button();
			this.noButton = new System.Windows.Forms.Button();
			this.textLabel = new System.Windows.Forms.Label();
			this.textPanel = new System.Windows.Forms.Panel();
			this.panel = new System.Windows.Forms.Panel();
			this.buttonPanel.SuspendLayout();
			this.textPanel.SuspendLayout();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// iconPanel
			// 
			resources.ApplyResources( this.iconPanel, "iconPanel" );
			this.iconPanel.Name = "iconPanel";
			// 
			// checkRegularlyCheckBox
			// 
			resources.ApplyResources( this.checkRegularlyCheckBox, "checkRegularlyCheckBox" );
			this.checkRegularlyCheckBox.Name = "checkRegularlyCheckBox";
			this.checkRegularlyCheckBox.UseVisualStyleBackColor = true;
			// 
			// buttonPanel
			// 
			resources.ApplyResources( this.buttonPanel, "buttonPanel" );
			this.buttonPanel.Controls.Add( this.yesButton );
			this.buttonPanel.Controls.Add( this.noButton );
			this.buttonPanel.Name = "buttonPanel";
			// 
			// yesButton
			// 
			this.yesButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
			resources.ApplyResources( this.yesButton, "yesButton" );
			this.yesButton.Name = "yesButton";
			this.yesButton.UseVisualStyleBackColor = true;
			this.yesButton.Click += new System.EventHandler( this.OnYesButtonClick );
			// 
			// noButton
			// 
			this.noButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources( this.noButton, "noButton" );
			this.noButton.Name = "noButton";
			this.noButton.UseVisualStyleBackColor = true;
			// 
			// textLabel
			// 
			resources.ApplyResources( this.textLabel, "textLabel" );
			this.textLabel.Name = "textLabel";
			// 
			// textPanel
			// 
			resources.ApplyResources( this.textPanel, "textPanel" );
			this.textPanel.Controls.Add( this.textLabel );
			this.textPanel.Name = "textPanel";
			// 
			// panel
			// 
			resources.ApplyResources( this.panel, "panel" );
			this.panel.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.panel.Controls.Add( this.iconPanel );
			this.panel.Controls.Add( this.textPanel );
			this.panel.Name = "panel";
			// 
			// CheckForUpdateXPFallback
			// 
			this.AcceptButton = this.yesButton;
			resources.ApplyResources( this, "$this" );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.noButton;
			this.Controls.Add( this.panel );
			this.Controls.Add( this.buttonPanel );
			this.Controls.Add( this.checkRegularlyCheckBox );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "CheckForUpdate";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler( this.OnLoad );
			this.buttonPanel.ResumeLayout( false );
			this.textPanel.ResumeLayout( false );
			this.panel.ResumeLayout( false );
			this.ResumeLayout( false );
			this.PerformLayout();
		}
	}
}
