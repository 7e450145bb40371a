/*
 * How a display unit is chosen: none, automatic, target unit, or custom threshold.
 */
namespace Jam.Text
{
    public enum FormattingMode
    {
        None = 0,
        Automatic = 1,
        TargetUnit = 2,
        CustomThreshold = 3
    }
}
