using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using Jam.ExtensionMethods;
using Jam.Properties;

namespace Jam.Forms.UserForms
{
  //=============================================================================
  //=============================================================================
  /// <summary>
  /// The splash screen for an application.
  /// </summary>
  internal class SplashForm : Form
  {
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    #region Constructors & Destructors
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    /// <summary>
    /// Constructs a new instance of the SplashForm class.
    /// </summary>
    public SplashForm()
    {
      InitializeComponent();
      HideApplicationTaskbarButton();
      // These setters run before the window handle exists, so InvokeEX runs them directly on the
      // constructing thread.
      Title = Application.ProductName;
      Version = GetVersionAsString();
      ApplicationIcon = GetIcon();
      Edition = BrineFen.CoreObject.Edition;
      StatusMessage = Resources.SplashScreenLoading;
      URL = BrineFen.CoreObject.ProductPage;
      Optional = String.Empty;
      // The window shape is computed from the same bitmap that the background panel shows, so the
      // two outlines match.
      Region = GetRegion(Resources.BackgroundSplashScreen);
      // The closing flag set by this handler is what makes DoClose ignore repeat calls.
      FormClosing += new FormClosingEventHandler(SplashForm_FormClosing);
    }
    #endregion Constructors & Destructors


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    #region Methods - Private & Protected
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    /// <summary>
    /// Cleans up any resources being used.
    /// </summary>
    /// <param name="disposing">True if disposing, false otherwise.</param>
    protected override void Dispose(Boolean disposing)
    {
      // components owns DestructionTimer, so disposing it stops and frees the timer.
      if (disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      var resources = new ComponentResourceManager(typeof(SplashForm));
      components = new Container();
      statusLabel = new Label();
      titleLabel = new Label();
      applicationIcon = new PictureBox();
      DestructionTimer = new Timer(components);
      backgroundPanel = new Panel();
      urlLabel = new Label();
      closeLabel = new Label();
      minimizeLabel = new Label();
      copyrightLabel = new Label();
      optionalLabel = new Label();
      editionLabel = new Label();
      versionLabel = new Label();
      ((ISupportInitialize)applicationIcon).BeginInit();
      backgroundPanel.SuspendLayout();
      SuspendLayout();
      //
      // statusLabel
      // 
      statusLabel.BackColor = Color.Transparent;
      resources.ApplyResources(statusLabel, "statusLabel");
      statusLabel.ForeColor = Color.Gray;
      statusLabel.Name = "statusLabel";
      //
      // titleLabel
      // 
      titleLabel.BackColor = Color.Transparent;
      resources.ApplyResources(titleLabel, "titleLabel");
      titleLabel.ForeColor = Color.Black;
      titleLabel.Name = "titleLabel";
      resources.ApplyResources(applicationIcon, "applicationIcon");
      applicationIcon.BackColor = Color.Transparent;
      applicationIcon.Name = "applicationIcon";
      applicationIcon.TabStop = false;
      DestructionTimer.Tick += new EventHandler(OnDestructionTimerTick);
      //
      // backgroundPanel
      // 
      backgroundPanel.BackColor = Color.Transparent;
      backgroundPanel.BackgroundImage = Resources.BackgroundSplashScreen;
      resources.ApplyResources(backgroundPanel, "backgroundPanel");
      backgroundPanel.Controls.Add(urlLabel);
      backgroundPanel.Controls.Add(closeLabel);
      backgroundPanel.Controls.Add(minimizeLabel);
      backgroundPanel.Controls.Add(copyrightLabel);
      backgroundPanel.Controls.Add(optionalLabel);
      backgroundPanel.Controls.Add(editionLabel);
      backgroundPanel.Controls.Add(versionLabel);
      backgroundPanel.Controls.Add(applicationIcon);
      backgroundPanel.Controls.Add(titleLabel);
      backgroundPanel.Controls.Add(statusLabel);
      backgroundPanel.Name = "backgroundPanel";
      backgroundPanel.MouseDown += new MouseEventHandler(OnBackgroundPanelMouseDown);
      //
      // urlLabel
      // 
      urlLabel.BackColor = Color.Transparent;
      resources.ApplyResources(urlLabel, "urlLabel");
      urlLabel.ForeColor = Color.White;
      urlLabel.Name = "urlLabel";
      urlLabel.DoubleClick += new EventHandler(OnUrlDoubleClick);
      //
      // closeLabel
      // 
      closeLabel.BackColor = Color.Transparent;
      resources.ApplyResources(closeLabel, "closeLabel");
      closeLabel.ForeColor = Color.Gray;
      closeLabel.Name = "closeLabel";
      closeLabel.Click += new EventHandler(OnCloseLabelClick);
      closeLabel.MouseEnter += new EventHandler(OnLabelMouseEnter);
      closeLabel.MouseLeave += new EventHandler(OnLabelMouseLeave);
      //
      // minimizeLabel
      // 
      minimizeLabel.BackColor = Color.Transparent;
      resources.ApplyResources(minimizeLabel, "minimizeLabel");
      minimizeLabel.ForeColor = Color.Gray;
      minimizeLabel.Name = "minimizeLabel";
      minimizeLabel.Click += new EventHandler(OnMinimizeLabelClick);
      minimizeLabel.MouseEnter += new EventHandler(OnLabelMouseEnter);
      minimizeLabel.MouseLeave += new EventHandler(OnLabelMouseLeave);
      //
      // copyrightLabel
      // 
      copyrightLabel.BackColor = Color.Transparent;
      resources.ApplyResources(copyrightLabel, "copyrightLabel");
      copyrightLabel.ForeColor = Color.Gray;
      copyrightLabel.Name = "copyrightLabel";
      //
      // optionalLabel
      // 
      optionalLabel.BackColor = Color.Transparent;
      resources.ApplyResources(optionalLabel, "optionalLabel");
      optionalLabel.ForeColor = Color.Gray;
      optionalLabel.Name = "optionalLabel";
      //
      // editionLabel
      // 
      editionLabel.BackColor = Color.Transparent;
      editionLabel.FlatStyle = FlatStyle.Flat;
      resources.ApplyResources(editionLabel, "editionLabel");
      editionLabel.ForeColor = Color.Black;
      editionLabel.Name = "editionLabel";
      //
      // versionLabel
      // 
      versionLabel.BackColor = Color.Transparent;
      resources.ApplyResources(versionLabel, "versionLabel");
      versionLabel.ForeColor = Color.Gray;
      versionLabel.Name = "versionLabel";
      // 
      // SplashForm
      // 
      resources.ApplyResources(this, "$this");
      AutoScaleMode = AutoScaleMode.Font;
      BackColor = Color.Magenta;
      ControlBox = false;
      Controls.Add(backgroundPanel);
      DoubleBuffered = true;
      FormBorderStyle = FormBorderStyle.None;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "SplashForm";
      ShowIcon = false;
      ShowInTaskbar = false;
      SizeChanged += new EventHandler(OnSizeChanged);
      ((ISupportInitialize)applicationIcon).EndInit();
      backgroundPanel.ResumeLayout(false);
      ResumeLayout(false);
    }

    /// <summary>
    /// Gets the application's icon.
    /// </summary>
    /// <returns>The application's icon.</returns>
    private static Icon GetIcon()
    {
      // The executable's own module is loaded so its icon group resource can be read.
      IntPtr handleModule;
      try { handleModule = NativeMethods.LoadLibraryEx(Application.ExecutablePath, 0, 0x00000002); }
      // Without kernel32 (Mono) the icon that the system associates with the executable is used.
      catch (EntryPointNotFoundException) { return Icon.ExtractAssociatedIcon(Application.ExecutablePath); }
      var size = 256;
      // It first asks for a 256-pixel icon and falls back to 48 pixels. It returns null if neither
      // can be loaded.
      var handleIcon = NativeMethods.LoadImage(handleModule, NativeMethods.cIconGroup, 1, size, size, 0x00008000);
      if (handleIcon == IntPtr.Zero)
      {
        size = 48;
        handleIcon = NativeMethods.LoadImage(handleModule, NativeMethods.cIconGroup, 1, size, size, 0x00008000);
        if (handleIcon == IntPtr.Zero)
          return null;
      }

      return Icon.FromHandle(handleIcon);
    }

    /// <summary>
    /// Gets the region based on a given bitmap.
    /// </summary>
    /// <param name="pBitmap">The bitmap to base the region off of.</param>
    /// <returns>The region representing the regions of the given bitmap.</returns>
    private static Region GetRegion(Bitmap pBitmap)
    {
      // Each pixel with any alpha above zero adds a 1x1 rectangle, so the form's clickable and
      // visible shape follows the non-transparent pixels of the background image. This visits
      // every pixel once; a 400x300 image means 120,000 GetPixel calls during construction.
      using (var path = new GraphicsPath())
      {
        for (var x = 0; x < pBitmap.Width; ++x)
          for (var y = 0; y < pBitmap.Height; ++y)
            if (pBitmap.GetPixel(x, y).A > 0)
              path.AddRectangle(new Rectangle(x, y, 1, 1));
        return new Region(path);
      }
    }

    /// <summary>
    /// Gets the version of the application as a string.
    /// </summary>
    /// <returns>The version of the application as a string.</returns>
    private static String GetVersionAsString()
    {
      // new Version throws if ProductVersion does not parse as a dotted numeric version.
      var version = new Version(Application.ProductVersion);
      return (version.Build <= 0) ?
        "Version: {0}.{1}".FormatString(version.Major, version.Minor) :
        "Version: {0}.{1}.{2}".FormatString(version.Major, version.Minor, version.Build);
    }

    /// <summary>
    /// Attempts to write the exception to the event log.
    /// </summary>
    /// <param name="pException">Exception to write to the event log.</param>
    private static void WriteExceptionToEventLog(Exception pException)
    {
      // EventLog.WriteEntry uses the product name as the event source. Writing to it can itself
      // throw if that source is not registered and cannot be created.
      EventLog.WriteEntry(Application.ProductName, pException.ToString(), EventLogEntryType.Error);
    }

    /// <summary>
    /// When the backgroundPanel receives a left mouse button down, move the cursor to match and pass the message along.
    /// </summary>
    /// <param name="sender">Not used in this method.</param>
    /// <param name="e">Contains data about the mouse that triggered this method.</param>
    private void OnBackgroundPanelMouseDown(Object sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Left)
        return;
      // The cursor is reset in finally, so it returns to default even if a native call throws.
      Cursor.Current = Cursors.SizeAll;
      try
      {
        // Releasing mouse capture and then sending a non-client left-button-down on the caption
        // area makes Windows run its own window drag. This lets the borderless form be moved by
        // dragging the panel.
        NativeMethods.ReleaseCapture();
        NativeMethods.SendMessage(Handle, NativeMethods.WM_NCLBUTTONDOWN, NativeMethods.HT_CAPTION, 0);
      }
      finally { Cursor.Current = Cursors.Default; }
    }

    /// <summary>
    /// When the closeLabel is clicked, shutdown the application.
    /// </summary>
    /// <param name="sender">Not used in this method.</param>
    /// <param name="e">Not used in this method.</param>
    private void OnCloseLabelClick(Object sender, EventArgs e)
    {
      // This ends the whole application's message loops, not only the splash screen.
      Application.Exit();
    }

    /// <summary>
    /// When the destructionTimer Tick occurs, kill the splash screen.
    /// </summary>
    /// <param name="pSender">The object that triggered this event.</param>
    /// <param name="pArgs">Contains the event data.</param>
    private void OnDestructionTimerTick(Object pSender, EventArgs pArgs)
    {
      MethodInvoker method = null;
      // Tick is normally raised on the UI thread. The marshalled path is taken only when invoke is
      // required and a handle exists to invoke on.
      if (InvokeRequired)
      {
        if (IsHandleCreated)
        {
          method = delegate
          {
            DestructionTimer.Enabled = false;
            // Stopping the timer first keeps a second tick from closing again.
            SplashScreen.Close(0);
          };
          Invoke(method);
          return;
        }
      }
      DestructionTimer.Enabled = false;
      SplashScreen.Close(0);
    }

    /// <summary>
    /// When a label receives a mouse enter, set the forecolor to black.
    /// </summary>
    /// <param name="sender">The object that sent the event.</param>
    /// <param name="e">Not used in this method.</param>
    private void OnLabelMouseEnter(object sender, EventArgs e)
    {
      (sender as Label).ForeColor = Color.Black;
    }

    /// <summary>
    /// When a label receives a mouse leave, set the forecolor to gray.
    /// </summary>
    /// <param name="sender">The object that sent the event.</param>
    /// <param name="e">Not used in this method.</param>
    private void OnLabelMouseLeave(object sender, EventArgs e)
    {
      (sender as Label).ForeColor = Color.Gray;
    }

    /// <summary>
    /// When the minimizeLabel is clicked, hide the splash screen.
    /// </summary>
    /// <param name="sender">Not used in this method.</param>
    /// <param name="e">Not used in this method.</param>
    private void OnMinimizeLabelClick(Object sender, EventArgs e)
    {
      // The form is hidden but not closed. It stays alive until CloseSplash or DoClose closes it.
      Hide();
    }

    /// <summary>
    /// When the spashscreen form changes in Size, resize the region to match.
    /// </summary>
    /// <param name="sender">The object that sent this event.</param>
    /// <param name="e">Event data to send.</param>
    private void OnSizeChanged(Object sender, EventArgs e)
    {
      // With no region or no background image there is nothing to scale. The same-size check skips
      // the case where the form matches the image exactly.
      if (Region == null || backgroundPanel.BackgroundImage == null || backgroundPanel.BackgroundImage.Size == Size)
        return;
      using (var matrix = new Matrix())
      {
        // The region is scaled from image size to form size minus one pixel on each axis. For
        // example, a 400x300 image on a 601x451 form scales by 600/400 = 1.5 and 450/300 = 1.5.
        // Region.Transform changes the current region in place, so every size change scales the
        // region that is already there.
        matrix.Scale((float)(Size.Width - 1) / backgroundPanel.BackgroundImage.Width, (float)(Size.Height - 1) / backgroundPanel.BackgroundImage.Height);
        Region.Transform(matrix);
      }
    }

    /// <summary>
    /// When the url label receives a doubleclick, open the user's default browser and load the product's URL.
    /// </summary>
    /// <param name="sender">Not used in this method.</param>
    /// <param name="e">Not used in this method.</param>
    private void OnUrlDoubleClick(Object sender, EventArgs e)
    {
      // An empty or null URL does nothing. Otherwise Process.Start passes the URL to the shell,
      // which opens the default handler.
      if (String.IsNullOrEmpty(m_URL))
        return;
      Process.Start(m_URL);
    }

    /// <summary>
    /// When form exiting, signify that application is exiting
    /// </summary>
    /// <param name="sender">Not used in this form.</param>
    /// <param name="e">Not used in this form.</param>
    private void SplashForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      m_Closing = true;
    }
    #endregion Methods - Private & Protected


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    #region Methods - Public
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    /// <summary>
    /// Closes the splashform after a given delay (if any).
    /// </summary>
    /// <param name="pDelay">Ammount of time in milliseconds to wait before closing.</param>
    public void CloseSplash(int pDelay)
    {
      // A delay of zero or less closes right away. A positive delay becomes the timer interval in
      // milliseconds and is handled by OnDestructionTimerTick.
      if (pDelay > 0)
      {
        DestructionTimer.Interval = pDelay;
        DestructionTimer.Enabled = true;
      }
      else
        DoClose();
    }


    /// <summary>
    /// Performs the closing of the form.
    /// </summary>
    public void DoClose()
    {
      // m_Closing is set in FormClosing, so repeated or late close requests return early instead
      // of closing twice.
      if (m_Closing == true) return;
      try
      {
        // Close must run on the thread that owns the form. Other threads marshal through Invoke
        // when a handle exists.
        if (InvokeRequired == false)
          Close();
        else
        {
          MethodInvoker method = null;
          if (IsHandleCreated)
          {
            if (method == null)
              method = () => Close();

            Invoke(method);
          }
          else
            Close();
        }
      }
      catch (InvalidOperationException) { }
    }


    /// <summary>
    /// Hides the application's taskbar button.
    /// </summary>
    public void HideApplicationTaskbarButton()
    {
      ShowInTaskbar = false;
    }


    /// <summary>
    /// Shows the splashform animation.
    /// </summary>
    public void ShowSplash()
    {
      // Application.Run starts a message loop on the calling thread and blocks until this form
      // closes. This is why the other members marshal to the form's thread.
      Application.Run(this);
    }
    #endregion Methods - Public


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    #region Properties - Public
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    /// <summary>
    /// Sets the application's icon.
    /// </summary>
    public Icon ApplicationIcon
    {
      set
      {
        // A null icon, for example when GetIcon finds no icon group, leaves the designer image in
        // place.
        if (value == null)
          return;
        applicationIcon.Image = value.ToBitmap();
        // Update forces an immediate repaint, because the loading thread may keep the message loop
        // from painting for a while.
        Update();
      }
    }


    /// <summary>
    /// Gets/sets the application's copyright.
    /// </summary>
    public String Copyright
    {
      get { return copyrightLabel.Text; }
      set
      {
        try
        {
          // Text updates go through InvokeEX so they can be made from a loading thread.
          // InvalidOperationException is logged to the event log rather than rethrown, so a failed
          // status update never stops loading.
          this.InvokeEX(() =>
          {
            copyrightLabel.Text = value;
            Update();
          });
        }
        catch (InvalidOperationException e) { WriteExceptionToEventLog(e); }
      }
    }


    /// <summary>
    /// Gets/sets the application's edition.
    /// </summary>
    public String Edition
    {
      get { return editionLabel.Text; }
      set
      {
        try
        {
          this.InvokeEX(() =>
          {
            editionLabel.Text = value;
            Update();
          });
        }
        catch (InvalidOperationException e) { WriteExceptionToEventLog(e); }
      }
    }


    /// <summary>
    /// Gets/sets the application's optional field.
    /// </summary>
    public String Optional
    {
      get { return optionalLabel.Text; }
      set
      {
        try
        {
          this.InvokeEX(() =>
          {
            optionalLabel.Text = value;
            Update();
          });
        }
        catch (InvalidOperationException e) { WriteExceptionToEventLog(e); }
      }
    }


    /// <summary>
    /// Gets/sets the application's status message.
    /// </summary>
    public String StatusMessage
    {
      get { return statusLabel.Text; }
      set
      {
        try
        {
          this.InvokeEX(() =>
          {
            statusLabel.Text = value;
            Update();
          });
        }
        catch (InvalidOperationException e) { WriteExceptionToEventLog(e); }
      }
    }


    /// <summary>
    /// Gets/sets the title of the form.
    /// </summary>
    public String Title
    {
      get { return titleLabel.Text; }
      set
      {
        try
        {
          this.InvokeEX(() =>
          {
            titleLabel.Text = value;
            Update();
          });
        }
        catch (InvalidOperationException e) { WriteExceptionToEventLog(e); }
      }
    }


    /// <summary>
    /// Gets/sets the URL for the application.
    /// </summary>
    public String URL
    {
      get { return m_URL; }
      set { m_URL = value; }
    }


    /// <summary>
    /// Gets/sets the version of the application.
    /// </summary>
    public String Version
    {
      get { return versionLabel.Text; }
      set
      {
        try
        {
          this.InvokeEX(() =>
          {
            versionLabel.Text = value;
            Update();
          });
        }
        catch (InvalidOperationException e) { WriteExceptionToEventLog(e); }
      }
    }
    #endregion Properties - Public


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    #region Fields - Private
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    private Boolean m_Closing;
    private String m_URL;
    private IContainer components;
    private Label statusLabel;
    private Label titleLabel;
    private PictureBox applicationIcon;
    private Timer DestructionTimer;
    private Panel backgroundPanel;
    private Label versionLabel;
    private Label optionalLabel;
    private Label editionLabel;
    private Label copyrightLabel;
    private Label closeLabel;
    private Label minimizeLabel;
    private Label urlLabel;
    #endregion Fields - Private


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    #region Nested Classes
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    private static class NativeMethods
    {
      public static readonly IntPtr cIconGroup = new IntPtr(32512);

      public const int WM_NCLBUTTONDOWN = 0x00A1;
      public const int HT_CAPTION = 0x0002;

      [SecurityCritical]
      [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
      public static extern IntPtr LoadLibraryEx(String lpwLibFileName, uint hFile, uint dwFlags);

      [SecurityCritical]
      [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
      public static extern IntPtr LoadImage(IntPtr hinst, IntPtr lpszName, uint uType, int cxDesired, int cyDesired, uint fuLoad);

      [SecurityCritical]
      [DllImport("user32.dll", EntryPoint = "SendMessage")]
      public static extern int SendMessage([In] IntPtr hWnd, [In] int Msg, [In] int wParam, [In] int lParam);

      [SecurityCritical]
      [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
      public static extern bool ReleaseCapture();
    }
    #endregion Nested Classes
  }
}
