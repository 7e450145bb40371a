using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jam.Forms.UserForms
{
  //=============================================================================
  //=============================================================================
  /// <summary>
  /// A dialog that shows a control (for example the AboutControl) with an OK button in its lower
  /// right corner.
  /// </summary>
  public class InformationForm : Form
  {
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    #region Constructors & Destructors
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    /// <summary>
    /// Constructs a new instance of the InformationForm class showing the given control.
    /// </summary>
    /// <param name="pContent">The control to show; its Text becomes the window title.</param>
    public InformationForm(Control pContent)
    {
      // Layout stays suspended until ResumeLayout(false) at the end, so the docking, size and
      // anchors set below are applied once, not one by one.
      SuspendLayout();
      m_ButtonOk = new Button();
      m_ButtonOk.Name = "buttonOk";
      m_ButtonOk.Text = "OK";
      m_ButtonOk.Size = new Size(88, 26);
      m_ButtonOk.DialogResult = DialogResult.OK;
      m_ButtonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      // The content fills the whole window; the button lies over its lower edge, in a strip added
      // below the content's own height, so it has to stay in front of the content.
      pContent.Dock = DockStyle.Fill;
      // The client area is the content's size plus a 42-pixel strip below it. For example, a
      // 400x300 control gives a 400x342 client area, and the docked content stretches over the
      // strip.
      ClientSize = new Size(pContent.Width, pContent.Height + cButtonStrip);
      // The button sits 12 pixels from the right and 8 from the bottom. With 400x342 it lands at
      // (300, 308), and the anchor keeps it in that corner.
      m_ButtonOk.Location = new Point(ClientSize.Width - m_ButtonOk.Width - 12, ClientSize.Height - m_ButtonOk.Height - 8);
      Controls.Add(pContent);
      Controls.Add(m_ButtonOk);
      m_ButtonOk.BringToFront();
      AcceptButton = m_ButtonOk;
      // Enter and Escape both press the one button, so the dialog always ends with
      // DialogResult.OK.
      CancelButton = m_ButtonOk;
      Text = pContent.Text;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Name = "InformationForm";
      ResumeLayout(false);
    }
    #endregion Constructors & Destructors


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    #region Properties - Public
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    /// <summary>
    /// Gets the OK button that closes the dialog.
    /// </summary>
    public Button ButtonOk
    {
      get { return m_ButtonOk; }
    }
    #endregion Properties - Public


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    #region Fields - Private
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    private const int cButtonStrip = 42;
    private readonly Button m_ButtonOk;
    #endregion Fields - Private
  }
}
