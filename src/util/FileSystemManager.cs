using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IXSALIA.raldezo;

namespace IXSALIA.util
{
    /// <summary>
    /// 文件和文件夹的系统图标及类型名
    /// </summary>
    public static class FileSystemManager
    {
        public enum ItemState
        {
            Undefined,
            Opened,
            LargeIcon
        }

        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_OPENICON = 0x2;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public static ImageSource GetImageSource(string path)
        {
            return GetImageSource(path, ItemState.Undefined);
        }

        /// <summary>
        /// 本地存在的文件或文件夹的图标
        /// </summary>
        public static ImageSource GetImageSource(string path, ItemState state)
        {
            string typeName = "";
            return getIcon(path, 0, iconFlags(state), ref typeName);
        }

        /// <summary>
        /// 只按名称取文件夹图标和类型名（远程路径在本地不存在）
        /// </summary>
        public static ImageSource GetFolderImageSource(string path, ref string typeName)
        {
            return getIcon(path, FILE_ATTRIBUTE_DIRECTORY, SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES | Win32.SHGFI_TYPENAME, ref typeName);
        }

        /// <summary>
        /// 只按扩展名取文件图标和类型名
        /// </summary>
        public static ImageSource GetFileImageSource(string path, ref string typeName)
        {
            return getIcon(path, FILE_ATTRIBUTE_NORMAL, SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES | Win32.SHGFI_TYPENAME, ref typeName);
        }

        private static uint iconFlags(ItemState state)
        {
            if (state == ItemState.LargeIcon)
            {
                return 0;
            }
            if (state == ItemState.Opened)
            {
                return SHGFI_SMALLICON | SHGFI_OPENICON;
            }
            return SHGFI_SMALLICON;
        }

        private static ImageSource getIcon(string path, uint attributes, uint flags, ref string typeName)
        {
            SHFileInfo info = new SHFileInfo();
            Win32.SHGetFileInfo(path, attributes, out info, (uint)Marshal.SizeOf(info), flags | SHGFI_ICON);
            if (info.szTypeName != null)
            {
                typeName = info.szTypeName.Trim();
            }
            if (info.hIcon == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                ImageSource image = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                image.Freeze();
                return image;
            }
            finally
            {
                DestroyIcon(info.hIcon);
            }
        }
    }
}
