using Jam.Text;

namespace Jam.Utils
{
    public static class TimeUnitHelper
    {
        /// <summary>
        /// Gibt den Wert eines Schwellenwertes für den pTimeUnit zurück.
        /// </summary>
        /// <param name="pUnit"></param>
        /// <returns></returns>
        public static int GetThreshold(Jam.Text.TimeUnit pUnit)
        {
            // Milliseconds roll over at 1000. Every other unit, including any not listed, returns
            // 60.
            switch (pUnit)
            {
                case TimeUnit.Milliseconds:
                    return 1000;

                case TimeUnit.Days:
                case TimeUnit.Hours:
                case TimeUnit.Minutes:
                    return 60;

                default:
                    return 60;
            }
        }
    }
}
