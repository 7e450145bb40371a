using System.Windows.Forms;


namespace Jam.ComponentModel
{

	/// <summary>
	/// Provides a wrapper for the <see cref="DataGridViewColumn"/> object.
	/// This wrapper is relevant to display a proper text if the object is
	/// bound to a Windows.Forms ComboBox or similar UI element.
	/// </summary>
	public class DataGridViewColumnWrapper
	{
		#region Member vars

		/// <summary>Holds the wrapped data grid view column object..</summary>
		private readonly DataGridViewColumn _wrappedDataGridViewColumn;

		#endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DataGridViewColumnWrapper"/> class.
		/// </summary>
		/// <param name="pDataGridViewColumn">The data grid view column object to wrap.</param>
		public DataGridViewColumnWrapper(DataGridViewColumn pDataGridViewColumn)
		{
			// A null column is accepted here, but ToString would then throw.
			_wrappedDataGridViewColumn = pDataGridViewColumn;
		}	// end constructor definition: DataGridViewColumnWrapper

		#endregion

		#region Properties

		/// <summary>Returns the wrapped <see cref="DataGridViewColumn"/> object.</summary>
		public DataGridViewColumn DataGridViewColumn
		{
			get { return _wrappedDataGridViewColumn; }
		}	// end property: DataGridViewColumn

		#endregion

		#region Public methods

		/// <summary>Overridden method, returns the header text of the hosted <see cref="DataGridViewColumn"/> object.</summary>
		public override string ToString()
		{
			// Lists and combo boxes show items through ToString, so this returns the column's
			// header instead of the type name.
			return DataGridViewColumn.HeaderText;
		}	// end method: ToString

		#endregion

	}	// end class definition: DataGridViewColumnWrapper
}	// end namespace definition
