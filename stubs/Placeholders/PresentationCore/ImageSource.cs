// Placeholder for WPF's System.Windows.Media.ImageSource (PresentationCore), which Mono does not have.
// BrineFenObject holds one in a field; this empty type only lets Mono load that class. No WPF work is done.
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}
