/*
 * Keeps a list of items that raise PropertyChanged and turns any item's property change into a
 * Reset collection notification. The constructor hooks the collection's own CollectionChanged so
 * that added items get subscribed and removed items get unsubscribed. ClearItems unsubscribes
 * everything first, because a Reset carries no old items. Items load from XML and save as XML or
 * binary. Loading and the XML save record SavePath, and loading also stamps LastLoadDate, which
 * IsModified compares with the file's write time.
 */
namespace Jam.Observables
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;
	using System.Runtime.Serialization.Formatters.Binary;

	using Jam.IO;
	using Jam.Reflection;

	[Serializable]
	public class DeepObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
	{
		private DateTime m_LastLoadDate;

		/// <summary>Gets a value indicating whether this instance is modified since
		/// last load date.</summary>
		/// <value><c>true</c> if this instance is modified; otherwise, 
		/// <c>false</c>.</value>
		public bool IsModified
		{
			// True when the file at SavePath was written at or after the last load, for example
			// loaded at 10:00 and written at 10:05; false when no path is set or the file is
			// absent.
			get { return File.Exists(m_SavePath) && File.GetLastWriteTime(m_SavePath) >= m_LastLoadDate; }
		}

		/// <summary>Gets or sets the last load date.</summary>
		/// <value>The last load date.</value>
		public DateTime LastLoadDate
		{
			get { return m_LastLoadDate; }
			set { m_LastLoadDate = value; }
		}

		private string m_SavePath;

		public virtual string SavePath
		{
			get { return m_SavePath; }
			set { m_SavePath = value; }
		}

		public DeepObservableCollection()
		{
			CollectionChanged += OnCollectionChanged;
		}

		#region IO
		/// <summary>Loads from XML.</summary>
		/// <param name="pFilename">The file name.</param>
		public void LoadFromXML(string pFilename)
		{
			// Unsubscribes and empties first; if the file is missing, the list stays empty and
			// SavePath keeps its previous value.
			ClearItems();

			if (File.Exists(pFilename))
			{
				// T and this collection's type are passed as known types; each Add raises its own
				// Add change, which subscribes that item.
				ReflectionUtils.DeserializeFromXML<List<T>>(File.ReadAllText(pFilename), new List<Type>
																						  {
																							  typeof(T),
																							  GetType(),
																						  })
							   .ForEach(Add);
				m_SavePath = pFilename;
			}

			LastLoadDate = DateTime.Now;

			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Lets callers force listeners to refresh the whole list.
		/// </summary>
		public void OnCollectionChanged()
		{
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>Saves the items to the specified file.</summary>
		/// <param name="pFilename">The file name.</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Save(string pFilename)
		{
			// Writes the inner Items list, replacing any existing file; it does not update
			// SavePath, and the Synchronized attribute serializes concurrent calls on the same
			// instance.
			var formatter = new BinaryFormatter();

			FileStream fs = new FileStream(pFilename, FileMode.Create);
			try
			{
				formatter.Serialize(fs, Items);
			}
			finally
			{
				fs?.Dispose();
			}
		}

		public void SaveAsXML(string pFilename)
		{
			Files.SaveToTxtFile(ReflectionUtils.SerializeAsXML(this, new List<Type>
																	{
																		typeof(T),
																		GetType(),
																	}),
								pFilename, true, false);
			m_SavePath = pFilename;
		}
		#endregion

		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (INotifyPropertyChanged item in e.NewItems)
				{
					if (item != null)
					{
						item.PropertyChanged += OnPropertyChanged;
					}
				}
			}

			if (e.OldItems != null)
			{
				foreach (INotifyPropertyChanged item in e.OldItems)
				{
					if (item != null)
					{
						item.PropertyChanged -= OnPropertyChanged;
					}
				}
			}
		}

		/// <summary>
		/// Required because the base Reset has no OldItems, so the handler above could not
		/// unsubscribe these.
		/// </summary>
		protected override void ClearItems()
		{
			foreach (INotifyPropertyChanged item in Items)
			{
				if (item != null)
				{
					item.PropertyChanged -= OnPropertyChanged;
				}
			}

			base.ClearItems();
		}

		/// <summary>
		/// Every item change becomes a Reset, so listeners cannot tell which item changed.
		/// </summary>
		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
	}
}
