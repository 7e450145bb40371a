/*
 * Modal dialog that shows the embedded user ID and asks for a password before an update check. The
 * caller reads the entered text through Password after the dialog closes. The title is formatted
 * from a resource string with the product name and short version.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Jam.Forms.CheckForUpdate
  {
  using ExtensionMethods;
     using Jam.Security;
     using static Jam.BrineFen;

  public class CheckForUpdateAuthorizationRequired : Form
    {
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Label imageLabel;
    private System.Windows.Forms.Label textLabel;
    private System.Windows.Forms.Label instructionTextLabel;
    private System.Windows.Forms.TextBox passwortTextBox;
    private System.Windows.Forms.Label usernameInputLabel;
    private System.Windows.Forms.Label passwortLabel;
    private System.Windows.Forms.Label usernameLabel;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

    public CheckForUpdateAuthorizationRequired()
      {
      InitializeComponent();
      Text = Jam.Properties.Resources.CheckForUpdate_0V1.FormatString(CoreObject.Product, CoreObject.VersionShort);
      imageLabel.Image = SystemIcons.Information.ToBitmap();
      usernameInputLabel.Text = Armadillo.Instance.EmbeddedUserIDAsString();
      }

    internal string Password
      {
      // Returns the raw text box contents, which may be empty; UseSystemPasswordChar masks the
      // input on screen.
      get { return passwortTextBox.Text; }
      }

    protected override void Dispose(bool disposing)
      {
      if (disposing == true)
        if (components != null)
          components.Dispose();

      base.Dispose(disposing);
      }

    /// <summary>
    /// OK and Cancel set DialogResult and are bound to AcceptButton and CancelButton, so Enter and
    /// Escape close the dialog with that result.
    /// </summary>
    private void InitializeComponent()
      {
      var resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckForUpdateAuthorizationRequired));
      panel1 = new System.Windows.Forms.Panel();
      tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      passwortLabel = new System.Windows.Forms.Label();
      passwortTextBox = new System.Windows.Forms.TextBox();
      usernameInputLabel = new System.Windows.Forms.Label();
      usernameLabel = new System.Windows.Forms.Label();
      textLabel = new System.Windows.Forms.Label();
      instructionTextLabel = new System.Windows.Forms.Label();
      imageLabel = new System.Windows.Forms.Label();
      cancelButton = new System.Windows.Forms.Button();
      okButton = new System.Windows.Forms.Button();
      panel1.SuspendLayout();
      tableLayoutPanel1.SuspendLayout();
      SuspendLayout();
      // 
      // panel1
      // 
      resources.ApplyResources(panel1, "panel1");
      panel1.BackColor = System.Drawing.SystemColors.Window;
      panel1.Controls.Add(tableLayoutPanel1);
      panel1.Controls.Add(textLabel);
      panel1.Controls.Add(instructionTextLabel);
      panel1.Controls.Add(imageLabel);
      panel1.Name = "panel1";
      // 
      // tableLayoutPanel1
      // 
      resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
      tableLayoutPanel1.Controls.Add(passwortLabel, 0, 1);
      tableLayoutPanel1.Controls.Add(passwortTextBox, 1, 1);
      tableLayoutPanel1.Controls.Add(usernameInputLabel, 1, 0);
      tableLayoutPanel1.Controls.Add(usernameLabel, 0, 0);
      tableLayoutPanel1.Name = "tableLayoutPanel1";
      // 
      // passwortLabel
      // 
      resources.ApplyResources(passwortLabel, "passwortLabel");
      passwortLabel.Name = "passwortLabel";
      // 
      // passwortTextBox
      // 
      resources.ApplyResources(passwortTextBox, "passwortTextBox");
      passwortTextBox.Name = "passwortTextBox";
      passwortTextBox.UseSystemPasswordChar = true;
      // 
      // usernameInputLabel
      // 
      resources.ApplyResources(usernameInputLabel, "usernameInputLabel");
      usernameInputLabel.Name = "usernameInputLabel";
      // 
      // usernameLabel
      // 
      resources.ApplyResources(usernameLabel, "usernameLabel");
      usernameLabel.Name = "usernameLabel";
      // 
      // textLabel
      // 
      resources.ApplyResources(textLabel, "textLabel");
      textLabel.Name = "textLabel";
      // 
      // instructionTextLabel
      // 
      resources.ApplyResources(instructionTextLabel, "instructionTextLabel");
      instructionTextLabel.ForeColor = System.Drawing.Color.DarkBlue;
      instructionTextLabel.Name = "instructionTextLabel";
      // 
      // imageLabel
      // 
      resources.ApplyResources(imageLabel, "imageLabel");
      imageLabel.Name = "imageLabel";
      // 
      // cancelButton
      // 
      resources.ApplyResources(cancelButton, "cancelButton");
      cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      cancelButton.Name = "cancelButton";
      cancelButton.UseVisualStyleBackColor = true;
      // 
      // okButton
      // 
      resources.ApplyResources(okButton, "okButton");
      okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      okButton.Name = "okButton";
      okButton.UseVisualStyleBackColor = true;
      // 
      // CheckForUpdateAuthorizationRequired
      // 
      AcceptButton = okButton;
      resources.ApplyResources(this, "$this");
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      CancelButton = cancelButton;
      Controls.Add(okButton);
      Controls.Add(cancelButton);
      Controls.Add(panel1);
      FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "CheckForUpdateAuthorizationRequired";
      panel1.ResumeLayout(false);
      tableLayoutPanel1.ResumeLayout(false);
      tableLayoutPanel1.PerformLayout();
      ResumeLayout(false);
      }
    }
  }
