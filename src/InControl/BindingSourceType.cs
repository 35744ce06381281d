/*
 * Kinds of binding source; None is zero, the default for an unset field.
 */
namespace InControl
{
	public enum BindingSourceType
	{
		None,
		DeviceBindingSource,
		KeyBindingSource,
		MouseBindingSource,
		UnknownDeviceBindingSource
	}
}
