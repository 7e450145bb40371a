/*
 * Holds a display name, a description and a set of square icons keyed by their pixel size for one
 * item. Callers add icons through AddIcon and read them through Icons, a read-only view over the
 * same private dictionary.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using Jam.Utils;

namespace Jam.ResourceUtils
{
    public class MemberResourceMapping : IResourceConfigurator, IResourceAccessor
    {
        private readonly IDictionary<IconSize, Image> mIcons = new Dictionary<IconSize, Image>();

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public IReadOnlyDictionary<IconSize, Image> Icons { get; }

        public MemberResourceMapping()
        {
            // The wrapper reads mIcons directly, so icons added later show up in Icons, but
            // callers cannot add or remove entries through it.
            Icons = new ReadOnlyDictionary<IconSize, Image>(mIcons);
        }

        public void AddIcon(Bitmap pIcon)
        {
            if (pIcon is null)
            {
                throw new System.ArgumentNullException(nameof(pIcon));
            }

            if (pIcon.Height != pIcon.Width)
            {
                throw new System.ArgumentException(Properties.Resources.SQUARE_MEMBER_RESOURCE_IMAGES_ONLY_ERROR_MESSAGE, nameof(pIcon));
            }

            // Height is passed as an int, so a 20x20 bitmap passes only if IconSize has a member
            // whose value is 20.
            if (!System.Enum.IsDefined(typeof(IconSize), pIcon.Height))
            {
                throw new System.ArgumentException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.NONSTANDARD_ICON_SIZE_ERROR_MESSAGE, pIcon.Height), nameof(pIcon));
            }

            // The bitmap reference itself is stored. Adding a second icon of the same size makes
            // Dictionary.Add throw ArgumentException.
            mIcons.Add((IconSize) pIcon.Height, pIcon);
        }
    }
}
