namespace Jam.TemplateEngine
{
    /// <summary>
    /// Base class of the template objects. The template engine creates an instance of every
    /// non-abstract subclass in this assembly and uses it as a variable source on each Apply.
    /// </summary>
    public abstract class CommonTemplateObject
    {
        /// <summary>
        /// Subclasses are created by reflection, so they keep a public parameterless constructor.
        /// </summary>
        public CommonTemplateObject()
        {
        }
    }
}
