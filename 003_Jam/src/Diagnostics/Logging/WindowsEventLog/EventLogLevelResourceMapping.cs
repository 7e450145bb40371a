/*
 * Registers a display name taken from the project's resources for each of the four EventLogLevel
 * values, so the ResourceMapping base can show them in localized form.
 */
using Jam.Logging;
using Jam.ResourceUtils;
using Jam.Properties;

namespace Jam.Diagnostics.Logging.WindowsEventLog
{
    public class EventLogLevelResourceMapping : ResourceMapping<EventLogLevel>
    {
        public EventLogLevelResourceMapping()
        {
            Member(EventLogLevel.Warning, pD => pD.DisplayName = Resources.Warning);
            Member(EventLogLevel.Critical, pD => pD.DisplayName = Resources.Critical);
            Member(EventLogLevel.Error, pD => pD.DisplayName = Resources.Error);
            Member(EventLogLevel.Information, pD => pD.DisplayName = Resources.Information);
        }
    }
}
