using Jam.ResourceUtils;

namespace Jam.Text
{
    /// <summary>
    /// Gives each time unit the localized display name of the TimeUnit resources.
    /// </summary>
    public class TimeUnitResourceMapping : ResourceMapping<TimeUnit>
    {
        public TimeUnitResourceMapping()
        {
            Member(TimeUnit.Ticks, pD => pD.DisplayName = Properties.TimeUnit.Ticks_DisplayName);
            Member(TimeUnit.Microseconds, pD => pD.DisplayName = Properties.TimeUnit.Microseconds_DisplayName);
            Member(TimeUnit.Milliseconds, pD => pD.DisplayName = Properties.TimeUnit.Milliseconds_DisplayName);
            Member(TimeUnit.Seconds, pD => pD.DisplayName = Properties.TimeUnit.Seconds_DisplayName);
            Member(TimeUnit.Minutes, pD => pD.DisplayName = Properties.TimeUnit.Minutes_DisplayName);
            Member(TimeUnit.Hours, pD => pD.DisplayName = Properties.TimeUnit.Hours_DisplayName);
            Member(TimeUnit.Days, pD => pD.DisplayName = Properties.TimeUnit.Days_DisplayName);
            Member(TimeUnit.Weeks, pD => pD.DisplayName = Properties.TimeUnit.Weeks_DisplayName);
            Member(TimeUnit.Months, pD => pD.DisplayName = Properties.TimeUnit.Months_DisplayName);
            Member(TimeUnit.Years, pD => pD.DisplayName = Properties.TimeUnit.Years_DisplayName);
        }
    }
}
