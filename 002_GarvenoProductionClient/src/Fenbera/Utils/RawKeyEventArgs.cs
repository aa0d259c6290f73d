using System;
using System.Windows.Input;

namespace Fenbera.Utils
{
	/// <summary>
	/// A key press seen by a low-level keyboard hook: the virtual key, whether it came with Alt,
	/// and the character it types (empty for keys that type none).
	/// </summary>
	public class RawKeyEventArgs : EventArgs
	{
		public RawKeyEventArgs(int vkCode, bool isSysKey, string character)
		{
			VKCode = vkCode;
			IsSysKey = isSysKey;
			Character = character;
			Key = KeyInterop.KeyFromVirtualKey(vkCode);
		}

		public int VKCode { get; private set; }

		public bool IsSysKey { get; private set; }

		public string Character { get; private set; }

		public Key Key { get; private set; }
	}
}
