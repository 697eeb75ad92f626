using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Interop;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;


namespace IXSALIA.raldezo
{
    public class RemoteControlCanvas : Grid, ClipboardMonitorListener
    {
        public void onClipboardTextChanged(string text)
        {
            if (vncClientID > 0)
            {
                AgentService.Instance.xtvSendClipboardText(vncClientID, text);
            }

        }
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);


        private IntPtr hwnd = IntPtr.Zero;
        public IntPtr hWnd
        {
            get { return hwnd; }
            set { hwnd = value; }
        }

        private uint vncclientid = 0;
        public uint vncClientID
        {
            get { return vncclientid; }
            set { vncclientid = value; }
        }

        private int frameWidth = 0;
        public int ScreenWidth
        {
            get { return frameWidth; }
        }
        private int frameHeight = 0;
        public int ScreenHeight
        {
            get { return frameHeight; }
        }

        private FrameBuffer frameBuffer;

        private WriteableBitmap bitmapSource;

        private bool needUpdateBitmap = false;

        private bool renderPending = false;

        private int mouseMask = 0;

        FPSHelper bufferFPS = null;
        FPSHelper renderFPS = null;

        long updateBufferElapse = 0;
        long updateBufferCount = 0;

        bool showFps = false;
        private struct UpdateFrameBuf
        {
            public int ticks;
            public int index;
            public int x;
            public int y;
            public int width;
            public int height;
        }
        private static int UpdateFrameBufCount = 20;
        private UpdateFrameBuf[] frameBuf = new UpdateFrameBuf[UpdateFrameBufCount];
        private int frameBufIndex = -1;

        public RemoteControlCanvas()
        {
            initInput();
        }

        #region input
        private bool isControl = true;
        private HashSet<uint> keydownMaps = new HashSet<uint>();

        void initInput()
        {
            this.GotFocus += new RoutedEventHandler(RemoteForm_GotFocus);
            this.LostFocus += new RoutedEventHandler(RemoteForm_LostFocus);
        }

        void RemoteForm_LostFocus(object sender, EventArgs e)
        {
            App.OnCharacterInputtedCallBack = null;
        }

        void RemoteForm_GotFocus(object sender, EventArgs e)
        {
            App.OnCharacterInputtedCallBack = new App.CharacterInputtedCallBack(sendInputText);
        }
        void sendInputText(System.Windows.Input.TextCompositionEventArgs e)
        {
            AgentService.Instance.xtvSendInputText(vncClientID, e.Text);
        }
  
        #endregion


        ~RemoteControlCanvas()
        {
            bitmapSource = null;
            System.GC.Collect();
        }
        System.Threading.ReaderWriterLock updateLock = new System.Threading.ReaderWriterLock();

#region WPF2D
        private Rect GetFrameRect(bool noZoomOut)
        {
            Size curSize = new Size(this.frameWidth, this.frameHeight);
            Size canvasSize = this.RenderSize;
            Size frameSize = new Size();

            if (curSize.Width <= canvasSize.Width && curSize.Height <= canvasSize.Height && noZoomOut)
            {
                frameSize.Width = curSize.Width;
                frameSize.Height = curSize.Height;
            }
            else if (curSize.Width / canvasSize.Width > curSize.Height / canvasSize.Height)
            {
                frameSize.Width = canvasSize.Width;
                frameSize.Height = curSize.Height / (curSize.Width / canvasSize.Width);
            }
            else
            {
                frameSize.Width = curSize.Width / (curSize.Height / canvasSize.Height);
                frameSize.Height = canvasSize.Height;
            }
            return new Rect((int)((canvasSize.Width - frameSize.Width) / 2), (int)((canvasSize.Height - frameSize.Height) / 2), (int)frameSize.Width, (int)frameSize.Height);

        }
        private bool PointInFrame(System.Windows.Point position)
        {
            if (GetFrameRect(true).Contains(position))
            {
                return true;
            }

            return false;

        }
        private System.Windows.Point GetFramePoint(System.Windows.Point position)
        {
            System.Windows.Point inposition = position;
            Rect rect=GetFrameRect(true);
            double ratio = rect.Size.Width / this.frameWidth;

            //real position in remote screen, 0-width ,0-height
            inposition.X -= rect.Left;
            inposition.Y -= rect.Top;

            inposition.X /=ratio;
            inposition.Y /=ratio;

            return inposition;
        }
        #endregion


        #region WPF

        protected override void OnRender(DrawingContext dc)
        {
            long ticks2 = System.DateTime.Now.Ticks;


            base.OnRender(dc);

            if (remoteForm != null)
            {
                return;
            }

            dc.DrawRectangle(Brushes.Black, null, new Rect(this.RenderSize));

            {
                Rect rect=GetFrameRect(true);
                try
                {
                    if (frameBuffer != null)
                    {
                            if (needUpdateBitmap || bitmapSource == null)
                            {
                                if (bitmapSource == null)
                                {
                                    IntPtr hbmp = frameBuffer.GetFrameBitmap();
                                    if (hbmp != IntPtr.Zero)
                                    {
                                        bitmapSource = new WriteableBitmap(
                                        System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hbmp,
                                        IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()));
                                    }                                    
                                }
                                needUpdateBitmap = false;
                            }
                            if (bitmapSource != null)
                            {
                                dc.DrawImage(bitmapSource, rect);
                            }
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e);
                }

                renderPending = false;

                ticks2 = System.DateTime.Now.Ticks - ticks2;
                if (showFps)
                {
                    if (renderFPS != null)
                    {
                        renderFPS.Ticks();
                        FormattedText ft = new FormattedText("RenderFPS: " + renderFPS.ToString(),
                            System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                            new Typeface("Verdana"), 12.0, Brushes.White);
                        dc.DrawText(ft, new System.Windows.Point(0, 0));
                    }
                    if (bufferFPS != null)
                    {
                        FormattedText ft = new FormattedText("BufferFPS: " + bufferFPS.ToString(),
                        System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        new Typeface("Verdana"), 12.0, Brushes.White);
                        dc.DrawText(ft, new System.Windows.Point(0, 20));
                    }
                    double elapse1 = ((double)updateBufferElapse) / ((double)System.TimeSpan.TicksPerMillisecond);
                    FormattedText ft2 = new FormattedText("UpdateElapse: " + elapse1.ToString("F2"),
                    System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface("Verdana"), 12.0, Brushes.White);
                    dc.DrawText(ft2, new System.Windows.Point(0, 40));

                    double elapse2 = ((double)ticks2) / ((double)System.TimeSpan.TicksPerMillisecond);
                    ft2 = new FormattedText("RenderElapse: " + elapse2.ToString("F2"),
                    System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface("Verdana"), 12.0, Brushes.White);
                    dc.DrawText(ft2, new System.Windows.Point(0, 60));

                    for (int i = 0; i < UpdateFrameBufCount; ++i)
                    {

                        ft2 = new FormattedText(string.Format("FrameUpdate {0}  {1}:{2},{3},{4},{5}", frameBuf[i].ticks, frameBuf[i].index, frameBuf[i].x, frameBuf[i].y, frameBuf[i].width, frameBuf[i].height),
                    System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface("Verdana"), 12.0, Brushes.White);
                        dc.DrawText(ft2, new System.Windows.Point(0, 80 + i * 20));
                    }


                }
            }
        }

        #endregion
        #region windows forms

        private RemoteForm remoteForm=null;

        public System.Windows.Controls.Image imgControl;

        public System.Windows.Forms.Integration.WindowsFormsHost paintFormHost=null;
        #endregion

        public void InitRemoteCanvas(System.Windows.Window topWindow,uint vncClientID)
        {
            if (this.vncClientID == vncClientID)
            {
                UpdateRemoteCanvas(frameWidth, frameHeight);
                return;
            }

            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(topWindow);

             IntPtr hwnd = helper.Handle;

             this.hWnd = hwnd;
            SetupRenderTimer();

            this.vncClientID=vncClientID;
          

            if (paintFormHost != null)
            {
                remoteForm = new RemoteForm(vncClientID,ZoomMode.ZOOM_MODE_AUTOSIZE);
                remoteForm.TopLevel = false;
                remoteForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                paintFormHost.Child = remoteForm;
                remoteForm.InitFrame(frameWidth, frameHeight);
                remoteForm.IsControl = isControl;
            }

            ClipboardMonitorDispatcher.addListener(this);

        }
        public void UninitRemoteCanvas()
        {
            ClipboardMonitorDispatcher.removeListener(this);

            if (bufferFPS != null)
            {
                bufferFPS.Stop();
            }
            if (renderFPS != null)
            {
                renderFPS.Stop();
            }

            StopRenderTimer();
     

            if (remoteForm != null)
            {
                paintFormHost.Child = null;

                remoteForm.Close();
                remoteForm = null;
            }
    

            UninitFrame();

            this.InvalidateVisual();

            GC.Collect();
        }
        public void SetFocus()
        {
            if (remoteForm != null)
            {
                remoteForm.SetFocus();
            }
        }

        public void UpdateRemoteCanvas(int width, int height)
        {
            frameWidth = width;
            frameHeight = height;

            if (paintFormHost != null)
            {
                {
                    if (remoteForm != null)
                    {
                        remoteForm.Close();
                        remoteForm = null;
                    }
                    remoteForm = new RemoteForm(vncClientID, ZoomMode.ZOOM_MODE_AUTOSIZE);
                    remoteForm.TopLevel = false;
                    remoteForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                    paintFormHost.Child = remoteForm;

                    remoteForm.InitFrame(frameWidth, frameHeight);
                    remoteForm.IsControl = isControl;
                }
            }
     
        }

        public void UpdateImageControl()
        {
            if (imgControl == null || bitmapSource==null)
            {
                return;
            }
            imgControl.Source = bitmapSource;

        }
        public void SetupRenderTimer()
        {
        }

        public void StopRenderTimer()
        {
        }
       private void RenderTicks(object sender, object e)
        {
            if (renderPending)
            {
                this.InvalidateVisual();
            }
        }

        public void InitFrame(int width,int height)
        {
            frameWidth = width;
            frameHeight = height;

            if ((frameWidth%8) != 0)
            {
                frameWidth=((frameWidth/8)+1)*8;
            }

            bufferFPS = new FPSHelper();
            bufferFPS.Start();

            renderFPS = new FPSHelper();
            renderFPS.Start();

            frameBuffer = new FrameBuffer();
            frameBuffer.InitFrameBuffer(width, height, hwnd, 3);

            needUpdateBitmap=true;
        }
        public void SwitchZoomMode(string mode)
        {
            if (remoteForm != null)
            {
                if (mode.Equals("auto"))
                {
                    remoteForm.SwitchZoomMode(ZoomMode.ZOOM_MODE_AUTOSIZE);
                }
                else if (mode.Equals("original"))
                {
                    remoteForm.SwitchZoomMode(ZoomMode.ZOOM_MODE_ORIGINAL);
                }
            }
        }

        public void UpdateFrame(IntPtr buf, int size, int x, int y, int width,int height,int type)
        {
            if (remoteForm != null)
            {
                remoteForm.onRemoteControlFrameUpdate(vncclientid, buf, size, x, y, width, height, type);
                return;
            }
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        long ticks2=System.DateTime.Now.Ticks;
                        System.Drawing.Rectangle rect=new System.Drawing.Rectangle(x, y, width, height);
        

                        if (bitmapSource ==null&&frameBuffer != null)
                        {
                            frameBuffer.UpdateFrameBuffer(buf, size, x, y, width, height);
                            needUpdateBitmap = true;

                        }
                        if (imgControl != null && bitmapSource==null)
                        {
                            IntPtr hbmp = frameBuffer.GetFrameBitmap();
                            if (hbmp != IntPtr.Zero)
                            {
                                bitmapSource = new WriteableBitmap(
                                System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hbmp,
                                IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()));
                            }
                            UpdateImageControl();
                        }
                        else if (bitmapSource !=null)
                        {
                            System.Windows.Int32Rect rt = new System.Windows.Int32Rect(x, y, width, height);
                            bitmapSource.WritePixels(rt, buf, size, width * 3);
                            needUpdateBitmap = true;
                        }

                        bufferFPS.Ticks();
                        UpdateFrameBuffer(rect);

                        updateBufferElapse = System.DateTime.Now.Ticks - ticks2;
                        updateBufferCount++;
                        {
						    if (frameBufIndex >= (UpdateFrameBufCount - 1))
                            {
                                for (int i = 1; i < UpdateFrameBufCount; ++i )
                                {
                                    frameBuf[i-1] = frameBuf[i];
                                }
                            }
                            else
                            {
                                frameBufIndex++;
                            }
                           frameBuf[frameBufIndex].ticks = Environment.TickCount%100000;
                                  frameBuf[frameBufIndex].index = (int)updateBufferCount;
                                  frameBuf[frameBufIndex].x = x;
                                  frameBuf[frameBufIndex].y = y;
                                  frameBuf[frameBufIndex].width = width;
                                  frameBuf[frameBufIndex].height = height;
                 
                        }

                        this.InvalidateVisual();

                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                    }
                }));
            }
           
        }
        public void UninitFrame()
        {
            if (frameBuffer != null)
            {
                frameBuffer.ReleaseFrameBuffer();
            }
            frameBuffer = null;

            bitmapSource=null;

            System.GC.Collect();
        }
        public void UpdateFrameBuffer(System.Drawing.Rectangle rect)
        {
            renderPending = true;
        }
        public void UpdateStaticInfo(int type,int value)
        {
            remoteForm.UpdateStaticInfo(type, value);
        }
      

        public bool IsControl
        {
            get
            {
                return isControl;
            }
            set
            {
                isControl = value;
                if (remoteForm != null)
                {
                    remoteForm.IsControl = value;
                }
            }
        }

        public void RestoreKeyState()
        {
            if (keydownMaps.Count > 0)
            {
                var list = keydownMaps.ToList();
                for (var i = list.Count - 1; i >= 0; i--)
                {
                    uint xkey = list[i];
                    keydownMaps.Remove(xkey);

                    AgentService.Instance.xtvSendKeyEvent(vncclientid, (int)xkey, 0);
                }
            }
        }


        #region Control Implementation
        public void WindowKeyDown(KeyEventArgs e)
        {
            Console.WriteLine(e.Key.ToString() + " Down");
            Console.WriteLine(e.SystemKey.ToString() + " Down");

            if (vncclientid == 0 || isControl==false)
            {
                return;
            }

            bool shift = false;
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) || System.Console.CapsLock)
            {
                shift = true;
            }

            if ((e.Key == Key.System && e.SystemKey == Key.LeftAlt)
                || (e.Key == Key.System && e.SystemKey == Key.RightAlt))
            {
                uint xkey = KeyMap.FindXKey(e.SystemKey, shift);
                if (xkey != 0)
                {
                    keydownMaps.Add(xkey);
                    AgentService.Instance.xtvSendKeyEvent(vncclientid, (int)xkey,1);
                }

            }
            else if (e.Key == Key.System && e.SystemKey != 0)
            {
                uint xkey = KeyMap.FindXKey(e.SystemKey, shift);
                if (xkey != 0)
                {
                    keydownMaps.Add(xkey);
                    AgentService.Instance.xtvSendKeyEvent(vncclientid, (int)xkey,1);
                }
            }
            else
            {
                uint xkey = KeyMap.FindXKey(e.Key, shift);
                if (xkey != 0)
                {
                    keydownMaps.Add(xkey);
                    AgentService.Instance.xtvSendKeyEvent(vncclientid, (int)xkey, 1);

                }
            }
        }

        public void WindowKeyUp(KeyEventArgs e)
        {

            Console.WriteLine(e.Key.ToString() + " Up");
            Console.WriteLine(e.SystemKey.ToString() + " Up");

            if (vncclientid == 0 || isControl==false)
            {
                return;
            }

            bool shift = false;
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) || System.Console.CapsLock)
            {
                shift = true;
            }

            if ((e.Key == Key.System && e.SystemKey == Key.LeftAlt)
                || (e.Key == Key.System && e.SystemKey == Key.RightAlt))
            {
                uint xkey = KeyMap.FindXKey(e.SystemKey, shift);
                if (xkey != 0)
                {
                    keydownMaps.Add(xkey);
                    AgentService.Instance.xtvSendKeyEvent(vncclientid, (int)xkey, 0);
                }

            }
            else if (e.Key == Key.System && e.SystemKey != 0)
            {
                uint xkey = KeyMap.FindXKey(e.SystemKey, shift);
                if (xkey != 0)
                {
                    keydownMaps.Add(xkey);
                    AgentService.Instance.xtvSendKeyEvent(vncclientid, (int)xkey, 0);
                }
            }
            else
            {
                uint xkey = KeyMap.FindXKey(e.Key, shift);
                if (xkey != 0)
                {
                    if (keydownMaps.Contains(xkey))
                    {
                        keydownMaps.Remove(xkey);
                    }
                    AgentService.Instance.xtvSendKeyEvent(vncclientid, (int)xkey, 0);
                }
            }
        }
        private void SendPointEvent(System.Windows.Point position)
        {
            if(isControl==false)
            {
                return;
            }
            AgentService.Instance.xtvSendPointerEvent(vncclientid, (int)position.X, (int)position.Y, mouseMask);

        }
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (!PointInFrame(e.GetPosition(this)))
            {
                return;
            }
            if (vncclientid == 0 || isControl==false)
            {
                return;
            }

            bool needUpdate = true;

            switch (e.ChangedButton)
            {
                case MouseButton.Left:
                    mouseMask |= XTService.rfbButton1Mask;
                    break;
                case MouseButton.Middle:
                    mouseMask |= XTService.rfbButton2Mask;
                    break;
                case MouseButton.Right:
                    mouseMask |= XTService.rfbButton3Mask;
                    break;
                default:
                    needUpdate = false;
                    break;
            }

            if (needUpdate)
            {            
                System.Windows.Point framePosition = GetFramePoint(e.GetPosition(this));
                SendPointEvent(framePosition);

                mouseMask &= ~(XTService.rfbButton4Mask | XTService.rfbButton5Mask);
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (vncclientid == 0 || isControl==false)
            {
                return;
            }
            if (!PointInFrame(e.GetPosition(this)))
            {
                return;
            }
            bool needUpdate = true;

            switch (e.ChangedButton)
            {
                case MouseButton.Left:
                    mouseMask &= ~XTService.rfbButton1Mask;
                    break;
                case MouseButton.Middle:
                    mouseMask &= ~XTService.rfbButton2Mask;
                    break;
                case MouseButton.Right:
                    mouseMask &= ~XTService.rfbButton3Mask;
                    break;
                default:
                    needUpdate = false;
                    break;
            }

            if (needUpdate)
            {
                System.Windows.Point framePosition = GetFramePoint(e.GetPosition(this));
                SendPointEvent(framePosition);

                mouseMask &= ~(XTService.rfbButton4Mask | XTService.rfbButton5Mask);
            }
        }


        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (vncclientid == 0 || isControl==false)
            {
                return;
            }
            if (!PointInFrame(e.GetPosition(this)))
            {
                return;
            }
            System.Windows.Point framePosition = GetFramePoint(e.GetPosition(this));
            SendPointEvent(framePosition);

            mouseMask &= ~(XTService.rfbButton4Mask | XTService.rfbButton5Mask);

        }


        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            if (vncclientid == 0 || isControl==false)
            {
                return;
            }
            if (!PointInFrame(e.GetPosition(this)))
            {
                return;
            }
            int count=1;
            int times = 0;
            if (e.Delta > 0)
            {
                times = e.Delta / 40;
                mouseMask |= XTService.rfbWheelUpMask;

            }
            else
            {
                times = e.Delta/-40;

                mouseMask |= XTService.rfbWheelDownMask;

            }

            if (count != 0)
            {
                System.Windows.Point framePosition = GetFramePoint(e.GetPosition(this));
                for (int i = 0; i < times; ++i)
                {
                    SendPointEvent(framePosition);
                }
                
            }
        }
        #endregion
    }
}
