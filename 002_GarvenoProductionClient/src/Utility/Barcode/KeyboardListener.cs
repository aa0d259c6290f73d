/*
 * A low-level keyboard hook (WH_KEYBOARD_LL) over the whole desktop, as a keyboard-wedge scanner
 * types its barcodes. Each key press raises KeyDown with the key and the character it types under
 * the current layout and Shift/Caps Lock state. The hook lives on the creating thread, which must
 * run a message loop (the UI thread); Dispose removes it.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Fenbera.Utils;
using Garveno.Client;

namespace Garveno.ProductionClient.Utility.Barcode
{
    public class KeyboardListener : IDisposable
    {
        const int WH_KEYBOARD_LL = 13;
        const int WM_KEYDOWN = 0x0100;
        const int WM_SYSKEYDOWN = 0x0104;
        const int VK_SHIFT = 0x10;
        const int VK_CAPITAL = 0x14;

        delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        struct KBDLLHOOKSTRUCT
        {
            public int vkCode;
            public int scanCode;
            public int flags;
            public int time;
            public IntPtr dwExtraInfo;
        }

        // Kept in a field so that the delegate handed to Windows is not collected.
        readonly LowLevelKeyboardProc hookProc;
        IntPtr hookId;

        public event RawKeyEventHandler KeyDown;

        public KeyboardListener()
        {
            hookProc = HookCallback;
            using (var process = Process.GetCurrentProcess())
            using (var module = process.MainModule)
            {
                hookId = SetWindowsHookEx(WH_KEYBOARD_LL, hookProc, GetModuleHandle(module.ModuleName), 0);
            }
        }

        IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0 && (wParam == (IntPtr)WM_KEYDOWN || wParam == (IntPtr)WM_SYSKEYDOWN))
            {
                var data = (KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(KBDLLHOOKSTRUCT));
                try
                {
                    KeyDown?.Invoke(this, new RawKeyEventArgs(data.vkCode, ToCharacter(data.vkCode, data.scanCode)));
                }
                catch (Exception ex)
                {
                    Log.Default.Exception(ex, "KeyboardListener");
                }
            }
            return CallNextHookEx(hookId, nCode, wParam, lParam);
        }

        static string ToCharacter(int vkCode, int scanCode)
        {
            var state = new byte[256];
            if ((GetAsyncKeyState(VK_SHIFT) & 0x8000) != 0)
                state[VK_SHIFT] = 0x80;
            if ((GetKeyState(VK_CAPITAL) & 1) != 0)
                state[VK_CAPITAL] = 0x01;
            var sb = new StringBuilder(8);
            var count = ToUnicodeEx((uint)vkCode, (uint)scanCode, state, sb, sb.Capacity, 0, GetKeyboardLayout(0));
            return count > 0 ? sb.ToString(0, count) : string.Empty;
        }

        public void Dispose()
        {
            if (hookId != IntPtr.Zero)
            {
                UnhookWindowsHookEx(hookId);
                hookId = IntPtr.Zero;
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("user32.dll")]
        static extern short GetAsyncKeyState(int vKey);

        [DllImport("user32.dll")]
        static extern short GetKeyState(int nVirtKey);

        [DllImport("user32.dll")]
        static extern IntPtr GetKeyboardLayout(uint idThread);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte[] lpKeyState, StringBuilder pwszBuff, int cchBuff, uint wFlags, IntPtr dwhkl);
    }
}
