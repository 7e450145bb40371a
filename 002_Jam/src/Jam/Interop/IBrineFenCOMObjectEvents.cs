/*
 * Declares a dispatch-only COM interface whose single member, OnException, receives an exception
 * wrapper.
 */
using System.Runtime.InteropServices;

namespace Jam.Interop
{
	[ComVisible( true ), GuidAttribute( "64329480-6BBD-4340-8BFA-20E17D076FB4" )]
	[InterfaceType( ComInterfaceType.InterfaceIsIDispatch )]
	public interface IBrineFenCOMObjectEvents
	{
		/// <summary>
		/// Late-bound callers reach this by DispId 1, so changing it breaks them.
		/// </summary>
		[DispId( 1 )]
		void OnException( IDotNetCOMExceptionWrapper e );
	}

}
