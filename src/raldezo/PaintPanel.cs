using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;

namespace IXSALIA.raldezo
{
	public class PaintPanel : System.Windows.Forms.Panel
	{
      ReaderWriterLock myLock = new ReaderWriterLock();
        
      private int frameWidth;
      private int frameHeight;
      System.Drawing.Bitmap frameBuffer = null;
      Byte[] frameMemBuf = null;
      private uint vncClientID;
      private float frameZoom = 1.0f; // 比例因子
      private bool isControl = true; // 允许控制
      private RectangleF frameUpdateRect;
      
      int LastPaint = 0;

      private int mouseMask;

      private bool fastDraw = false; // true:快速画图，不支持半透明
      private bool noZoomOut = true; // 不缩小为适应

      private ZoomMode zMode = ZoomMode.FIXED;

      RemoteForm remoteForm;

      System.Windows.Forms.Timer updateTimer;
      PaintPanel paintPanel;
      Point point = new Point();
      bool outputStaticInfo = false; // 输出自身的状态信息。调试用
      double updateStart = 0;
      double updateCount = 0;
      double ups = 0;
      double frameStart = 0;
      double frameCount = 0;
      double fps = 0;
      int render_elapse = 0;
      int max_render_elapse = 0;

      public int RfbUpdateFrameElapse = 0; // ms. 接收单个完整UPDATE FRAME的时间
      public int RfbUpdateFrameLagcy = 0; // ms. 最近一个完整的UPDATE FRAME的时间
      public int RfbTightCount = 0; // 共收到Tight编码块数量
      public int RfbTightZlibCount = 0; // Tight ZLIB块数量
      public int RfbTightFillCount = 0; // Tight FILL块数量
      public int RfbTightJpegCount = 0; // Tight JPEG块数量
      public int RfbCopyRectCount = 0; // Tight 矩阵复制数量

      private System.ComponentModel.IContainer components = null;

      public PaintPanel(RemoteForm remoteForm, UInt32 clientid)
		{
         InitializeComponent();

         paintPanel = this;

         this.remoteForm = remoteForm;
         vncClientID = clientid;

         updateTimer = new System.Windows.Forms.Timer();
         updateTimer.Tick += (o, e) => { UpdateTimerEventProcessor(); };
         updateTimer.Interval = 50; // ms
         updateTimer.Start();

         if (App.AppParam.IndexOf("/show_rc_static_info") >= 0)
         {
            // 显示RemoteControl翻译状态
            outputStaticInfo = true;
         }
      }

      ~PaintPanel() // 析构函数
      {
         // used to be changed in Dispose() 2018.07.30 
         // and Dispose() will be called on Close() function of RemoteForm. 
         // Finally, "System.ObjectDisposedException: 无法访问已释放的对象。 对象名:“System.Windows.Forms.Timer”。" occurs. 2018.07.30 

         updateTimer.Stop();
      }

      private void PaintPanel_MouseMove(object sender, MouseEventArgs e)
      {
         System.Console.WriteLine("x:" + e.X.ToString() + ", y:" + e.Y.ToString());

         remoteForm.ScrollToCenter(e.X, e.Y);

         point.X = e.X;
         point.Y = e.Y;
      }

		public ZoomMode ZoomMode
		{
         get { return zMode; }
			set
         {
            zMode = value;
            switch (zMode)
            {
               case ZoomMode.FIXED:
               default:
                  break;
               case ZoomMode.NONE:
                  break;
            }
         }
      }

      public bool IsControl
      {
         get { return isControl; }
         set { isControl = value; }
      }

      public void InitFrame(int width, int height)
      {
         frameWidth = width;
         frameHeight = height;

         this.Size = new Size(width, height);

         if (frameWidth > 0 && frameHeight > 0)
         {
            frameBuffer = new Bitmap(frameWidth, frameHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            frameMemBuf = new Byte[frameWidth * frameHeight * 3];
         }
      }

      private void UpdateFrameZoom()
      {
         if (frameWidth > 0 && frameHeight > 0)
         {
            System.Drawing.SizeF size = this.ClientSize;
            float zoomx = Math.Min(1.0f, size.Width / frameWidth);
            float zoomy = Math.Min(1.0f, size.Height / frameHeight);
            frameZoom = Math.Min(zoomx, zoomy);
         }
         else
         {
            frameZoom = 1;
         }
      }

      private void UpdateTimerEventProcessor()
      {
         this.Invalidate();
      }

		private void PaintForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
         try
         {
            int a = Environment.TickCount;

            myLock.AcquireReaderLock(1000);

            System.Drawing.Graphics gr = e.Graphics;

            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighSpeed;
            gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
            gr.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;

            Rectangle rect = this.ClientRectangle;

            int extra_width = 0;
            int extra_height = 0;
            int show_left = 0;
            int show_top = 0;

            if (frameBuffer != null)
            {
               if (this.Size.Width > frameWidth && this.Size.Height > frameHeight)
               {
                  extra_width = (this.Size.Width - frameWidth) / 2;
                  extra_height = (this.Size.Height - frameHeight) / 2;

                  gr.DrawImage(frameBuffer, new Point(extra_width, extra_height));

                  show_left = extra_width;
                  show_top = extra_height;
               }
               else
               if (!fastDraw || frameUpdateRect.IsEmpty)
               {
                  gr.DrawImage(frameBuffer, GetFrameRect(noZoomOut),
                              new RectangleF(0, 0, frameWidth, frameHeight),
                              System.Drawing.GraphicsUnit.Pixel);

                  frameUpdateRect = RectangleF.Empty;
               }
               else
               {
                  gr.DrawImage(frameBuffer, GetUpdateRect(frameUpdateRect), frameUpdateRect, System.Drawing.GraphicsUnit.Pixel);
                  frameUpdateRect = RectangleF.Empty;
               }
            }

            myLock.ReleaseReaderLock();

            int b = Environment.TickCount;

            if (outputStaticInfo == true)
            {
               StringFormat format = new StringFormat();
               format.Alignment = StringAlignment.Near;
               format.LineAlignment = StringAlignment.Near;

               int width = 480;

               Color back_color = Color.FromArgb(80, Color.Black);
               gr.FillRectangle(new SolidBrush(back_color),
                                new Rectangle(show_left, show_top + 20, width, 64));

               string info = String.Format("zoom: {0}", frameZoom);
               gr.DrawString(info,
                  new System.Drawing.Font("Arial", 8.0f),
                  new System.Drawing.SolidBrush(System.Drawing.Color.Yellow),
                  new Rectangle(show_left, show_top + 16, width, 20),
                  format);

               info = String.Format("upd: {0}", GetUpdateRect(frameUpdateRect));
               gr.DrawString(info,
                  new System.Drawing.Font("Arial", 8.0f),
                  new System.Drawing.SolidBrush(System.Drawing.Color.Yellow),
                  new Rectangle(show_left, show_top + 32, width, 20),
                  format);

               info = String.Format("frm: {0}", frameUpdateRect);
               gr.DrawString(info,
                  new System.Drawing.Font("Arial", 8.0f),
                  new System.Drawing.SolidBrush(System.Drawing.Color.Yellow),
                  new Rectangle(show_left, show_top + 48, width, 20),
                  format);

               gr.FillRectangle(System.Drawing.Brushes.Black, new Rectangle(show_left, show_top + 20, width, 184));

               info = string.Format("ups: {0:f}", ups);
               gr.DrawString(info,
                  new System.Drawing.Font("Arial", 12.0f),
                  new System.Drawing.SolidBrush(System.Drawing.Color.Yellow),
                  new Rectangle(show_left, show_top + 20, width, 20),
                  format);

               info = string.Format("fps: {0:f}", fps);
               gr.DrawString(info,
                  new System.Drawing.Font("Arial", 12.0f),
                  new System.Drawing.SolidBrush(System.Drawing.Color.Yellow),
                  new Rectangle(show_left, show_top + 20 * 2, width, 20),
                  format);

               info = string.Format("render(max): {0}({1}) ms", render_elapse, max_render_elapse);
               gr.DrawString(info,
                  new System.Drawing.Font("Arial", 12.0f),
                  new System.Drawing.SolidBrush(System.Drawing.Color.Yellow),
                  new Rectangle(show_left, show_top + 20 * 3, width, 20),
                  format);

               info = string.Format("paint: {0} ms", b - a);
               gr.DrawString(info,
                  new System.Drawing.Font("Arial", 12.0f),
                  new System.Drawing.SolidBrush(System.Drawing.Color.Yellow),
                  new Rectangle(show_left, show_top + 20 * 4, width, 20),
                  format);

               info = string.Format("fupd(lag): {0}({1}) ms", RfbUpdateFrameElapse, RfbUpdateFrameLagcy);
               gr.DrawString(info,
                  new System.Drawing.Font("Arial", 12.0f),
                  new System.Drawing.SolidBrush(System.Drawing.Color.Yellow),
                  new Rectangle(show_left, show_top + 20 * 5, width, 20),
                  format);

               info = string.Format("tight fill: {0}", RfbTightFillCount);
               gr.DrawString(info,
                  new System.Drawing.Font("Arial", 12.0f),
                  new System.Drawing.SolidBrush(System.Drawing.Color.Yellow),
                  new Rectangle(show_left, show_top + 20 * 6, width, 20),
                  format);

               info = string.Format("tight jpeg: {0}", RfbTightJpegCount);
               gr.DrawString(info,
                  new System.Drawing.Font("Arial", 12.0f),
                  new System.Drawing.SolidBrush(System.Drawing.Color.Yellow),
                  new Rectangle(show_left, show_top + 20 * 7, width, 20),
                  format);

               info = string.Format("tight zlib: {0}", RfbTightZlibCount);
               gr.DrawString(info,
                  new System.Drawing.Font("Arial", 12.0f),
                  new System.Drawing.SolidBrush(System.Drawing.Color.Yellow),
                  new Rectangle(show_left, show_top + 20 * 8, width, 20),
                  format);

               info = string.Format("copyrect: {0}", RfbCopyRectCount);
               gr.DrawString(info,
                  new System.Drawing.Font("Arial", 12.0f),
                  new System.Drawing.SolidBrush(System.Drawing.Color.Yellow),
                  new Rectangle(show_left, show_top + 20 * 9, width, 20),
                  format);
            }

            frameCount++;
            if (frameStart == 0)
            {
               frameStart = Environment.TickCount;
            }
            else if (Environment.TickCount - frameStart > 5 * 100)
            {
               fps = frameCount / (Environment.TickCount - frameStart);
               fps = fps * 1000;
               frameStart = Environment.TickCount;
               frameCount = 0;
            }                         

            LastPaint = Environment.TickCount;
         }
         catch (Exception ee)
         {
            System.Console.WriteLine(ee.ToString());
         }
      }

      public void onRemoteControlEvent(UInt32 clientid, int vncEvent, int msg, IntPtr param0, IntPtr param1)
      {
         if (vncClientID != clientid) return;

         if (vncEvent == XTService.EVENT_XTV_FRAME_INIT)
         {
            frameWidth = ((int)param0);
            frameHeight = ((int)param1);

            this.Invoke(new Action(() =>
            {
            }));

            if (frameWidth > 0 && frameHeight > 0)
            {
               frameBuffer = new Bitmap(frameWidth, frameHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
               frameMemBuf = new Byte[frameWidth * frameHeight * 3];
            }
         }
      }

      public System.Drawing.Image byteArrayToImage(byte[] byteArrayIn) 
      {
         MemoryStream ms = new MemoryStream(byteArrayIn);
         System.Drawing.Image returnImage = System.Drawing.Image.FromStream(ms);
         return returnImage;
      }

      public Rectangle GetRectangle(RectangleF rect)
      {
         return new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
      }

      public RectangleF GetRectangleF(Rectangle rect)
      {
         return new RectangleF(rect.X, rect.Y, rect.Width, rect.Height);
      }

      public unsafe void onRemoteControlFrameUpdate(UInt32 clientid, IntPtr buf, int size, int x, int y, int width, int height, int type)
      {
         if (vncClientID != clientid) return;

         try
         {
            int a = Environment.TickCount;

            if (type == 0 || type == 2)
            {
               Rectangle rect = new Rectangle(x, y, width, height);

               myLock.AcquireWriterLock(1000);

               if (type == 2)
               {
                  if (frameWidth != width || frameHeight != height)
                  {
                     InitFrame(width, height);
                     frameUpdateRect = Rectangle.Empty;
                  }
               }

               {
                  if (frameBuffer != null)
                  {
                     System.Drawing.Imaging.BitmapData bd = frameBuffer.LockBits(new Rectangle(0, 0, frameWidth, frameHeight), System.Drawing.Imaging.ImageLockMode.ReadWrite, frameBuffer.PixelFormat);

                     if (x >= 0 && y >= 0 && width >= 0 && height >= 0 &&
                         x <= bd.Width - width && y <= bd.Height - height)
                     {
                        byte *frame = (byte *)bd.Scan0;
                        frame += y * bd.Stride + x * 3;

                        byte* ptmp = (byte*)buf;
                        int draw_width = bd.Width;
                        for (int j = 0; j < height; j++)
                        {
                           for (int i = 0; i < width; i++)
                           {
                              *frame = *ptmp;
                              frame++;
                              ptmp++;

                              *frame = *ptmp;
                              frame++;
                              ptmp++;

                              *frame = *ptmp;
                              frame++;
                              ptmp++;
                           }

                           frame = (byte*)bd.Scan0;
                           frame += (y + j + 1) * bd.Stride + x * 3;
                        }
                     }

                     frameBuffer.UnlockBits(bd);
                  }
               }

               myLock.ReleaseWriterLock(); 

               UpdateFrameBuffer(rect);
            }
            else if (type == 1)
            {
               try
               {
                  Rectangle rect = new Rectangle(x, y, width, height);
                  
                  myLock.AcquireWriterLock(1000);
                  byte* ptmp = (byte*)buf;

                  using UnmanagedMemoryStream us = new UnmanagedMemoryStream(ptmp, size);
                  using Bitmap bottomLayer = new Bitmap(us);

                  if (frameBuffer != null)
                  {
                     using Graphics gr = Graphics.FromImage(frameBuffer);

                     gr.DrawImage(bottomLayer, rect);
                     gr.Flush();
                  }

                  myLock.ReleaseWriterLock();
                  UpdateFrameBuffer(rect);
               }
               catch (Exception ex)
               {
                  if (myLock.IsWriterLockHeld) myLock.ReleaseWriterLock();
                  System.Console.WriteLine(ex.ToString());
               }
            }

            int c = Environment.TickCount;

            max_render_elapse = Math.Max(max_render_elapse, Environment.TickCount - a);

            // update UPS
            updateCount++;

            if (updateStart == 0)
            {
               updateStart = Environment.TickCount;
            }
            else if (Environment.TickCount - updateStart > 1 * 500)
            {
               ups = updateCount / (Environment.TickCount - updateStart);
               ups *= 1000;
               updateStart = Environment.TickCount;
               updateCount = 0;
            }

            int b = Environment.TickCount;

            render_elapse = (render_elapse + (b - a)) / 2;
         }
         catch (Exception ex)
         {
            if (myLock.IsWriterLockHeld) myLock.ReleaseWriterLock();
            System.Console.WriteLine(ex.ToString());
         }
      }
                 
      private void UpdateFrameBuffer(Rectangle rect)
      {
         if (updateTimer != null)
         {
            // using timer update
            frameUpdateRect = RectangleF.Union(frameUpdateRect, rect);
            return;
         }

         if (this.InvokeRequired)
         {
            this.Invoke(new Action(() =>
            {
               UpdateFrameBuffer(rect);
            }));

            return;
         }
         
         frameUpdateRect = RectangleF.Union(frameUpdateRect, rect);
         
         this.Invalidate();
      }

      private RectangleF GetFrameRect(bool noZoomOut)
      {
         SizeF size = this.ClientSize;
         if (frameZoom >= 1)
         {
            // 图像小于窗口, 局中, 不放缩
            return new RectangleF((size.Width - frameWidth) / 2, (size.Height - frameHeight) / 2,
                                  frameWidth * frameZoom, frameHeight * frameZoom);
         }

         // 图像大于窗口
         return new RectangleF((size.Width - frameWidth * frameZoom) / 2, (size.Height - frameHeight * frameZoom) / 2,
                                  frameWidth * frameZoom, frameHeight * frameZoom);            
      }

      private RectangleF GetUpdateRect(RectangleF rect)
      {
         RectangleF framerect = GetFrameRect(noZoomOut);

         SizeF size = this.ClientSize;
         RectangleF reportrect = rect;
       
         reportrect.X += framerect.X;
         reportrect.Y += framerect.Y;

         reportrect.Width *= frameZoom;
         reportrect.Height *= frameZoom;

         return reportrect;
      }

      private bool PointInFrame(Point position)
      {
         return GetFrameRect(noZoomOut).Contains(position);
      }

      private Point GetFramePoint(Point position)
      {
         Point pt = position;
         float x = pt.X;
         float y = pt.Y;

         RectangleF frameposition = GetFrameRect(noZoomOut);
         x -= frameposition.Left;
         y -= frameposition.Top;
       
         x /= frameZoom;
         y /= frameZoom;

         pt.X = (int)x;
         pt.Y = (int)y;

         return pt;
      }

      private void SendPointEvent(Point position)
      {
         if (!isControl) return;

         Point pt = position;
 
         AgentService.Instance.xtvSendPointerEvent(vncClientID, pt.X, pt.Y, mouseMask);
      }

      private void PaintForm_Resize(object sender, System.EventArgs e)
      {
         UpdateFrameZoom();
         frameUpdateRect = Rectangle.Empty;

         this.Invalidate();
      }

        private void PaintForm_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (vncClientID == 0 || !isControl) return;

                if (!PointInFrame(new Point(e.X, e.Y))) return;

                Point framepoint = GetFramePoint(new Point(e.X, e.Y));
                SendPointEvent(framepoint);

                mouseMask &= ~(XTService.rfbButton4Mask | XTService.rfbButton5Mask);
        }

      private void PaintForm_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
      {
            if (vncClientID == 0 || !isControl) return;

            if (!PointInFrame(new Point(e.X, e.Y))) return;

            bool bSend = true;
            switch (e.Button)
            {
               case MouseButtons.Left:
                  mouseMask |= XTService.rfbButton1Mask;
                  break;
               case MouseButtons.Middle:
                  mouseMask |= XTService.rfbButton2Mask;
                  break;
               case MouseButtons.Right:
                  mouseMask |= XTService.rfbButton3Mask;
                  break;
               default:
                  bSend = false;
                  break;
            }

            if (bSend)
            {
               Point framepoint = GetFramePoint(new Point(e.X, e.Y));
               SendPointEvent(framepoint);

               mouseMask &= ~(XTService.rfbButton4Mask | XTService.rfbButton5Mask);
            }
      }

      private void PaintForm_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
      {
            if (vncClientID == 0 || !isControl) return;

            if (!PointInFrame(new Point(e.X, e.Y))) return;

            bool bSend = true;
            switch (e.Button)
            {
               case MouseButtons.Left:
                  mouseMask &= ~XTService.rfbButton1Mask;
                  break;
               case MouseButtons.Middle:
                  mouseMask &= ~XTService.rfbButton2Mask;
                  break;
               case MouseButtons.Right:
                  mouseMask &= ~XTService.rfbButton3Mask;
                  break;
               default:
                  bSend = false;
                  break;
            }

            if (bSend)
            {
               Point framepoint = GetFramePoint(new Point(e.X, e.Y));
               SendPointEvent(framepoint);

               mouseMask &= ~(XTService.rfbButton4Mask | XTService.rfbButton5Mask);
            }
      }

      public void PaintPanel_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
      {
            if (vncClientID == 0 || !isControl) return;
            
            System.Console.WriteLine("PaintPanel_MouseWheel " + e.Delta.ToString());

            bool bSend = true;
            int times = 1;

            if (e.Delta > 0)
            {
                times = e.Delta / 40;
                mouseMask |= XTService.rfbWheelUpMask;
            }
            else
            {
                times = e.Delta / -40;
                mouseMask |= XTService.rfbWheelDownMask;
            }

            if (bSend)
            {
                //对应需要滚动的格数，循环发送鼠标操作值
                Point framepoint = GetFramePoint(new Point(e.X, e.Y));
                for (int i = 0; i < times; i++)
                {
                    SendPointEvent(framepoint);
                }

                mouseMask &= ~(XTService.rfbButton4Mask | XTService.rfbButton5Mask);
            }
      }

      public void UpdateStaticInfo(int type, int value)
      {
         if (type == 0)
         {
            RfbUpdateFrameElapse = (RfbUpdateFrameElapse + value) / 2;
         }
         else if (type == 1)
         {
            RfbUpdateFrameLagcy = value;
         }
         else if (type == 2)
         {
            RfbTightCount = value;
         }
         else if (type == 3)
         {
            RfbTightZlibCount = value;
         }
         else if (type == 4)
         {
            RfbTightFillCount = value;
         }
         else if (type == 5)
         {
            RfbTightJpegCount = value;
         }
         else if (type == 6)
         {
            RfbCopyRectCount = value;
         }
      }

      /// <summary> 
      /// 清理所有正在使用的资源。
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         if (disposing) updateTimer.Stop(); // the running timer roots the panel through its Tick handler
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.SuspendLayout();
         // 
         // PaintForm
         // 
         this.AutoScroll = true;
         this.BackColor = System.Drawing.Color.Black;
         this.ClientSize = new System.Drawing.Size(789, 552);
         this.DoubleBuffered = true;
         this.ImeMode = System.Windows.Forms.ImeMode.Off;
         this.Name = "PaintForm";
         this.Text = "PaintForm";
         this.Paint += new System.Windows.Forms.PaintEventHandler(this.PaintForm_Paint);
         this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PaintForm_MouseDown);
         this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.PaintForm_MouseMove);
         this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PaintForm_MouseUp);
         this.MouseWheel += this.PaintPanel_MouseWheel;
         this.Resize += new System.EventHandler(this.PaintForm_Resize);
         this.ResumeLayout(false);

      }
      #endregion
	}
}
