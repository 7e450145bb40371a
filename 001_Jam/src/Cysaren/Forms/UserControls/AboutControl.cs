/*
 * Fills an about panel from the shared core object and wires each link to its URL. The constructor
 * formats label texts whose resource values act as format templates, then gives each URL link a
 * copy/open context menu. On Load, the product type picks the license section: registration shows
 * customer ID and key, trial shows remaining days, and anything else hides the license table and
 * shrinks the control. Clicks and menu items both go through GetUrl and then OpenUrl, which falls
 * back to the clipboard when launching fails. Changing the key raises LicenseKeyChanged only when
 * the serial dialog reports true.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

using Jam.Forms.CheckForUpdate;
using Jam.Forms.UserForms;
using Jam.IO;
using Jam.Security;

using Jam.Properties;

namespace Jam.Forms.UserControls
{
    /// <summary>
    /// This user control is used in the about dialog
    /// </summary>
    public class AboutControl : UserControl
    {
        #region Public Events

        /// <summary>
        /// This event is raised when the customer changed the license key
        /// </summary>
        public event EventHandler LicenseKeyChanged;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// The constructor
        /// </summary>
        public AboutControl()
        {
            // InitializeComponent has to run first: every later step writes to controls it
            // creates, and the texts it loads from resources are the templates that SetTextValues
            // fills in.
            this.InitializeComponent();

            // Without a core object, or inside the designer, the control keeps its raw resource
            // texts and gets no context menus, since SetTextValues reads the core object.
            if (BrineFen.CoreObject == null || this.IsInDesignMode) return;

            // Set the correct text values (product name, version, ...)
            this.SetTextValues();

            // Add a context menu to the link labels for copying the URL to the clipboard
            this.AddContextMenu(this.linkLabelEmail);
            this.AddContextMenu(this.linkLabelInternet);
            this.AddContextMenu(this.linkLabelOrderingOrCustomerArea);
            this.AddContextMenu(this.linkLabelProductPage);
            this.AddContextMenu(this.linkLabelSupport);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns whether the current mode is design mode (in the designer)
        /// </summary>
        private bool IsInDesignMode
        {
            // DesignMode depends on the control's site, which is not yet set while the constructor
            // runs, so the designer host service and the license usage mode are checked as well.
            get { return this.DesignMode || this.GetService(typeof(IDesignerHost)) != null || LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns the icon associated with the assembly (executing file)
        /// </summary>
        private static Image GetAssemblyIcon()
        {
            // GetEntryAssembly can return null, for example when managed code is hosted from
            // unmanaged code; the method then returns null and the logo box stays empty.
            Assembly lAssembly = Assembly.GetEntryAssembly();
            if (lAssembly != null)
            {
                Icon lAssemblyIcon = Icon.ExtractAssociatedIcon(lAssembly.Location);
                if (lAssemblyIcon != null)
                    return lAssemblyIcon.ToBitmap();
            }
            return null;
        }

        /// <summary>
        /// Converts the WPF image of the core object to a bitmap (a method of its own, so that the WPF
        /// imaging types are only loaded when an image is set)
        /// </summary>
        private static Image ToBitmap(System.Windows.Media.ImageSource pImage)
        {
            // The WPF image is encoded to PNG in memory and decoded again by GDI+; the cast below
            // needs the source to be a BitmapSource, and any other ImageSource kind throws
            // InvalidCastException.
            System.Windows.Media.Imaging.PngBitmapEncoder lEncoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            lEncoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create((System.Windows.Media.Imaging.BitmapSource)pImage));
            using (System.IO.MemoryStream lStream = new System.IO.MemoryStream())
            {
                lEncoder.Save(lStream);
                // The copy keeps the bitmap usable after the stream is closed.
                using (Bitmap lBitmap = new Bitmap(lStream))
                    return new Bitmap(lBitmap);
            }
        }

        /// <summary>
        /// Adds the context menu with the copy and open URL menu items to the specified link label
        /// </summary>
        private void AddContextMenu(LinkLabel pLinkLabel)
        {
            // Each label gets its own menu, and each delegate captures its own pLinkLabel, so the
            // items act on the label they are attached to.
            ContextMenuStrip lContextMenu = new ContextMenuStrip();

            ToolStripMenuItem lStripMenuItem = new ToolStripMenuItem(Properties.Resources.AboutDialog_CopyURL);
            lStripMenuItem.Click += delegate(object pSender, EventArgs pArgs) { this.CopyUrlToClipboard(pLinkLabel); };
            lContextMenu.Items.Add(lStripMenuItem);

            lStripMenuItem = new ToolStripMenuItem(Properties.Resources.AboutDialog_OpenURL);
            lStripMenuItem.Click += delegate(object pSender, EventArgs pArgs) { this.OpenUrl(pLinkLabel); };
            lContextMenu.Items.Add(lStripMenuItem);
            pLinkLabel.ContextMenuStrip = lContextMenu;
        }

        /// <summary>
        /// Copies the URL of the LinkLabel to the Windows clipboard
        /// </summary>
        private void CopyUrlToClipboard(LinkLabel pLinkLabel)
        {
            if (pLinkLabel == null) return;
            // The copied text is whatever GetUrl returns, so the support and ordering labels copy
            // their built URL rather than their displayed text.
            Clipboard.SetText(this.GetUrl(pLinkLabel));
        }

        /// <summary>
        /// Returns the URL behind this link control
        /// </summary>
        private string GetUrl(LinkLabel pLinkLabel)
        {
            string lUrl;

            // Control does not override Equals, so this compares instances, and only the two named
            // label fields take the special branches.
            if (pLinkLabel.Equals(this.linkLabelSupport))
            {
                // The support URL is rebuilt on every call and ignores the label's displayed text;
                // its query carries the resource language code, the article number and the
                // version.
                lUrl = String.Format(CultureInfo.CurrentCulture,
                                     "https://www.vendor.example/customers/contact.php?language={0}&article_no={1}&version_no={2}",
                                     Resources.TwoLetterIsoCode,
                                     BrineFen.CoreObject.ArticleNumber,
                                     BrineFen.CoreObject.Version);
                return lUrl;
            }
            if (pLinkLabel.Equals(this.linkLabelOrderingOrCustomerArea))
            {
                // Full versions get the customer index page; any other version gets the prices
                // page with the article group id added as a second query value.
                if (BrineFen.CoreObject.IsFullVersion)
                    lUrl = String.Format(CultureInfo.CurrentCulture, "https://www.vendor.example/customers/index.php?language={0}", Resources.TwoLetterIsoCode);
                else
                    lUrl = String.Format(CultureInfo.CurrentCulture, "http://www.vendor.example/customers/prices.php?language={0}&article_group_id={1}", Resources.TwoLetterIsoCode,
                        BrineFen.CoreObject.ArticleGroupId);
                return lUrl;
            }
            // Default: Return the URL value saved in the LinkLabel
            return pLinkLabel.Text;
        }

        /// <summary>
        /// This method is called when the customer click on the link label of the license type.
        /// In this case he has the opportunity to change the license key
        /// </summary>
        private void OnLinkLabelChangeKeyLinkClicked(object pSender, LinkLabelLinkClickedEventArgs pEventArgs)
        {
            // A null result and a false result both leave the event unraised; only true signals a
            // changed key to subscribers.
            bool? lResult = Armadillo.Instance.QuerySerialDialog();
            if (lResult.HasValue)
            {
                if (lResult.Value == true)
                    if (LicenseKeyChanged != null)
                        LicenseKeyChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// This method is called when the customer click on the check for update link label
        /// </summary>
        private void OnLinkLabelCheckForUpdateLinkClicked(object pSender, LinkLabelLinkClickedEventArgs pEventArgs)
        {
            // Passing this control's handle gives the update dialog an owner window.
            CheckForUpdate.CheckForUpdate.ShowDialog(this.Handle);
        }

        /// <summary>
        /// This method is called when the about control is shown
        /// </summary>
        private void OnLoad(object pSender, EventArgs pEvent)
        {
            // Load can fire in the designer as well, so the same check as in the constructor is
            // repeated here.
            if (this.IsInDesignMode) return;

            // Registration and trial return early, so only the freeware and default path reaches
            // the parent form adjustment below.
            switch (BrineFen.CoreObject.ProductType)
            {
                case ProductType.Registration:
                    this.labelCustomerValue.Text = Armadillo.Instance.EmbeddedUserIDAsString();
                    this.labelInstallationKeyValue.Text = Armadillo.Instance.ProductKey();
                    this.panelArmadillo.Visible = true;
                    this.labelOrderingOrCustomerArea.Text = Resources.AboutDialog_CustomerArea;
                    // This text is display only: clicking or copying still goes through GetUrl,
                    // which builds this label's URL from IsFullVersion.
                    this.linkLabelOrderingOrCustomerArea.Text = String.Format(CultureInfo.CurrentCulture, "http://www.vendor-{0}.example/customers", Resources.DomainSuffix);
                    return;

                case ProductType.Trial:
                    // The days label is formatted before the trial panel becomes visible.
                    this.SetRemainingDays();
                    this.panelTrial.Visible = true;
                    return;

                case ProductType.Freeware:
                default:
                    this.tableLayoutPanelLicense.Visible = false;
                    // The control shrinks to the top picture, the main table and a 10 pixel
                    // margin; with a picture 80 pixels high and a table 200 pixels high, the
                    // height becomes 290.
                    this.Height = this.pictureBox1.Height + this.tableLayoutPanelMain.Height + 10;
                    // The product logo was already set by SetTextValues and is reused in the main
                    // table, because the license table holding pBProductLogo is now hidden.
                    this.pBLogoFreeware.Image = this.pBProductLogo.Image;
                    this.pBLogoFreeware.Visible = true;
                    break;
            }

            // If the parent window is an information window (this means if the about control is shown inside an information
            // window).
            // In this case the buttons needed to be shown.
            if (this.ParentForm != null && this.ParentForm is InformationForm)
            {
                InformationForm lForm = this.ParentForm as InformationForm;
                if (lForm != null)
                {
                    // The hosting form shrinks by the height of the hidden license table, and
                    // BringToFront puts its OK button at the top of the z-order within its parent.
                    lForm.Height -= this.tableLayoutPanelLicense.Height;
                    lForm.ButtonOk.BringToFront();
                }
            }
        }

        /// <summary>
        /// This method is called when the customer clicks on an url link
        /// </summary>
        private void OnUrlLinkClicked(object pSender, LinkLabelLinkClickedEventArgs pEventArgs)
        {
            // Clicks with other buttons are ignored here; the context menu added in the
            // constructor covers copying and opening.
            if (pEventArgs.Button != MouseButtons.Left)
                return;

            // The as-cast yields null for a sender that is not a LinkLabel, and OpenUrl returns at
            // once on null.
            this.OpenUrl(pSender as LinkLabel);
        }

        /// <summary>
        /// Opens the URL of the LinkLabel via Shell.Execute
        /// </summary>
        private void OpenUrl(LinkLabel pLinkLabel)
        {
            if (pLinkLabel == null) return;
            string lUrl = this.GetUrl(pLinkLabel);
            // For the email label the result of GetUrl is replaced by a mailto URL built from the
            // displayed address.
            if (pLinkLabel.Equals(this.linkLabelEmail))
            {
                lUrl = "mailto:" + pLinkLabel.Text;
                // If outlook is the default mail program, close this dialog, because outlook is so stupid that
                // open a new message over  this dialog (and not in foreground)
                if (Process.GetCurrentProcess().ProcessName == "OUTLOOK")
                    Parent.Visible = false;
            }

            // Only Win32Exception is caught here, so any other exception from Files.Exec reaches
            // the caller of the click handler.
            try
            {
                Files.Exec(lUrl);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Check whether we opened the email client
                if (lUrl.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
                {
                    // After a mail failure, the plain address is copied without the mailto prefix.
                    MessageBox.Show(Resources.AboutDialog_OpenMailClientError, String.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Clipboard.SetText(pLinkLabel.Text);
                }
                else
                {
                    MessageBox.Show(Resources.AboutDialog_OpenBrowserError, String.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // After a browser failure, the full built URL is copied, so the user can paste
                    // it into a browser by hand.
                    Clipboard.SetText(lUrl);
                }
            }
        }

        /// <summary>
        /// Sets the number of remaining trial days
        /// </summary>
        private void SetRemainingDays()
        {
            // -1 remains when there is no Trial instance, and like 0 it selects the NoDaysLeft
            // text.
            int lDaysLeft = -1;
            if (Trial.Instance != null)
                lDaysLeft = Trial.Instance.DaysLeft;

            // The label's resource text is a template; with 5 days left, its {0} becomes 5.
            // Formatting replaces the template, so a second call would find no placeholder to
            // fill.
            this.labelDays.Text = lDaysLeft > 0 ? String.Format(CultureInfo.CurrentCulture, this.labelDays.Text, lDaysLeft) : Resources.NoDaysLeft;
        }

        /// <summary>
        /// Sets the given texts (product name and version) to the controls
        /// </summary>
        private void SetTextValues()
        {
            string lVersion = String.Format(CultureInfo.CurrentCulture, "{0} ({1})", BrineFen.CoreObject.VersionShort, BrineFen.CoreObject.Version);

            this.Text = BrineFen.CoreObject.Product;
            this.labelApplicationName.Text = BrineFen.CoreObject.Product;
            this.labelCopyright.Text = String.Format(CultureInfo.CurrentCulture, this.labelCopyright.Text, DateTime.Now.Year);
            this.labelEdition.Text = BrineFen.CoreObject.Edition;
            this.labelVersion.Text = String.Format(CultureInfo.CurrentCulture, this.labelVersion.Text, lVersion);
            // A WPF image set on the core object takes precedence; otherwise the entry assembly's
            // file icon is used, and the result is null when neither exists.
            this.pBProductLogo.Image = BrineFen.CoreObject.Image != null ? AboutControl.ToBitmap(BrineFen.CoreObject.Image) : AboutControl.GetAssemblyIcon();
            // The email template takes ProductVarName as {0} and the domain suffix as {1}.
            this.linkLabelEmail.Text = String.Format(CultureInfo.CurrentCulture, this.linkLabelEmail.Text, BrineFen.CoreObject.ProductVarName, Properties.Resources.DomainSuffix);
            this.linkLabelInternet.Text = String.Format(CultureInfo.CurrentCulture, this.linkLabelInternet.Text, Properties.Resources.DomainSuffix);
            this.linkLabelOrderingOrCustomerArea.Text = String.Format(CultureInfo.CurrentCulture, this.linkLabelOrderingOrCustomerArea.Text, Properties.Resources.DomainSuffix);
            // The product page template uses the lowercase ProductVarName as its second value.
            this.linkLabelProductPage.Text = String.Format(CultureInfo.CurrentCulture, this.linkLabelProductPage.Text, Properties.Resources.DomainSuffix,
                BrineFen.CoreObject.ProductVarName.ToLowerInvariant());
            this.linkLabelSupport.Text = String.Format(CultureInfo.CurrentCulture, this.linkLabelSupport.Text, Properties.Resources.DomainSuffix);
        }

        /// <summary>
        /// This method is called when the control should be disposed
        /// </summary>
        /// <param name="disposing">True when the control should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            // Only the components container is released here; child controls are disposed by the
            // base class.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The method is the designer - generated initialization method
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources;
            resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutControl));
            this.labelVersion = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.linkLabelSupport = new System.Windows.Forms.LinkLabel();
            this.linkLabelOrderingOrCustomerArea = new System.Windows.Forms.LinkLabel();
            this.labelEMail = new System.Windows.Forms.Label();
            this.labelSupport = new System.Windows.Forms.Label();
            this.labelOrderingOrCustomerArea = new System.Windows.Forms.Label();
            this.labelCysarenSoft = new System.Windows.Forms.Label();
            this.linkLabelEmail = new System.Windows.Forms.LinkLabel();
            this.labelApplicationName = new System.Windows.Forms.Label();
            this.labelCopyright = new System.Windows.Forms.Label();
            this.linkLabelInternet = new System.Windows.Forms.LinkLabel();
            this.lInternet = new System.Windows.Forms.Label();
            this.labelCustomerValue = new System.Windows.Forms.Label();
            this.pBProductLogo = new System.Windows.Forms.PictureBox();
            this.linkLabelProductPage = new System.Windows.Forms.LinkLabel();
            this.labelProductPage = new System.Windows.Forms.Label();
            this.labelLicenseInfo = new System.Windows.Forms.Label();
            this.labelCustomer = new System.Windows.Forms.Label();
            this.labelInstallationKey = new System.Windows.Forms.Label();
            this.labelInstallationKeyValue = new System.Windows.Forms.Label();
            this.linkLabelNewKey = new System.Windows.Forms.LinkLabel();
            this.labelEdition = new System.Windows.Forms.Label();
            this.panelArmadillo = new System.Windows.Forms.Panel();
            this.tableLayoutPanelArmadillo = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.linkLabelcheckForUpdate = new System.Windows.Forms.LinkLabel();
            this.tableLayoutPanelLicense = new System.Windows.Forms.TableLayoutPanel();
            this.panelExtendedInfos = new System.Windows.Forms.Panel();
            this.panelTrial = new System.Windows.Forms.Panel();
            this.tableLayoutPanelTrial = new System.Windows.Forms.TableLayoutPanel();
            this.labelTrial = new System.Windows.Forms.Label();
            this.labelDays = new System.Windows.Forms.Label();
            this.pBLogoFreeware = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBProductLogo)).BeginInit();
            this.panelArmadillo.SuspendLayout();
            this.tableLayoutPanelArmadillo.SuspendLayout();
            this.tableLayoutPanelMain.SuspendLayout();
            this.tableLayoutPanelLicense.SuspendLayout();
            this.panelExtendedInfos.SuspendLayout();
            this.panelTrial.SuspendLayout();
            this.tableLayoutPanelTrial.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBLogoFreeware)).BeginInit();
            this.SuspendLayout();
            // 
            // labelVersion
            // 
            this.labelVersion.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelVersion, "labelVersion");
            this.labelVersion.Name = "labelVersion";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Image = global::Jam.Properties.Resources.CYSAREN_Logo_AboutDialog;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // linkLabelSupport
            // 
            resources.ApplyResources(this.linkLabelSupport, "linkLabelSupport");
            this.linkLabelSupport.LinkColor = System.Drawing.Color.DarkBlue;
            this.linkLabelSupport.Name = "linkLabelSupport";
            this.linkLabelSupport.TabStop = true;
            this.linkLabelSupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnUrlLinkClicked);
            // 
            // linkLabelOrderingOrCustomerArea
            // 
            resources.ApplyResources(this.linkLabelOrderingOrCustomerArea, "linkLabelOrderingOrCustomerArea");
            this.linkLabelOrderingOrCustomerArea.LinkColor = System.Drawing.Color.DarkBlue;
            this.linkLabelOrderingOrCustomerArea.Name = "linkLabelOrderingOrCustomerArea";
            this.linkLabelOrderingOrCustomerArea.TabStop = true;
            this.linkLabelOrderingOrCustomerArea.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnUrlLinkClicked);
            // 
            // labelEMail
            // 
            resources.ApplyResources(this.labelEMail, "labelEMail");
            this.labelEMail.Name = "labelEMail";
            // 
            // labelSupport
            // 
            resources.ApplyResources(this.labelSupport, "labelSupport");
            this.labelSupport.Name = "labelSupport";
            // 
            // labelOrderingOrCustomerArea
            // 
            resources.ApplyResources(this.labelOrderingOrCustomerArea, "labelOrderingOrCustomerArea");
            this.labelOrderingOrCustomerArea.Name = "labelOrderingOrCustomerArea";
            // 
            // labelCysarenSoft
            // 
            resources.ApplyResources(this.labelCysarenSoft, "labelCysarenSoft");
            this.labelCysarenSoft.Name = "labelCysarenSoft";
            // 
            // linkLabelEmail
            // 
            resources.ApplyResources(this.linkLabelEmail, "linkLabelEmail");
            this.linkLabelEmail.LinkColor = System.Drawing.Color.DarkBlue;
            this.linkLabelEmail.Name = "linkLabelEmail";
            this.linkLabelEmail.TabStop = true;
            this.linkLabelEmail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnUrlLinkClicked);
            // 
            // labelApplicationName
            // 
            resources.ApplyResources(this.labelApplicationName, "labelApplicationName");
            this.labelApplicationName.Name = "labelApplicationName";
            // 
            // labelCopyright
            // 
            resources.ApplyResources(this.labelCopyright, "labelCopyright");
            this.tableLayoutPanelMain.SetColumnSpan(this.labelCopyright, 2);
            this.labelCopyright.Name = "labelCopyright";
            // 
            // linkLabelInternet
            // 
            resources.ApplyResources(this.linkLabelInternet, "linkLabelInternet");
            this.linkLabelInternet.LinkColor = System.Drawing.Color.DarkBlue;
            this.linkLabelInternet.Name = "linkLabelInternet";
            this.linkLabelInternet.TabStop = true;
            this.linkLabelInternet.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnUrlLinkClicked);
            // 
            // lInternet
            // 
            resources.ApplyResources(this.lInternet, "lInternet");
            this.lInternet.Name = "lInternet";
            // 
            // labelCustomerValue
            // 
            resources.ApplyResources(this.labelCustomerValue, "labelCustomerValue");
            this.labelCustomerValue.Name = "labelCustomerValue";
            // 
            // pBProductLogo
            // 
            resources.ApplyResources(this.pBProductLogo, "pBProductLogo");
            this.pBProductLogo.Name = "pBProductLogo";
            this.pBProductLogo.TabStop = false;
            // 
            // linkLabelProductPage
            // 
            resources.ApplyResources(this.linkLabelProductPage, "linkLabelProductPage");
            this.linkLabelProductPage.LinkColor = System.Drawing.Color.DarkBlue;
            this.linkLabelProductPage.Name = "linkLabelProductPage";
            this.linkLabelProductPage.TabStop = true;
            this.linkLabelProductPage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnUrlLinkClicked);
            // 
            // labelProductPage
            // 
            resources.ApplyResources(this.labelProductPage, "labelProductPage");
            this.labelProductPage.Name = "labelProductPage";
            // 
            // labelLicenseInfo
            // 
            resources.ApplyResources(this.labelLicenseInfo, "labelLicenseInfo");
            this.labelLicenseInfo.Name = "labelLicenseInfo";
            // 
            // labelCustomer
            // 
            resources.ApplyResources(this.labelCustomer, "labelCustomer");
            this.labelCustomer.Name = "labelCustomer";
            // 
            // labelInstallationKey
            // 
            resources.ApplyResources(this.labelInstallationKey, "labelInstallationKey");
            this.labelInstallationKey.Name = "labelInstallationKey";
            // 
            // labelInstallationKeyValue
            // 
            resources.ApplyResources(this.labelInstallationKeyValue, "labelInstallationKeyValue");
            this.labelInstallationKeyValue.Name = "labelInstallationKeyValue";
            // 
            // linkLabelNewKey
            // 
            resources.ApplyResources(this.linkLabelNewKey, "linkLabelNewKey");
            this.linkLabelNewKey.LinkColor = System.Drawing.Color.DarkBlue;
            this.linkLabelNewKey.Name = "linkLabelNewKey";
            this.linkLabelNewKey.TabStop = true;
            this.linkLabelNewKey.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkLabelChangeKeyLinkClicked);
            // 
            // labelEdition
            // 
            this.labelEdition.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelEdition, "labelEdition");
            this.labelEdition.Name = "labelEdition";
            // 
            // panelArmadillo
            // 
            this.panelArmadillo.Controls.Add(this.tableLayoutPanelArmadillo);
            resources.ApplyResources(this.panelArmadillo, "panelArmadillo");
            this.panelArmadillo.Name = "panelArmadillo";
            // 
            // tableLayoutPanelArmadillo
            // 
            resources.ApplyResources(this.tableLayoutPanelArmadillo, "tableLayoutPanelArmadillo");
            this.tableLayoutPanelArmadillo.Controls.Add(this.linkLabelNewKey, 2, 1);
            this.tableLayoutPanelArmadillo.Controls.Add(this.labelCustomer, 0, 0);
            this.tableLayoutPanelArmadillo.Controls.Add(this.labelInstallationKeyValue, 1, 1);
            this.tableLayoutPanelArmadillo.Controls.Add(this.labelInstallationKey, 0, 1);
            this.tableLayoutPanelArmadillo.Controls.Add(this.labelCustomerValue, 1, 0);
            this.tableLayoutPanelArmadillo.Name = "tableLayoutPanelArmadillo";
            // 
            // tableLayoutPanelMain
            // 
            resources.ApplyResources(this.tableLayoutPanelMain, "tableLayoutPanelMain");
            this.tableLayoutPanelMain.Controls.Add(this.pBLogoFreeware, 0, 8);
            this.tableLayoutPanelMain.Controls.Add(this.linkLabelcheckForUpdate, 1, 8);
            this.tableLayoutPanelMain.Controls.Add(this.labelCysarenSoft, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.labelCopyright, 0, 1);
            this.tableLayoutPanelMain.Controls.Add(this.lInternet, 0, 3);
            this.tableLayoutPanelMain.Controls.Add(this.linkLabelProductPage, 1, 4);
            this.tableLayoutPanelMain.Controls.Add(this.labelEMail, 0, 7);
            this.tableLayoutPanelMain.Controls.Add(this.linkLabelSupport, 1, 6);
            this.tableLayoutPanelMain.Controls.Add(this.labelSupport, 0, 6);
            this.tableLayoutPanelMain.Controls.Add(this.labelProductPage, 0, 4);
            this.tableLayoutPanelMain.Controls.Add(this.linkLabelEmail, 1, 7);
            this.tableLayoutPanelMain.Controls.Add(this.linkLabelOrderingOrCustomerArea, 1, 5);
            this.tableLayoutPanelMain.Controls.Add(this.linkLabelInternet, 1, 3);
            this.tableLayoutPanelMain.Controls.Add(this.labelOrderingOrCustomerArea, 0, 5);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            // 
            // linkLabelcheckForUpdate
            // 
            resources.ApplyResources(this.linkLabelcheckForUpdate, "linkLabelcheckForUpdate");
            this.linkLabelcheckForUpdate.LinkColor = System.Drawing.Color.DarkBlue;
            this.linkLabelcheckForUpdate.Name = "linkLabelcheckForUpdate";
            this.linkLabelcheckForUpdate.TabStop = true;
            this.linkLabelcheckForUpdate.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkLabelCheckForUpdateLinkClicked);
            // 
            // tableLayoutPanelLicense
            // 
            resources.ApplyResources(this.tableLayoutPanelLicense, "tableLayoutPanelLicense");
            this.tableLayoutPanelLicense.Controls.Add(this.labelLicenseInfo, 0, 1);
            this.tableLayoutPanelLicense.Controls.Add(this.pBProductLogo, 0, 2);
            this.tableLayoutPanelLicense.Controls.Add(this.panelExtendedInfos, 1, 2);
            this.tableLayoutPanelLicense.Name = "tableLayoutPanelLicense";
            // 
            // panelExtendedInfos
            // 
            this.panelExtendedInfos.Controls.Add(this.panelArmadillo);
            this.panelExtendedInfos.Controls.Add(this.panelTrial);
            resources.ApplyResources(this.panelExtendedInfos, "panelExtendedInfos");
            this.panelExtendedInfos.Name = "panelExtendedInfos";
            // 
            // panelTrial
            // 
            this.panelTrial.Controls.Add(this.tableLayoutPanelTrial);
            resources.ApplyResources(this.panelTrial, "panelTrial");
            this.panelTrial.Name = "panelTrial";
            // 
            // tableLayoutPanelTrial
            // 
            resources.ApplyResources(this.tableLayoutPanelTrial, "tableLayoutPanelTrial");
            this.tableLayoutPanelTrial.Controls.Add(this.labelTrial, 0, 0);
            this.tableLayoutPanelTrial.Controls.Add(this.labelDays, 1, 0);
            this.tableLayoutPanelTrial.Name = "tableLayoutPanelTrial";
            // 
            // labelTrial
            // 
            resources.ApplyResources(this.labelTrial, "labelTrial");
            this.labelTrial.Name = "labelTrial";
            // 
            // labelDays
            // 
            resources.ApplyResources(this.labelDays, "labelDays");
            this.labelDays.Name = "labelDays";
            // 
            // pBLogoFreeware
            // 
            resources.ApplyResources(this.pBLogoFreeware, "pBLogoFreeware");
            this.pBLogoFreeware.Name = "pBLogoFreeware";
            this.pBLogoFreeware.TabStop = false;
            // 
            // AboutControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tableLayoutPanelLicense);
            this.Controls.Add(this.tableLayoutPanelMain);
            this.Controls.Add(this.labelEdition);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.labelApplicationName);
            this.Controls.Add(this.pictureBox1);
            resources.ApplyResources(this, "$this");
            this.Name = "AboutDialog";
            this.Load += new System.EventHandler(this.OnLoad);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBProductLogo)).EndInit();
            this.panelArmadillo.ResumeLayout(false);
            this.tableLayoutPanelArmadillo.ResumeLayout(false);
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelLicense.ResumeLayout(false);
            this.panelExtendedInfos.ResumeLayout(false);
            this.panelTrial.ResumeLayout(false);
            this.tableLayoutPanelTrial.ResumeLayout(false);
            this.tableLayoutPanelTrial.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBLogoFreeware)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Private Fields

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// labelVersion, labelCopyright, labelDays and the link labels hold format templates after
        /// InitializeComponent and are meant to be formatted once, by SetTextValues or
        /// SetRemainingDays.
        /// </summary>
        private Label labelVersion;
        private PictureBox pictureBox1;
        private LinkLabel linkLabelSupport;
        private LinkLabel linkLabelOrderingOrCustomerArea;
        private Label labelEMail;
        private Label labelSupport;
        private Label labelOrderingOrCustomerArea;
        private Label labelCysarenSoft;
        private LinkLabel linkLabelEmail;
        private Label labelApplicationName;
        private Label labelCopyright;
        private LinkLabel linkLabelInternet;
        private Label lInternet;
        private Label labelCustomerValue;
        private PictureBox pBProductLogo;
        private LinkLabel linkLabelProductPage;
        private Label labelProductPage;
        private Label labelLicenseInfo;
        private Label labelCustomer;
        private Label labelInstallationKey;
        private Label labelInstallationKeyValue;
        private LinkLabel linkLabelNewKey;
        private Label labelEdition;
        private TableLayoutPanel tableLayoutPanelArmadillo;
        /// <summary>
        /// OnLoad makes this panel visible for registration products and panelTrial visible for
        /// trials; no code here hides either of them again.
        /// </summary>
        private Panel panelArmadillo;
        private TableLayoutPanel tableLayoutPanelMain;
        private Panel panelTrial;
        private TableLayoutPanel tableLayoutPanelTrial;
        private Label labelTrial;
        private Label labelDays;
        private TableLayoutPanel tableLayoutPanelLicense;
        private Panel panelExtendedInfos;
        private LinkLabel linkLabelcheckForUpdate;
        /// <summary>
        /// Gets the product logo and is shown only on the freeware and default path of OnLoad.
        /// </summary>
        private PictureBox pBLogoFreeware;

        #endregion
    }
}
