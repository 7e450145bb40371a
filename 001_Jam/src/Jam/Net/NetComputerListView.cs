using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Jam.ComponentModel;
using Jam.Properties;
using Jam.Windows;

namespace Jam.Net
{
	/// <summary>
	/// Lists the computers of the network, grouped into clients and servers. PopulateList searches in
	/// the background and raises ComputerListPopulated when the list is filled.
	/// </summary>
	public class NetComputerListView : ListView
	{
		private const int cImageIndexComputer = 0;
		private const int cImageIndexServer = 1;

		private readonly EnumeratingThread m_EnumeratingThread = new EnumeratingThread();
		private readonly ListViewGroup m_ClientGroup;
		private readonly ListViewGroup m_ServerGroup;
		private ComputerTypes m_ShowComputer = ComputerTypes.Both;

		public event EventHandler ComputerListPopulated;

		public NetComputerListView()
		{
			// Exactly these two images come first: users add their own behind them and count on
			// their indexes.
			SmallImageList = new ImageList();
			SmallImageList.ColorDepth = ColorDepth.Depth32Bit;
			SmallImageList.Images.Add(Resources.computer);
			SmallImageList.Images.Add(Resources.server);

			m_ClientGroup = new ListViewGroup("Clients", Resources.NetComputerListViewClient);
			m_ServerGroup = new ListViewGroup("Servers", Resources.NetComputerListViewServer);
			Groups.Add(m_ClientGroup);
			Groups.Add(m_ServerGroup);
		}

		/// <summary>
		/// Which computers the next PopulateList shows.
		/// </summary>
		[DefaultValue(ComputerTypes.Both)]
		public ComputerTypes ShowComputer
		{
			get
			{
				return m_ShowComputer;
			}
			set
			{
				m_ShowComputer = value;
			}
		}

		public void PopulateList()
		{
			m_EnumeratingThread.SpawnThread(OnFinishedEnumerating);
		}

		/// <summary>
		/// Runs on the enumerating thread.
		/// </summary>
		private void OnFinishedEnumerating(SortableBindingList<string> pNetworkComputers)
		{
			// The server lookup also runs on the enumerating thread, so neither network search
			// blocks the UI.
			SortableBindingList<string> lServers = NetworkBrowser.EnumerateServers();
			// The control may have been disposed while the search ran; then the list is not
			// filled.
			if (IsDisposed)
			{
				return;
			}
			if (InvokeRequired)
			{
				// BeginInvoke does not hold the enumerating thread until the UI thread has filled
				// the list.
				BeginInvoke(new MethodInvoker(() => FillList(pNetworkComputers, lServers)));
			}
			else
			{
				FillList(pNetworkComputers, lServers);
			}
		}

		private void FillList(IList<string> pComputers, IList<string> pServers)
		{
			// BeginUpdate and EndUpdate hold back redrawing while the items are added one by one.
			BeginUpdate();
			Items.Clear();
			foreach (string lName in pComputers)
			{
				// A computer counts as a server only if its name is found in the server list.
				bool lIsServer = pServers.Contains(lName);
				// All (0) shows every computer
				if (m_ShowComputer != ComputerTypes.All
					&& (m_ShowComputer & (lIsServer ? ComputerTypes.Server : ComputerTypes.Clients)) == 0)
				{
					continue;
				}
				Items.Add(new ListViewItem(lName, lIsServer ? cImageIndexServer : cImageIndexComputer,
					lIsServer ? m_ServerGroup : m_ClientGroup));
			}
			EndUpdate();

			// This is raised after EndUpdate, so handlers see the complete list.
			ComputerListPopulated?.Invoke(this, EventArgs.Empty);
		}
	}
}
