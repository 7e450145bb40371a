/*
 * Declares a progress-reporting contract and four delegate types whose signatures match its
 * Increment, SetRange (and ranged Begin), SetText with an error flag, and StepTo members.
 */
namespace Jam.Forms.ProgressControls
{
	public interface IProgressCallback
	{
		void Begin(int pMinimum, int pMaximum);
		void Begin();
		void ErrorOccured();
		void Finish();
		void Increment(int pVal);
		void SetCustomObject(object pValue);
		void SetRange(int pMinimum, int pMaximum);
		void SetText(string pText);
		void SetText(string pText, bool pErrorOccurred);
		void StepTo(int pVal);

		bool IsAborting
		{
			get;
		}
	}
	public delegate void IncrementInvoker(int pVal);
	public delegate void RangeInvoker(int pMinimum, int pMaximum);
	public delegate void SetTextInvoker(string pText, bool pError);
	public delegate void StepToInvoker(int pVal);
}
