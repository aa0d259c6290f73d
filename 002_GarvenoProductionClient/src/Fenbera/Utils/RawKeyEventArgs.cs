using System;
using System.Windows.Input;

namespace Fenbera.Utils
{
	/// <summary>
	/// A key press seen by a low-level keyboard hook: the key, and the character it types (empty
	/// for keys that type none).
	/// </summary>
	public class RawKeyEventArgs : EventArgs
	{
		public RawKeyEventArgs(int vkCode, string character)
		{
			Character = character;
			Key = KeyInterop.KeyFromVirtualKey(vkCode);
		}

		public string Character { get; private set; }

		public Key Key { get; private set; }
	}
}
