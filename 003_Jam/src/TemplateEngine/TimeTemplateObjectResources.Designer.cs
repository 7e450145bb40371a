using System.CodeDom.Compiler;
using System.Globalization;
using System.Resources;

namespace Jam.TemplateEngine
{
    /// <summary>
    /// Strongly typed resources for TimeTemplateObject
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    internal class TimeTemplateObjectResources
    {
        private static ResourceManager m_ResourceManager;
        private static CultureInfo m_Culture;

        internal TimeTemplateObjectResources()
        {
        }

        /// <summary>
        /// Resource manager used by this class
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (m_ResourceManager == null)
                {
                    m_ResourceManager = new ResourceManager(typeof(TimeTemplateObjectResources).FullName, typeof(TimeTemplateObjectResources).Assembly);
                }
                return m_ResourceManager;
            }
        }

        /// <summary>
        /// Culture used for resource lookups
        /// </summary>
        internal static CultureInfo Culture
        {
            get => m_Culture;
            set => m_Culture = value;
        }

        internal static string TimeTemplateObjectResourceMappingDateDescriptionResource =>
            ResourceManager.GetString(nameof(TimeTemplateObjectResourceMappingDateDescriptionResource), m_Culture);

        internal static string TimeTemplateObjectResourceMappingDateDisplayNameResource =>
            ResourceManager.GetString(nameof(TimeTemplateObjectResourceMappingDateDisplayNameResource), m_Culture);

        internal static string TimeTemplateObjectResourceMappingDateAndTimeDescriptionResource =>
            ResourceManager.GetString(nameof(TimeTemplateObjectResourceMappingDateAndTimeDescriptionResource), m_Culture);

        internal static string TimeTemplateObjectResourceMappingDateAndTimeDisplayNameResource =>
            ResourceManager.GetString(nameof(TimeTemplateObjectResourceMappingDateAndTimeDisplayNameResource), m_Culture);

        internal static string TimeTemplateObjectResourceMappingTimeDescriptionResource =>
            ResourceManager.GetString(nameof(TimeTemplateObjectResourceMappingTimeDescriptionResource), m_Culture);

        internal static string TimeTemplateObjectResourceMappingTimeDisplayNameResource =>
            ResourceManager.GetString(nameof(TimeTemplateObjectResourceMappingTimeDisplayNameResource), m_Culture);
    }
}
