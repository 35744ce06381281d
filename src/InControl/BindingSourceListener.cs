/*
 * Contract for listeners that yield a BindingSource from listen options and a device.
 */
namespace InControl
{
	public interface BindingSourceListener
	{
		void Reset();
		
		BindingSource Listen( BindingListenOptions listenOptions, InputDevice device );
	}
}
