/*
 * Declares the delegate signature for raw key events carrying RawKeyEventArgs.
 */
namespace Fenbera.Utils
{
	public delegate void RawKeyEventHandler(object sender, RawKeyEventArgs args);
}
