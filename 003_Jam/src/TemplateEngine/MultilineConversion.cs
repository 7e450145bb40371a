/*
 * Multi-line values are kept (0), cropped (1) or replaced (2).
 */
namespace Jam.TemplateEngine
{
    public enum MultilineConversion
    {
        Keep = 0,
        Crop = 1,
        Replace = 2
    }
}
