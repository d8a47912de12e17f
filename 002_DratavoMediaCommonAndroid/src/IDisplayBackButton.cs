/*
 * Lets a screen report whether it shows the home-as-up button.
 */
namespace Dratavo.Media.Common.Android
{
	public interface IDisplayBackButton
	{
		bool DisplayHomeAsUp { get; }
	}
}
