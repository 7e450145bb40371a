// Placeholder for WPF's System.Windows.Window (PresentationFramework), which Mono does not have.
// ErrorReport holds a Func<Window> in a field; this empty type only lets Mono load that class. No WPF work is done.
namespace System.Windows
{
    public class Window
    {
    }
}
