/*
 * Template variable with display text; GetValue reads it from an object, formatted unless
 * pFormatValue is false.
 */
namespace Jam.TemplateEngineV2
{
    public interface ITemplateVariable
    {
        #region public members

        string Description { get; }
        string DisplayName { get; }
        string Variable { get; }
        #endregion

        #region public methods

        string GetValue(object pObject, bool pFormatValue = true);

        #endregion
    }
}
