/*
 * None, the zero value, means no rejection; the others name the duplicate's scope.
 */
namespace InControl
{
	public enum BindingSourceRejectionType
	{
		None,
		DuplicateBindingOnAction,
		DuplicateBindingOnActionSet
	}
}
