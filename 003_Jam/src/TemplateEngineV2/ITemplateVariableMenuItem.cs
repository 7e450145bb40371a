/*
 * Display name, description and icon for showing a template variable entry.
 */
using System.Drawing;

namespace Jam.TemplateEngineV2
{
    public interface ITemplateVariableMenuItem
    {
        #region public members

        string Description { get; }
        string DisplayName { get; }
        Image Icon { get; }

        #endregion
    }
}
