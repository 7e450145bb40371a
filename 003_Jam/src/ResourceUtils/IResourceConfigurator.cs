using Jam.Utils;
using System.Drawing;

namespace Jam.ResourceUtils
{
    
    /// <summary>
    /// Generic interface for configuring resources of types and type members.
    /// </summary>
    public interface IResourceConfigurator
    {
        /// <summary>
        /// Settable counterpart of IResourceAccessor. Icons can only be added, and each icon's size
        /// is inferred from the bitmap's dimensions.
        /// </summary>
        string DisplayName { get; set; }
        string Description { get; set; }

        /// <summary>
        /// Adds an icon.
        /// The size of the icon will be detected by it's height/width and the supported <see cref="IconSize"/>s.
        /// If the detection is resulr in an unsupported size the call will throw an <see cref="ResourceException"/>.
        /// </summary>
        void AddIcon(Bitmap pIcon);
    }
}
