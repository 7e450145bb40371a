/*
 * A TabControl whose window messages are filtered. At run time the adjust-rect message is answered
 * with result 1 instead of reaching the base handler.
 */
using System.Windows.Forms;

namespace Jam.Forms
{
  public class TablessControl : TabControl
  {
    private const int TcmAdjustrect = 0x1328;

    protected override void WndProc( ref Message pMessage )
    {
      // Hide tabs by trapping the TCM_ADJUSTRECT message
      if ( ( pMessage.Msg != TcmAdjustrect ) || DesignMode )
      {
        base.WndProc( ref pMessage );
      }
      else
      {
        pMessage.Result = (System.IntPtr)1;
      }
    }
  }
}
