using System;
using System.Runtime.Serialization;
using System.Text;

namespace Jam
{
	/// <summary>
	///  Represents a non-printable error that occurs during application execution,
	/// and provides a mechanism for exception localization.
	/// </summary>
	[Serializable]
	public abstract class PrintableException : Exception
	{
		#region Construction

		protected PrintableException() { }
		protected PrintableException(string pMessage, Exception pEx) : base(pMessage, pEx) { }
		protected PrintableException(SerializationInfo info, StreamingContext context) : base(info, context) { }
		protected PrintableException(string pMessage) : base(pMessage) { }

		#endregion

		#region Public properties

		/// <summary>
		/// Gets a message that describes how exception should be localized.
		/// </summary>
		/// <value>Exception type name, base.Message, and InnerException.</value>
		public override string Message {
			get {
				// Type name first, then the plain base message, then the messages of the whole
				// inner-exception chain.
				var builder = new StringBuilder(GetType().Name + ResourceStrings.GetString(22116));

				builder.AppendLine(base.Message);
				BuildInnerMessage(this, builder, true);
			    
				return builder.ToString();
			}
		}

		/// <summary>
		/// Gets a message that describes this exception.
		/// </summary>
		public string MessageOnly {
			// Undecorated base message, without the type name or inner exceptions.
			get { return base.Message;}
		}

		#endregion

        #region Static methods

		/// <summary>
		/// Gets a message that describes the exception.
		/// </summary>
		/// <value>
		/// The message contains only the messages of the exception and its inner exceptions,
		/// using BuildString(pExp, true)."
		/// </value>
		public static string BuildString(Exception pExp)
		{
			// Defaults to messages only, without stack traces.
			return BuildString(pExp, true);
		}

		/// <summary>
		/// Gets a message that describes the exception.
		/// </summary>
		/// <param name="pExp">Exception object.</param>
		/// <param name="pMessageOnly">If <value>True</value>, only Exception.Message is returned. Otherwise,
		/// the stack trace is appended.</param>
		/// <value>
		/// The message contains a complete stack trace, from the point of failure to the original throw point.
		/// "
		/// </value>
		public static string BuildString(Exception pExp, bool pMessageOnly)
		{
			// pExp must not be null.
			var builder = new StringBuilder();
			if (!pMessageOnly)
			{
				builder.AppendLine(pExp.ToString());
			} else
			{
				builder.Append(pExp.GetType().FullName + ResourceStrings.GetString(22118));
				builder.AppendLine(pExp is PrintableException lPrintable ? lPrintable.MessageOnly : pExp.Message);
			}
			BuildInnerMessage(pExp, builder, pMessageOnly);

			return builder.ToString();
		}

		#endregion

		/// <summary>
		/// Walks the entire InnerException chain recursively, one level per call. Each inner
		/// exception is preceded by a blank line and followed by a line with its type name.
		/// </summary>
		private static void BuildInnerMessage(Exception e, StringBuilder builder, bool pMessageOnly)
		{
			Exception ex = e.InnerException;

			if (ex != null)
			{
				builder.AppendLine();
				if (pMessageOnly) {
					builder.AppendLine(e.InnerException is PrintableException lPrintable ? lPrintable.MessageOnly : e.InnerException.Message);
				} else {
					builder.AppendLine(e.InnerException.ToString());
				}
				builder.AppendLine(e.InnerException.GetType().Name + ResourceStrings.GetString(22113));

				BuildInnerMessage(e.InnerException, builder, pMessageOnly);
			}
		}
		
		/// <summary>
		/// Gets a message that describes the exception.
		/// </summary>
		/// <value>Override declaration of BuildString(this)."</value>
		public override string ToString()
		{
			return BuildString(this);
		}
	}
} // end namespace
