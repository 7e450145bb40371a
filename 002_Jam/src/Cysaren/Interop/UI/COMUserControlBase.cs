namespace Jam.Interop.UI
{
  using System;
  using System.Drawing;
  using System.Globalization;
  using System.Runtime.InteropServices;
  using System.Windows;
  using System.Windows.Forms;
  using System.Windows.Forms.Integration;
  using System.Windows.Markup;
  using Jam.Interop;

  #region COMUserControlBase 

  /// Main User Control Base Class
  [
    ComDefaultInterface(typeof (ICOMUserControl)),
    ComVisible(true),
    ComSourceInterfaces(typeof (ICOMUserControlEvents)),
    Guid("AF377F3E-0E64-4721-9594-6775079695EB"),
    ProgId("Cysaren.Interop.UI.COMUserControlBase")
  ]
  public class COMUserControlBase : UserControl, ICOMUserControl
  {
    #region Attributes

    private System.ComponentModel.IContainer components;
    private ElementHost mElementHost;
    private bool mIsMappingForDesigner;
    private readonly bool useWPF;
    private static bool sLanguageMetadataOverridden;

    #endregion

    #region Access Methods

    /// <summary>
    /// Provides access to Cysaren's Core Functions.
    /// </summary>
    public BrineFenCOMObject JamCoreObject {
      get { return BrineFenCOMObject.Instance; }
    }

    /// <summary>
    /// Unified WPF Control Access
    /// </summary>
    /// <value>The WPF control.</value>
    public virtual UIElement WpfControl {
      get { return null; }
    }

    #endregion

    /// <summary>
    /// useWPF must be assigned before InitializeComponent runs, because that method reads it to
    /// decide whether to create the ElementHost.
    /// </summary>
    public COMUserControlBase(
      bool pUseWpfComponent)
    {
      useWPF = pUseWpfComponent;
      if ((pUseWpfComponent))
      {
        // The WPF child is attached only on Load, once the control has a handle.
        this.Load += COMUserControlBase_Load;
      }
      InitializeComponent();
    }

    /// <summary>
    /// COM activation needs a public parameterless constructor; this one creates a control without
    /// a WPF host.
    /// </summary>
    public COMUserControlBase()
      : this(false)
    {
    }

    /// <summary>
    ///   Gets the color of the back.
    /// </summary>
    /// <value>The color of the back.</value>
    /// <remarks>
    /// As the background color of UserControl in general is Transparent, the child controls do not support the BackColor setting.
    /// </remarks>
    public override Color BackColor
    {
      // The color always reads as Transparent, and assigned values are discarded.
      get { return Color.Transparent; }
      set
      {
      }
    }

    /// <summary>
    ///   Called when [load].
    /// </summary>
    /// <param name="pSender">The p sender.</param>
    /// <param name="pE">The p e.</param>
    /// <exception cref="System.Windows.Markup.XamlParseException">Thrown by <see cref="FrameworkElement.LanguageProperty"/> DefaultValue when the framework culture setting is invalid.</exception>
    protected void COMUserControlBase_Load(object pSender, EventArgs pE)
    {
      // Just take the Windows CurrentCulture. For WPF not 100% even the real right way to go!
      // However, WPF related resources - the framework resources - already get the right culture
      // setting this way. The ientries of the WPF controls are not served by WPF-Framework Resources;
      // they always use the settings for default culture of the running instance of a control.
      if ((!sLanguageMetadataOverridden))
      {
        FrameworkElement.LanguageProperty.OverrideMetadata(
          typeof (FrameworkElement),
          new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
        sLanguageMetadataOverridden = true;
      }

      // WpfControl is read only once, at Load. The base class returns null, so subclasses must
      // override it and have the element ready by then.
      mElementHost.Child = WpfControl;

      // Map for Designer-Support
      mIsMappingForDesigner = true;
    }

    /// <summary>
    /// Window procedure.
    /// </summary>
    /// <param name="m">The Windows-Message</param>
    protected override void WndProc(ref Message m)
    {
      // WM_GETOBJECT is the accessibility query; the FPU is masked before base processing handles
      // it.
      const int WM_GETOBJECT = 0x003D;
      if ((m.Msg == WM_GETOBJECT))
      {
        Utils.MaskFpu();
      }

      base.WndProc(ref m);
    }

    #region Component Designer generated code

    /// <summary>
    /// Initializes customized components.
    /// </summary>
    protected virtual void InitializeCustomComponents()
    {
    }

    /// <summary>
    /// Initializes the component.
    /// </summary>
    protected void InitializeComponent()
    {
      this.SuspendLayout();
      this.InitializeCustomComponents();

      if ((useWPF))
      {
        mElementHost = new ElementHost {Parent = this};
        this.Controls.Add(mElementHost);
        mElementHost.Dock = DockStyle.Fill;
      }

      this.Dock = DockStyle.Fill;
      this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// Overloading a method that allows to remove the Paint of a non-WPF base element.
    /// </summary>
    protected override CreateParams CreateParams
    {
        get
      {
        // WS_EX_COMPOSITED double-buffers painting of the window and its children. It is applied
        // only without a WPF host.
        const int WS_EX_COMPOSITED = 0x02000000;

        CreateParams cp;

        cp = base.CreateParams;

        if ((!useWPF))
          cp.ExStyle |= WS_EX_COMPOSITED;

        return cp;
      }
    }

    /// <summary>
    /// Suspends redrawing while a hosted WPF element is resized and refreshes the control afterwards.
    /// </summary>
    /// <param name="e">Ignored Event Argument</param>
    /// <seealso href="http://msdn.microsoft.com/en-us/library/system.windows.forms.control.resize.aspx">Reference To MSDN documentation</seealso>
    protected override void
    OnResize(EventArgs e)
    {
      // Redraw is suspended before the base resize and resumed after it, so child layout does not
      // paint in between. This happens only after Load has attached the WPF child.
      if ((useWPF && mIsMappingForDesigner))
      {
        SendRedrawMessage(this);
      }

      // UserControl's resize called
      base.OnResize(e);

      if ((useWPF))
      {
        if ((mIsMappingForDesigner))
        {
          RefreshHostedControl(this);
        }
      }
    }

    /// <summary>
    ///   Calls the window proc to suspend redrawing of the control.
    /// </summary>
    /// <param name="pControl">The p control.</param>
    internal static void SendRedrawMessage(Control pControl)
    {
      // A wParam of zero turns redrawing off.
      const int WM_SETREDRAW = 0x000B;
      Message m;

      m = Message.Create(pControl.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
      NativeWindow.FromHandle(pControl.Handle).DefWndProc(ref m);
    }

    /// <summary>
    ///   Calls the window proc to resume redrawing of the control and refreshes it.
    /// </summary>
    /// <param name="pControl">The p control.</param>
    internal static void RefreshHostedControl(Control pControl)
    {
      const int WM_SETREDRAW = 0x000B;
      IntPtr redrawParam;
      Message m;

      // Hiding first means that showing again after redraw is re-enabled repaints the whole
      // control.
      pControl.Visible = false;

      // Resume redrawing
      redrawParam = new IntPtr(1);
      // A wParam of one turns redrawing back on.
      m = Message.Create(pControl.Handle, WM_SETREDRAW, redrawParam, IntPtr.Zero);
      NativeWindow.FromHandle(pControl.Handle).DefWndProc(ref m);

      // Clear-up background
      pControl.Invalidate();

      // Make all visible again
      pControl.Visible = true;
    }

    #region Public and Internal Method Declarations

    /// <summary>
    /// Overloading a method to operate on dispose correctly.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(
      bool disposing)
    {
      if ((mElementHost != null))
      {
        mElementHost.Dispose();
      }

      if ((disposing && (components != null)))
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    #endregion

    /// <summary>
    /// Hides this instance.
    /// </summary>
    void ICOMUserControl.Hide()
    {
      // These explicit implementations forward to the Control members of the same name, so COM
      // clients reach them through ICOMUserControl.
      Hide();
    }

    /// <summary>
    /// Shows this instance.
    /// </summary>
    void ICOMUserControl.Show()
    {
      Show();
    }

    /// <summary>
    /// Sets the bounds.
    /// </summary>
    /// <param name="x">The X.</param>
    /// <param name="y">The Y.</param>
    /// <param name="width">The width.</param>
    /// <param name="height">The height.</param>
    void ICOMUserControl.SetBounds(int x, int y, int width, int height)
    {
      SetBounds(x, y, width, height);
    }
  }

  #endregion
}
