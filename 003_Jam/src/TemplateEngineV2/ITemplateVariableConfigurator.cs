/*
 * Settable template variable options: names, description, a format function, and whether to use a
 * type converter.
 */
using System;

namespace Jam.TemplateEngineV2
{
    public interface ITemplateVariableConfigurator
    {
        #region public members

        string Description { get; set; }
        string DisplayName { get; set; }
        Func<object, string> FormatFunction { get; set; }
        bool UseTypeConverter { get; set; }
        string Variable { get; set; }

        #endregion
    }
}
