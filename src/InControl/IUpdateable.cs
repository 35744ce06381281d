/*
 * Contract for objects advanced each update with a tick number and time delta.
 */
namespace InControl
{
	public interface IUpdateable
	{
		void Update( ulong updateTick, float deltaTime );
	}
}
