#if !DotNet2
using System;
using System.Collections.Generic;
#endif
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Management;
using Jam.ExtensionMethods;
using Jam.Forms.ProgressControls;
using Jam.Net;
using Jam.Net.WMI;
using Jam.Properties;
using Jam.Reflection;
using Jam.ErrorReporting;

#pragma warning disable 1591

namespace Jam.Forms.UserControls
{
	[Obsolete("Take ownership and move to own or Cysaren.Forms assembly. (17.04.2015)")]
	public class RemoteInstallerControl : UserControl
	{
		private const int cImageListKeyBusy = 2;
		private const int cImageListKeyError = cImageListKeyInformation - 1;
		private const int cImageListKeyInformation = cImageListKeySuccess + 2;

		private const int cImageListKeySuccess = cImageListKeyBusy + 1;
		private const string cMSIErrorCodeAnotherVersionAlreadyInstalled = "Error code = 1638";
		private bool m_AllUsers = true;
		private TimeSpan m_ConnectionTimeout = new TimeSpan(0, 0, 3);
		private bool m_listPopulated;
		private string m_ProductName;
		private List<Prerequisite> m_prerequisite = new List<Prerequisite>();

		private IContainer components;
		private Panel LoginPanel;
		private MaskedTextBox PasswordMaskedTextBox;
		private Label UsernameLabel;
		private TextBox UsernameTextBox;
		private Label PasswordLabel;
		private NetComputerListView ComputersView;
		private Button InstallButton;
		private ProgressPanel progressPanel;
		private BackgroundWorker backgroundWorker;

		public RemoteInstallerControl()
		{
			InitializeComponent();

            // Set double-buffering for ListView to avoid jumping
            // around while checking its items
            ComputersView.GetType().GetProperty("DoubleBuffered",
                BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ComputersView, true, null);

            // Set double-buffering for ProgressPanel to avoid jumping
            progressPanel.GetType().GetProperty("DoubleBuffered",
                BindingFlags.Instance | BindingFlags.NonPublic).SetValue(progressPanel, true, null);

			InstallButton.Click += new EventHandler(this.OnInstallClick);

			ComputersView.SmallImageList.Images.Add(Resources.clock_16);
			ComputersView.SmallImageList.Images.Add(Resources.ok_16);
			ComputersView.SmallImageList.Images.Add(Resources.close_16);
			ComputersView.SmallImageList.Images.Add(SystemIcons.Information);
			ComputersView.ShowItemToolTips = true;
            progressPanel.ProgressBar.Minimum = 0;

			progressPanel.CancelButtonClicked += CheckIfProductIsInstalledBackgroundWorker_CancelButtonClicked;
			ComputersView.PopulateList();
		}

		#region Properties

		/// <summary>
		/// Gets/Sets if the program should be installed for all users on the remote machine
		/// </summary>
		[Category("Installation")]
		[Description("Should the program be installed for all users accounts on the remote machine."), DefaultValue(true)]
		public bool AllUsers
		{
			get
			{
				return m_AllUsers;
			}
			set
			{
				m_AllUsers = value;
			}
		}

		/// <summary>
		/// Gets/Sets the border style of the computer list
		/// </summary>
		[DefaultValue(BorderStyle.Fixed3D)]
		[Category("Appearance Computerlist")]
		public BorderStyle BorderStyleComputerlist
		{
			get
			{
				return ComputersView.BorderStyle;
			}
			set
			{
				ComputersView.BorderStyle = value;
			}
		}

		/// <summary>
		/// Gets/Sets the connection timeout.
		/// </summary>
		[Category("Installation")]
		[Description("Connection timeout parameter.")]
		public TimeSpan ConnectionTimeout
		{
			get
			{
				return m_ConnectionTimeout;
			}
			set
			{
				m_ConnectionTimeout = value;
			}
		}

		/// <summary>
		/// Gets/Sets the path to the installer executable
		/// </summary>
		[Category("Installation")]
		[Description("Path to the installer executable.")]
		public string InstallerPath { get; set; }

		public bool ListPopulated
		{
			get
			{
				return m_listPopulated;
			}
		}

		/// <summary>
		/// Defines which computers should be shown in the list.
		/// </summary>
		[DefaultValue(ComputerTypes.Both)]
		[Category("Appearance Computerlist")]
		public ComputerTypes ShowComputer
		{
			get
			{
				return ComputersView.ShowComputer;
			}
			set
			{
				ComputersView.ShowComputer = value;
			}
		}

		/// <summary>
		/// Flag, if credential panel should be displayed.
		/// </summary>
		[DefaultValue(true)]
		[Category("Appearance Computerlist")]
		public bool ShowCredentialsPanel
		{
			get
			{
				return LoginPanel.Visible;
			}
			set
			{
				LoginPanel.Visible = value;
			}
		}

		/// <summary>
		/// Flag, if the computers should/can be displayed grouped
		/// </summary>
		[Category("Appearance Computerlist")]
		[DefaultValue(true)]
		public bool ShowGroups
		{
			get
			{
				return ComputersView.ShowGroups;
			}
			set
			{
				ComputersView.ShowGroups = value;
			}
		}

		/// <summary>
		/// Gets/Sets ShowInstallButton
		/// </summary>
		[DefaultValue(true)]
		[Category("Appearance Computerlist")]
		public bool ShowInstallButton
		{
			get
			{
				return InstallButton.Visible;
			}
			set
			{
				InstallButton.Visible = value;
			}
		}

		#endregion

		#region Methods

		public void AddPrerequisite(string pRegistryPath)
		{
			m_prerequisite.Add(new Prerequisite(pRegistryPath));
		}

		public void AddPrerequisite(string pRegistryPath, string pRegistryKey, string pRequiredValue)
		{
			m_prerequisite.Add(new Prerequisite(pRegistryPath, pRegistryKey, pRequiredValue));
		}

		public void AddPrerequisite(string pPrerequisiteName, string pRegistryPath, string pRegistryKey, string pRequiredValue)
		{
			m_prerequisite.Add(new Prerequisite(pPrerequisiteName, pRegistryPath, pRegistryKey, pRequiredValue));
		}

		public void AddPrerequisite(Prerequisite pPrerequisite)
		{
			m_prerequisite.Add(pPrerequisite);
		}

		public void CheckIfProductIsInstalled()
		{
			try
			{
				// get product name from installer file
				m_ProductName = FileVersionInfo.GetVersionInfo(Jam.IO.Files.GetAssemblyRelativePath(InstallerPath)).ProductName.TrimEnd();

				// initialize control
				ReflectionUtils.SetObjectWithSubObjectToControl(progressPanel, progressPanel.ProgressBar, "Value", 0);
				ReflectionUtils.SetObjectWithSubObjectToControl(progressPanel, progressPanel.ProgressBar, "Visible", true);
				ReflectionUtils.SetObjectWithSubObjectToControl(progressPanel, progressPanel.ProgressBar, "Maximum", ComputersView.Items.Count);

				ReflectionUtils.SetObjectToControl(progressPanel, "Visible", true);

				if (!backgroundWorker.IsBusy)
				{
					backgroundWorker.RunWorkerAsync();
				}
			}
			catch (FileNotFoundException e)
			{
				MessageBox.Show(Jam.Properties.Resources.CouldNotFindInstaller.FormatString(e.Message),
					Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception e)
			{
				ErrorReport.HandleException(this, e);
			}
		}

		/// <summary>
		/// Installes the product on the checked machines.
		/// </summary>
		public void Install()
		{
			string localInstaller = null;
			using (CursorSwitch cursorSwitch = new CursorSwitch())
			{
				if (ComputersView.CheckedItems.Count == 0)
				{
					return;
				}

				// Check if installer file has a value
				localInstaller = Jam.IO.Files.GetAssemblyRelativePath(InstallerPath);
				if (string.IsNullOrEmpty(localInstaller))
				{
					MessageBox.Show(Resources.InstallerFileNotFound, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				// Check if installer file exists
				if (!File.Exists(localInstaller))
				{
					MessageBox.Show(Resources.InstallerFileNotFound, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				m_ProductName = FileVersionInfo.GetVersionInfo(localInstaller).ProductName.TrimEnd();

				// Set default ConnectionTimeout if TimeSpan(0,0,0) is applied
				if (ConnectionTimeout.Equals(new TimeSpan(0, 0, 0)))
				{
					ConnectionTimeout = new TimeSpan(0, 0, 3);
				}
				progressPanel.ProgressBar.Value = 0;
				progressPanel.ProgressBar.Visible = true;
				for (int i = 0; i < ComputersView.CheckedItems.Count; i++)
				{
					ListViewItem item = ComputersView.CheckedItems[i];
					item.ToolTipText = string.Empty;

					try
					{
						item.ImageIndex = cImageListKeyBusy;
						string remoteHost = item.Text;
						string sharePath = @"\\" + remoteHost + @"\C$\";
						// Construct remote path to installer-file
						string destinationPath = sharePath + @"Windows\Temp\";
						if (!Directory.Exists(destinationPath))
						{
							destinationPath = sharePath + @"Temp\";
						}
						destinationPath = destinationPath + m_ProductName.Replace(" ", string.Empty);

						// Check if directory exists, if not create it
						Directory.CreateDirectory(destinationPath);
						// Construct remote path to installer-file
						string remoteInstaller = Path.Combine(destinationPath, Path.GetFileName(localInstaller));
						// Copy installer-file to machine
						File.Copy(localInstaller, remoteInstaller, true);
						// Start remote installation
						int returnValue = Jam.Net.WMI.Process.StartProcess(remoteHost, "\"" + remoteInstaller +
							"\" /VERYSILENT /LOG=\"" +
							Path.Combine(destinationPath, m_ProductName.Replace(" ", string.Empty) + ".log") + "\"", UsernameTextBox.Text, PasswordMaskedTextBox.Text);

						// Check return-value
						if (returnValue != 0)
						{
							throw new WMIProcessException(returnValue);
						}

						item.ImageIndex = cImageListKeySuccess;
					}
					catch (ArgumentException argEx)
					{
						item.ImageIndex = cImageListKeyError;
						item.ToolTipText = argEx.Message;
					}
					catch (UnauthorizedAccessException uaEx)
					{
						item.ImageIndex = cImageListKeyError;
						item.ToolTipText = Resources.UnauthorizedAccessExceptionInstallerFile.FormatString(uaEx.Message);
					}
					catch (Exception ex)
					{
						item.ImageIndex = cImageListKeyError;
						item.ToolTipText = Resources.UnknownError.FormatString(ex.Message);
					}
					finally
					{
						progressPanel.ProgressBar.Value = i + 1;
					}
				}
				progressPanel.ProgressBar.Visible = false;
			}
		}

		/// <summary>
		/// Installation process
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void OnInstallClick(object sender, EventArgs args)
		{
			Install();
		}

		public void RefreshComputerList()
		{
			ComputersView.PopulateList();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void CheckIfProductIsInstalledBackgroundWorker_CancelButtonClicked(object sender, EventArgs e)
		{
			if (backgroundWorker.WorkerSupportsCancellation)
			{
				backgroundWorker.CancelAsync();
			}
			progressPanel.Visible = false;
			progressPanel.ProgressBar.Value = 0;
		}

		private void CheckIfProductIsInstalledBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			ListViewItem item = new ListViewItem();
			MethodInvoker checkCount = null;
			for (int i = 0; i < this.ComputersView.Items.Count; i++)
			{
				if (ComputersView.InvokeRequired)
				{
					checkCount = () => item = ComputersView.Items[i];
					ComputersView.Invoke((MethodInvoker)checkCount);
				}
				else
				{
					item = ComputersView.Items[i];
				}
				if (worker.CancellationPending)
				{
					e.Cancel = true;
					break;
				}
				MethodInvoker showProgress = null;
				string message = Jam.Properties.Resources.CheckingIfProgramIsInstalledOnHost0.FormatString(item.Text);
				if (progressPanel.InvokeRequired)
				{
					showProgress = () => progressPanel.LabelStatusMessage.Text = message;
					progressPanel.Invoke((MethodInvoker)showProgress);
				}
				else
				{
					progressPanel.LabelStatusMessage.Text = message;
				}

				try
				{
					CheckPrerequisites(item);

					CheckProductVersion(item);
				}
				catch (FileNotFoundException e2)
				{
					MessageBox.Show(Jam.Properties.Resources.CouldNotFindInstaller.FormatString(e2.Message),
						Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
					ReflectionUtils.SetObjectToControl(this.progressPanel, "Visible", false);
				}
				catch (PingException ex)
				{
					this.HandleItemError(item, ex.Message);
				}
				catch (COMException ex)
				{
					this.HandleItemError(item, ex.Message);
				}
				catch (UnauthorizedAccessException ex)
				{
					this.HandleItemError(item, ex.Message);
				}
				catch (ManagementException ex)
				{
					this.HandleItemError(item, ex.Message);
				}
				catch (Exception ex)
				{
					this.HandleItemError(item, ex.Message);
				}
				finally
				{
					worker.ReportProgress(i);
				}
			}
			ReflectionUtils.SetObjectToControl(this.progressPanel, "Visible", false);
		}

		/// <summary>
		/// Fires when working thread has progress. Updates progress-report.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CheckIfProductIsInstalledBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			MethodInvoker incrementProgress = null;
			if (progressPanel.InvokeRequired)
			{
				incrementProgress = () => progressPanel.ProgressBar.Value += 1;
				progressPanel.Invoke((MethodInvoker)incrementProgress);
			}
			else
			{
				progressPanel.ProgressBar.Value += 1;
			}
		}

		/// <summary>
		/// Fires when working thread is completed but probably has an exception.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CheckIfProductIsInstalledBackgroundWorker_RunWorkerCompleted(
			object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				MessageBox.Show(e.Error.Message);
			}
		}

		private void CheckPrerequisites(ListViewItem pItem)
		{
			Prerequisite pre = null;
			try
			{
				foreach (Prerequisite m in m_prerequisite)
				{
					pre = m;
					if (pre.Prerequisites.Count > 0)
					{
						foreach (Prerequisite req in pre.Prerequisites)
						{
							if (_CheckPrerequisites(pItem, req))
							{
								// Exit foreach-loop
								break;
							}
						}
					}
					else
					{
						_CheckPrerequisites(pItem, pre);
					}
				}
			}
			catch (Exception ex)
			{
				this.HandleItemError(pItem, String.Format("Error checking prerequisites:{0}{1}", Environment.NewLine, ex.Message));
			}
		}

		private void CheckProductVersion(ListViewItem pItem)
		{
			string registryProductPath = String.Format(CultureInfo.InvariantCulture, @"SOFTWARE\{0}\{1}",
				"CYSAREN Software", m_ProductName);
			string installedProductVersion = Registry.GetStringValue(pItem.Text, registryProductPath, "Version", UsernameTextBox.Text, PasswordMaskedTextBox.Text);
			// If program is installed, installedProductVersion
			// should contain value
			if (!string.IsNullOrEmpty(installedProductVersion))
			{
				Version currentVersion = new Version(installedProductVersion);
				Version remoteVersion = new Version(FileVersionInfo.GetVersionInfo(Jam.IO.Files.GetAssemblyRelativePath(InstallerPath)).FileVersion);

				if (remoteVersion.CompareTo(currentVersion) != 0)
				{
					ReflectionUtils.SetObjectWithSubObjectToControl(ComputersView, pItem, "ImageIndex", cImageListKeyInformation);
					ReflectionUtils.SetObjectWithSubObjectToControl(ComputersView, pItem, "ToolTipText", Resources.RemoteInstallDifferentVersions.FormatString(m_ProductName, remoteVersion, currentVersion));
					return;
				}

				ReflectionUtils.SetObjectWithSubObjectToControl(ComputersView, pItem, "ImageIndex", cImageListKeySuccess);
			}
		}

		private void ComputersView_ComputerListPopulated(object sender, EventArgs e)
		{
			m_listPopulated = true;
		}

		private void HandleItemError(ListViewItem pListViewItem, string pExceptionMessage)
		{
			ReflectionUtils.SetObjectWithSubObjectToControl(ComputersView, pListViewItem, "BackColor", Color.LightGray);
			ReflectionUtils.SetObjectWithSubObjectToControl(ComputersView, pListViewItem, "ImageIndex", cImageListKeyError);
			ReflectionUtils.SetObjectWithSubObjectToControl(ComputersView, pListViewItem, "ToolTipText", pExceptionMessage);
		}

		private bool _CheckPrerequisites(ListViewItem pItem, Prerequisite pre)
		{
			if (string.IsNullOrEmpty(pre.RequiredValue))
			{
				if (Jam.Net.WMI.Registry.CheckIfKeyExists(pItem.Text, pre.RegPath, UsernameTextBox.Text, PasswordMaskedTextBox.Text))
				{
					return true;
				}
			}
			else
			{
				string currentValue = Jam.Net.WMI.Registry.GetStringValue(pItem.Text, pre.RegPath, pre.RegKey, UsernameTextBox.Text, PasswordMaskedTextBox.Text);
				if (!string.IsNullOrEmpty(currentValue))
				{
					if (currentValue.Equals(pre.RequiredValue))
					{
						return true;
					}
				}
			}

			if (!string.IsNullOrEmpty(pItem.ToolTipText))
			{
				HandleItemError(pItem, pItem.ToolTipText + Environment.NewLine + pre.PrerequisiteName);
			}
			else
			{
				HandleItemError(pItem, String.Format(Jam.Properties.Resources.PrerequisiteNotInstalled, pre.PrerequisiteName));
			}
			return false;
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(RemoteInstallerControl));
			this.LoginPanel = new Panel();
			this.PasswordMaskedTextBox = new MaskedTextBox();
			this.UsernameLabel = new Label();
			this.UsernameTextBox = new TextBox();
			this.PasswordLabel = new Label();
			this.InstallButton = new Button();
			this.backgroundWorker = new BackgroundWorker();
			this.progressPanel = new ProgressPanel();
			this.ComputersView = new NetComputerListView();
			this.LoginPanel.SuspendLayout();
			base.SuspendLayout();
			this.LoginPanel.Controls.Add(this.PasswordMaskedTextBox);
			this.LoginPanel.Controls.Add(this.UsernameLabel);
			this.LoginPanel.Controls.Add(this.UsernameTextBox);
			this.LoginPanel.Controls.Add(this.PasswordLabel);
			resources.ApplyResources(this.LoginPanel, "LoginPanel");
			this.LoginPanel.Name = "LoginPanel";
			resources.ApplyResources(this.PasswordMaskedTextBox, "PasswordMaskedTextBox");
			this.PasswordMaskedTextBox.Name = "PasswordMaskedTextBox";
			this.PasswordMaskedTextBox.PasswordChar = '*';
			this.PasswordMaskedTextBox.UseSystemPasswordChar = true;
			resources.ApplyResources(this.UsernameLabel, "UsernameLabel");
			this.UsernameLabel.Name = "UsernameLabel";
			resources.ApplyResources(this.UsernameTextBox, "UsernameTextBox");
			this.UsernameTextBox.Name = "UsernameTextBox";
			resources.ApplyResources(this.PasswordLabel, "PasswordLabel");
			this.PasswordLabel.Name = "PasswordLabel";
			resources.ApplyResources(this.InstallButton, "InstallButton");
			this.InstallButton.Name = "InstallButton";
			this.InstallButton.UseVisualStyleBackColor = true;
			this.backgroundWorker.WorkerReportsProgress = true;
			this.backgroundWorker.WorkerSupportsCancellation = true;
			this.backgroundWorker.DoWork += CheckIfProductIsInstalledBackgroundWorker_DoWork;
			this.backgroundWorker.ProgressChanged += CheckIfProductIsInstalledBackgroundWorker_ProgressChanged;
			this.backgroundWorker.RunWorkerCompleted += CheckIfProductIsInstalledBackgroundWorker_RunWorkerCompleted;
			resources.ApplyResources(this.progressPanel, "progressPanel");
			this.progressPanel.BackColor = Color.Transparent;
			this.progressPanel.BorderStyle = BorderStyle.FixedSingle;
			this.progressPanel.Name = "progressPanel";
			this.ComputersView.CheckBoxes = true;
			resources.ApplyResources(this.ComputersView, "ComputersView");
			this.ComputersView.HeaderStyle = ColumnHeaderStyle.None;
			this.ComputersView.MultiSelect = false;
			this.ComputersView.Name = "ComputersView";
			this.ComputersView.ShowItemToolTips = true;
			this.ComputersView.Sorting = SortOrder.Ascending;
			this.ComputersView.UseCompatibleStateImageBehavior = false;
			this.ComputersView.View = View.List;
			this.ComputersView.ComputerListPopulated += ComputersView_ComputerListPopulated;
			resources.ApplyResources(this, "$this");
			base.AutoScaleMode = AutoScaleMode.Font;
			base.Controls.Add(this.progressPanel);
			base.Controls.Add(this.LoginPanel);
			base.Controls.Add(this.InstallButton);
			base.Controls.Add(this.ComputersView);
			this.DoubleBuffered = true;
			base.Name = "RemoteInstallerControl";
			this.LoginPanel.ResumeLayout(false);
			this.LoginPanel.PerformLayout();
			base.ResumeLayout(false);
		}

		#endregion Methods
	}
}
