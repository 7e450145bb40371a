namespace Jam.Forms.UserControls
{
	/// <summary>
	/// Control Unit
	/// </summary>
	public enum ControlUnit
	{
		/// <summary>
		/// MilliSec is value zero and so the default unit.
		/// </summary>
		MilliSec,
		TenthPartOfSec,
		Second,
		Minute
	}
}
