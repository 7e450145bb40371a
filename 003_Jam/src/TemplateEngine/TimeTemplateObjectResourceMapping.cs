/*
 * Supplies localized display names and descriptions for the Date, Time and DateAndTime variables
 * of TimeTemplateObject. Each Member call passes a property selector and a callback that sets
 * DisplayName and Description from the strongly typed TimeTemplateObjectResources class.
 */
using Jam.ResourceUtils;

namespace Jam.TemplateEngine
{
    /// <summary>
    /// Specialie ResourceMapping class for specialized TimeTemplateObject
    /// </summary>
    public class TimeTemplateObjectResourceMapping : ResourceMapping<TimeTemplateObject>
    {
        /// <summary>
        /// Create instance of mapping class
        /// </summary>
        public TimeTemplateObjectResourceMapping()
        {
            Member(x => x.Date, pConfigurator =>
                                {
                                    // Each resource property looks up its string with
                                    // TimeTemplateObjectResources.Culture; a null culture makes
                                    // ResourceManager use the current UI culture.
                                    pConfigurator.DisplayName = TimeTemplateObjectResources.TimeTemplateObjectResourceMappingDateDisplayNameResource;
                                    pConfigurator.Description = TimeTemplateObjectResources.TimeTemplateObjectResourceMappingDateDescriptionResource;
                                });

            Member(x => x.Time, pConfigurator =>
                                {
                                    pConfigurator.DisplayName = TimeTemplateObjectResources.TimeTemplateObjectResourceMappingTimeDisplayNameResource;
                                    pConfigurator.Description = TimeTemplateObjectResources.TimeTemplateObjectResourceMappingTimeDescriptionResource;
                                });

            // DateAndTime gets its own texts because its value uses the culture's general date and
            // time format, not the fixed patterns of Date or Time.
            Member(x => x.DateAndTime, pConfigurator =>
                                       {
                                           pConfigurator.DisplayName = TimeTemplateObjectResources.TimeTemplateObjectResourceMappingDateAndTimeDisplayNameResource;
                                           pConfigurator.Description = TimeTemplateObjectResources.TimeTemplateObjectResourceMappingDateAndTimeDescriptionResource;
                                       });
        }
    }
}
