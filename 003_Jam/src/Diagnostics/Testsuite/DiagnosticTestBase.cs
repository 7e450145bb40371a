using System;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Utils;

namespace Jam.Diagnostics.Testsuite
{
	/// <summary>
	/// Base class for all implementations of the <see cref="IDiagnosticTest"/> interface
	/// </summary>
	public abstract class DiagnosticTestBase : IDiagnosticTest
	{
		#region Properties

		private string _Name;
		/// <summary>
		/// <para>Gets or Sets a brief name describing the purpose of this <see cref="DiagnosticTestBase"/></para>
		/// </summary>
		public string Name { get
			{
				return _Name;
			}
			set
			{
				_Name = value;
			}
		}

		private string _Description;
		/// <summary>
		/// <para>Gets or Sets a brief description listing the purpose of this <see cref="DiagnosticTestBase"/> </para>
		/// </summary>
		public string Description { get
			{
				return _Description;
			}
			set
			{
				_Description = value;
			}
		}

		private bool _Enabled;
		/// <summary>
		/// <para>Gets or Sets a flag indicating whether this <see cref="DiagnosticTestBase"/> should be included when executing all active <see cref="DiagnosticTestBase"/> implementations </para>
		/// </summary>
		public bool Enabled { get
			{
				return _Enabled;
			}
			set
			{
				_Enabled = value;
			}
		}

		private Action _FailureReaction;
		/// <summary>
		/// <para>Should contain a function that can provide a proper reaction when the <see cref="DiagnosticTestBase.Execute"/>method yields a failure </para>
		/// </summary>
		public Action FailureReaction { get
			{
				return _FailureReaction;
			}
			set
			{
				_FailureReaction = value;
			}
		}
		
		private Action _SuccessReaction;
		/// <summary>
		/// <para>Should contain a function that can provide a proper reaction when the <see cref="Execute"/>method yields a success </para>
		/// </summary>
		public Action SuccessReaction { get
			{
				return _SuccessReaction;
			}
			set
			{
				_SuccessReaction = value;
			}
		}

		private Action _WarningReaction;
		/// <summary>
		/// <para>Should contain a function that can provide a proper reaction when the <see cref="Execute"/>method yields a warning </para>
		/// </summary>
		public Action WarningReaction { get
			{
				return _WarningReaction;
			}
			set
			{
				_WarningReaction = value;
			}
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DiagnosticTestBase"/> class.
		/// </summary>
		/// <param name="pName">A brief name describing the purpose of this <see cref="DiagnosticTestBase"/> </param>
		/// <param name="pDescription">A brief description listing the purpose of this <see cref="DiagnosticTestBase"/> </param>
		/// <param name="pEnabled">A flag indicating whether this <see cref="DiagnosticTestBase"/> should be included when executing all active <see cref="DiagnosticTestBase"/> implementations </param>
		/// <param name="pSuccessReaction">A delegate function that should be called when <see cref="Execute"/> yields a success </param>
		/// <param name="pWarningReaction">A delegate function that should be called when <see cref="Execute"/> yields a warning </param>
		/// <param name="pFailureReaction">A delegate function that should be called when <see cref="Execute"/> yields a failure </param>
		protected DiagnosticTestBase(
			string pName,
			string pDescription,
			bool pEnabled,
			Action pSuccessReaction,
			Action pWarningReaction,
			Action pFailureReaction
		)
		{
			Name = pName;
			Description = pDescription;
			// Enabled is only stored here; deciding whether to run a disabled test is left to the
			// caller that executes the active tests.
			Enabled = pEnabled;
			SuccessReaction = pSuccessReaction;
			WarningReaction = pWarningReaction;
			FailureReaction = pFailureReaction;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DiagnosticTestBase"/> class.
		/// </summary>
		protected DiagnosticTestBase()
			:
			this(
				String.Empty,
				String.Empty,
				true,
				null,
				null,
				null
			)
		{
			// These assignments repeat what the chained constructor already set; removing them
			// changes nothing.
			Name = String.Empty;
			Description = String.Empty;
			FailureReaction = null;
			SuccessReaction = null;
			WarningReaction = null;
			Enabled = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DiagnosticTestBase"/> class.
		/// </summary>
		/// <param name="pName">A brief name describing the purpose of this <see cref="DiagnosticTestBase"/> </param>
		/// <param name="pDescription">A brief description listing the purpose of this <see cref="DiagnosticTestBase"/> </param>
		/// <param name="pEnabled">A flag indicating whether this <see cref="DiagnosticTestBase"/> should be included when executing all active <see cref="DiagnosticTestBase"/> implementations </param>
		protected DiagnosticTestBase(string pName, string pDescription, bool pEnabled = true)
			:
			this(
				pName,
				pDescription,
				pEnabled,
				null,
				null,
				null
			)
		{
		}

		#endregion

		#region Execution

		/// <summary>
		/// <para>Runs the <see cref="Execute"/> method and handles the resulting <see cref="IDiagnosticTestResult"/> </para>
		/// </summary>
		/// <returns>An object implementing the <see cref="IDiagnosticTestResult"/> interface containing the outcome of the test</returns>
		public virtual IDiagnosticTestResult ExecuteTest()
		{
			// Execute is abstract, so every derived test supplies the outcome here; a null result
			// would throw on reading State.
			IDiagnosticTestResult testResult = Execute();
			// The reaction runs synchronously before the result is returned, so an exception
			// thrown by a reaction reaches the caller and the result is lost.
			InvokeResultReaction(testResult.State);
			return testResult;
		}

		/// <summary>
		/// <para>Invokes the sucecss, failure or warning reaction method depending on how the latest run of the test ended </para>
		/// </summary>
		/// <param name="pState">Indicates how the test ended</param>
		private void InvokeResultReaction(DiagnosticTestState pState)
		{
			// Any state other than the three handled ones falls through without invoking a
			// reaction.
			switch (pState)
			{
				case DiagnosticTestState.Success:
					// Reactions are optional; the null check lets a test be built without any
					// reaction delegates.
					if (SuccessReaction != null)
					{
						SuccessReaction();
					}
					break;
				case DiagnosticTestState.Warning:
					if (WarningReaction != null)
					{
						WarningReaction();
					}
					break;
				case DiagnosticTestState.Failure:
					if (FailureReaction != null)
					{
						FailureReaction();
					}
					break;
			}
		}

		/// <summary>
		/// <para>Provides the logic for the <see cref="DiagnosticTestBase"/> to execute</para>
		/// </summary>
		/// <returns>An object implementing the <see cref="IDiagnosticTestResult"/> interface containing the outcome of the test</returns>
		public abstract IDiagnosticTestResult Execute();

		#endregion
	}
}
