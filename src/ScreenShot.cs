using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// Takes a picture of this machine's screen and sends it as a file to a device through the
    /// engine's file transfer.
    /// </summary>
    public static class ScreenShot
    {
        public static void SendScreenshot(string fromJid, string toJid)
        {
            Rectangle bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            string file = Path.Combine(Path.GetTempPath(), StringUtils.toUID(fromJid) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg");
            using (Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                }
                bitmap.Save(file, ImageFormat.Jpeg);
            }
            AgentService.Instance.SendLocalFile(AgentService.Instance.InitFileTransfer(), toJid, file);
        }
    }
}
