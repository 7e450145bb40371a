using System.Collections.Generic;
using System.IO;
using Jam.ExtensionMethods;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Utils;

namespace Jam.Diagnostics.Testsuite
{
	/// <summary>
	/// Base class for all implementations of the <see cref="IDiagnosticRecurringTest"/> interface
	/// </summary>
	public abstract class DiagnosticRecurringTestBase : DiagnosticTestBase, IDiagnosticRecurringTest
	{
		/// <summary>
		/// A list containing the test results of all previous executions of the <see cref="DiagnosticTestBase.Execute"/> method
		/// </summary>
		public List<DiagnosticSerializableTestResult> PreviousResults { get; private set;  }

		/// <summary>
		/// Name and path of the file used to store the <see cref="PreviousResults"/> in XML format
		/// </summary>
		public string FileName { get; set; }

		private int _FailureThreshold;
		/// <summary>
		/// The threshold stating how often this <see cref="DiagnosticRecurringTestBase"/> can fail before a success never should be concerned a failure
		/// </summary>
		public int FailureThreshold
		{
			get
			{
				// A negative threshold reads as zero, so any single non-success then exceeds it
				// and reports a failure.
				return _FailureThreshold >= 0 ? _FailureThreshold : 0;
			}
			set
			{
				_FailureThreshold = value;
			}
		}

		private bool _CountWarningsAsFailure;
		/// <summary>
		/// Indicates if a warning should be treated as failure
		/// </summary>
		public bool CountWarningsAsFailure
		{
			get
			{
				return _CountWarningsAsFailure;
			}
			set
			{
				_CountWarningsAsFailure = value;
			}
		}

		/// <summary>
		/// The number of times the test has been executed so far
		/// </summary>
		public int ExecutedCount
		{
			get
			{
				// Counts only the runs held since the last reset, not every run ever made.
				return PreviousResults.Count;
			}
		}

		/// <summary>
		/// The number of times the test has passed successfully.
		/// </summary>
		public int SuccessCount
		{
			get
			{
				int result = 0;
				foreach (DiagnosticSerializableTestResult testResult in PreviousResults)
				{
					if (testResult.State == DiagnosticTestState.Success)
					{
						result++;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// The number of times the test has yielded a warning.
		/// </summary>
		public int WarningCount
		{
			get
			{
				int result = 0;
				foreach (DiagnosticSerializableTestResult testResult in PreviousResults)
				{
					if (testResult.State == DiagnosticTestState.Warning)
					{
						result++;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// The number of times the test has failed.
		/// </summary>
		public int FailureCount
		{
			get
			{
				int result = 0;
				foreach (DiagnosticSerializableTestResult testResult in PreviousResults)
				{
					if (testResult.State == DiagnosticTestState.Failure)
					{
						result++;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DiagnosticRecurringTestBase"/> class.
		/// </summary>
		/// <param name="pFileName">Name and path of the file used to store the <see cref="PreviousResults"/> in XML format</param>
		/// <param name="pFailureThreshold">The threshold stating how often this <see cref="DiagnosticRecurringTestBase"/> can fail before a success never should be concerned a failure</param>
		/// <param name="pCountWarningsAsFailures">Indicates if a warning should be treated as failure</param>
		protected DiagnosticRecurringTestBase(
			string pFileName,
			int pFailureThreshold,
			bool pCountWarningsAsFailures
		)
		{
			FileName = pFileName;
			CountWarningsAsFailure = pCountWarningsAsFailures;
			PreviousResults = new List<DiagnosticSerializableTestResult>();
			FailureThreshold = pFailureThreshold;
		}

		/// <summary>
		/// <para>Executes the test</para>
		/// </summary>
		/// <returns>An object implementing the <see cref="IDiagnosticTestResult"/> interface containing the outcome of the test</returns>
		public override IDiagnosticTestResult ExecuteTest()
		{
			if (File.Exists(FileName))
			{
				LoadResultList();
			}
			// The base call runs Execute and fires the reaction for the raw state, so reactions
			// follow the raw outcome rather than the threshold-adjusted state returned here.
			IDiagnosticTestResult rawTestResult = base.ExecuteTest();
			// The current outcome is added before counting, so it is included in the failure total
			// compared against the threshold.
			PreviousResults.Add(new DiagnosticSerializableTestResult(rawTestResult));
			DiagnosticRecurringTestResult testResult;
			if (rawTestResult.State != DiagnosticTestState.Success)
			{
				testResult = new DiagnosticRecurringTestResult();
				// The result gets a clone so the history it reports is kept when PreviousResults
				// is cleared below.
				testResult.PreviousResults.AddRange(PreviousResults.Clone());
				int failures = FailureCount;
				if (CountWarningsAsFailure)
				{
					failures += WarningCount;
				}
				// Strictly greater: with a threshold of 2, the third counted non-success reports
				// failure; the first two report warnings such as "2 of 2".
				if (failures > FailureThreshold)
				{
					testResult.State = DiagnosticTestState.Failure;
					testResult.Message = Properties.Resources.FailureThresholdExceeded + rawTestResult.Message;
					// History resets after a reported failure, so counting toward the threshold
					// starts over.
					PreviousResults.Clear();
				}
				else
				{
					testResult.State = DiagnosticTestState.Warning;
					testResult.Message = Properties
						.Resources
						.Failed0Of1Times
						.FormatString(failures, FailureThreshold, rawTestResult.Message);
				}
			}
			else
			{
				testResult = new DiagnosticRecurringTestResult(rawTestResult);
				testResult.PreviousResults.AddRange(PreviousResults.Clone());
				// A success also clears the history, so only consecutive non-successes count
				// toward the threshold.
				PreviousResults.Clear();
			}
			// Saved on every run, including after a clear, so the file always matches the
			// in-memory list.
			SaveResultList();
			return testResult;
		}

		/// <summary>
		/// Loads the XML file at <see cref="FileName"/> into <see cref="PreviousResults"/>
		/// </summary>
		public void LoadResultList()
		{
			// Called only when the file exists; otherwise the list from earlier runs of this
			// instance is kept.
			PreviousResults.DeserializeFromXML(FileName);
		}

		/// <summary>
		/// Saves <see cref="PreviousResults"/> into a new XML file at <see cref="FileName"/>
		/// </summary>
		public void SaveResultList()
		{
			PreviousResults.SerializeToXML(FileName);
		}

	}
}
