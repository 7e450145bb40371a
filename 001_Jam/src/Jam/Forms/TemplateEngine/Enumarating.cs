/*
 * Declares a file-filter provider, a context returning a TemplateEngineProcessor for a caller
 * object, a tool strip with an InsertText event and a settable TemplateVariableContext, and an
 * insertion-type enum.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using Jam.TemplateEngine;

namespace Jam.Forms.TemplateEngine
{
	public interface IFilePathEditor
	{
		string FileFilter
		{
			get;
		}
	}

	public interface ITemplateEngineContext
	{
		TemplateEngineProcessor GetTemplateEngine(object pCallerContext);
	}

	public interface ITemplateToolStrip
	{
		event EventHandler<TemplateInsertVariableEventArgs> InsertText;

		TemplateVariableContext TemplateVariableContext
		{
			get;
			set;
		}
	}

	public enum TemplateInsertVariableType
	{
		Variable,
		DisplayName
	}
}
