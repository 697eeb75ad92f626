/*
 * Holds Win32 message and input-method composition constants, along with P/Invoke declarations for
 * the input method manager and for reading key state.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace IXSALIA.raldezo
{
    static class NativeConstants
    {
        public const Int32 WM_IME_SETCONTEXT = 0x0281;
        public const Int32 WM_IME_COMPOSITION = 0x010F;
        public const Int32 WM_CHAR = 0x0102;
        public const Int32 GCS_COMPSTR = 0x0008;
    }

    static class NativeMethods
    {
        [DllImport("Imm32.dll")]
        public static extern IntPtr ImmGetContext(IntPtr hWnd);
        [DllImport("Imm32.dll")]
        public static extern IntPtr ImmAssociateContext(IntPtr hWnd, IntPtr hIMC);
        [DllImport("Imm32.dll")]
        public static extern bool ImmReleaseContext(IntPtr hWnd, IntPtr hIMC);
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true)]
        public static extern short GetKeyState(int keyCode);
        [DllImport("imm32.dll")]
        public static extern bool ImmGetOpenStatus(IntPtr hIMC);//选词窗开启状态
    }
}
