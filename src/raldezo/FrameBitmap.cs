using System;
using System.Runtime.InteropServices;

namespace IXSALIA.raldezo
{
    /// <summary>
    /// One frame of the remote screen: a 24-bit top-down DIB section whose rows are 4-byte
    /// aligned; UpdateBitmap copies a rectangle of packed 24-bit rows into it.
    /// </summary>
    public class FrameBitmap
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct BITMAPINFOHEADER
        {
            public int biSize;
            public int biWidth;
            public int biHeight;
            public short biPlanes;
            public short biBitCount;
            public int biCompression;
            public int biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public int biClrUsed;
            public int biClrImportant;
        }

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFOHEADER pbmi, uint iUsage, out IntPtr ppvBits, IntPtr hSection, uint dwOffset);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        private IntPtr hbitmap = IntPtr.Zero;
        private IntPtr membuf = IntPtr.Zero;
        private int width;
        private int height;
        private int stride;

        public IntPtr HBITMAP
        {
            get { return hbitmap; }
        }

        public IntPtr MemBuf
        {
            get { return membuf; }
        }

        public void InitBitmap(int width, int height, IntPtr hwnd)
        {
            this.width = width;
            this.height = height;
            this.stride = (width * 3 + 3) & ~3;
            BITMAPINFOHEADER bmi = new BITMAPINFOHEADER();
            bmi.biSize = Marshal.SizeOf(bmi);
            bmi.biWidth = width;
            bmi.biHeight = -height;
            bmi.biPlanes = 1;
            bmi.biBitCount = 24;
            hbitmap = CreateDIBSection(IntPtr.Zero, ref bmi, 0, out membuf, IntPtr.Zero, 0);
        }

        public unsafe void UpdateBitmap(IntPtr buf, int size, int x, int y, int width, int height)
        {
            if (membuf == IntPtr.Zero || x < 0 || y < 0 || x + width > this.width || y + height > this.height || size < width * height * 3)
            {
                return;
            }
            int rowBytes = width * 3;
            byte* src = (byte*)buf;
            byte* dst = (byte*)membuf + y * stride + x * 3;
            for (int j = 0; j < height; j++)
            {
                Buffer.MemoryCopy(src + j * rowBytes, dst + j * stride, rowBytes, rowBytes);
            }
        }

        public void ReleaseBitmap()
        {
            if (hbitmap != IntPtr.Zero)
            {
                DeleteObject(hbitmap);
            }
            hbitmap = IntPtr.Zero;
            membuf = IntPtr.Zero;
        }
    }
}
