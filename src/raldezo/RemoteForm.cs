using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace IXSALIA.raldezo
{
    /// <summary>
    /// 远程控制窗体
    /// </summary>
    public class RemoteForm : Form
    {
        private uint xtvclientid = 0;//xtv远程桌面客户端ID
        private PaintPanel paintPanel;

        int frameWidth = 0;
        int frameHeight = 0;
        private IContainer components = null;
        ZoomMode zoomMode = ZoomMode.ZOOM_MODE_ORIGINAL;
        bool isControl = true;

        public RemoteForm(uint clientid, ZoomMode zMode)
        {

            InitializeComponent();

            zoomMode = zMode;
            xtvclientid = clientid;
        }

        /// <summary>
        /// 初始化帧信息
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void InitFrame(int width, int height)
        {
            frameWidth = width;
            frameHeight = height;

            // Each call builds a new PaintPanel; disposing the previous one also removes it from
            // Controls. Zoom mode and control state set before this call were only cached, and are
            // pushed into the panel here.
            if (paintPanel != null) paintPanel.Dispose();
            paintPanel = new PaintPanel(this, xtvclientid);
            paintPanel.AutoSize = true;
            paintPanel.AutoScroll = true;
            paintPanel.Dock = DockStyle.None;
            paintPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            paintPanel.ZoomMode = zoomMode;
            paintPanel.InitFrame(width, height);
            paintPanel.IsControl = isControl;
            this.Controls.Add(paintPanel);

            // The form starts at exactly the frame size, so original mode first shows the frame
            // 1:1 without scrolling.
            ClientSize = new Size(width, height);
            UpdateLayout();
        }

        /// <summary>
        /// Scrolls so the given offset sits at the middle of the form. Each axis is clamped to 0
        /// through (panel size − form size). For example, with form width 800, panel width 1920 and
        /// xoffset 1800, X becomes 1400 and is then clamped to 1120.
        /// </summary>
        public void ScrollToCenter(int xoffset, int yoffset)
        {
            Point p = new Point();
            p.X = xoffset - this.Width / 2;
            p.Y = yoffset - this.Height / 2;

            if (p.X < 0 || this.Width >= paintPanel.Width)
            {
                p.X = 0;
            }
            else
            {
                int maxX = paintPanel.Width - this.Width;
                if (maxX > 0)
                {
                    if (p.X > maxX)
                    {
                        p.X = maxX;
                    }
                }
            }

            if (p.Y < 0 || this.Height >= paintPanel.Height)
            {
                p.Y = 0;
            }
            else
            {
                int maxY = paintPanel.Height - this.Height;
                if (maxY > 0)
                {
                    if (p.Y > maxY)
                    {
                        p.Y = maxY;
                    }
                }
            }

            System.Console.WriteLine("--x:" + p.X + ", --y:" + p.Y);
            AutoScrollPosition = p;
        }

        /// <summary>
        /// 设置输入焦点到服务桌面正在共享的窗体(PaintPanel)上，否则接收到的键盘输入将没有焦点
        /// </summary>
        public void SetFocus()
        {
            paintPanel.Focus();
        }
        /// <summary>
        /// 接收到的远程桌面图像更新数据
        /// </summary>
        /// <param name="clientid"></param>
        /// <param name="buf"></param>
        /// <param name="size"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="type"></param>
        public void onRemoteControlFrameUpdate(uint clientid, IntPtr buf, int size, int x, int y, int width, int height, int type)
        {
            paintPanel.onRemoteControlFrameUpdate(clientid, buf, size, x, y, width, height, type);
        }

        #region 缩放模式设置

        /**
        * 设置缩放模式
        * @param mode
        */
        public void SwitchZoomMode(ZoomMode mode)
        {
            zoomMode = mode;
            if (paintPanel != null)
            {
                paintPanel.ZoomMode = mode;
                if (zoomMode == ZoomMode.ZOOM_MODE_AUTOSIZE)
                {
                    paintPanel.Dock = DockStyle.Fill;
                }
                else if (zoomMode == ZoomMode.ZOOM_MODE_ORIGINAL)
                {
                    paintPanel.Dock = DockStyle.None;
                    paintPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                    // Leaving fill mode resets the panel to frame size. UpdateLayout then grows it
                    // to at least the client size.
                    paintPanel.ClientSize = new Size(frameWidth, frameHeight);
                }
            }
            UpdateLayout();
        }

        #endregion
        /// <summary>
        /// Before InitFrame creates the panel, the value is only cached. InitFrame later applies it
        /// to the panel.
        /// </summary>
        public bool IsControl
        {
            set
            {
                if (paintPanel != null)
                {
                    paintPanel.IsControl = value;
                    isControl = value;
                }
                else
                {
                    isControl = value;
                }
            }
            get
            {
                if (paintPanel != null)
                    return paintPanel.IsControl;
                else
                    return isControl;
            }
        }

        #region 界面布局控制

        /**
         * 原始尺寸模式下获取PaintPanel所在的区域
         * @return
         */
        private Rectangle GetOriginalPanelRect()
        {
            Size clientsize = ClientSize;
            Size panelSize = new Size(frameWidth, frameHeight);
            Rectangle r = new Rectangle(0, 0, frameWidth, frameHeight);
            // Centers the frame on each axis where it is smaller than the client. With client
            // width 1000 and frame width 800, X is 100.
            if (panelSize.Width < clientsize.Width)
            {
                r.X = (clientsize.Width - panelSize.Width) / 2;
            }
            if (panelSize.Height < clientsize.Height)
            {
                r.Y = (clientsize.Height - panelSize.Height) / 2;
            }
            return r;
        }

        /**
         * 获取实际的PaintPanel的大小
         * @return
         */
        private Size GetPanelSize()
        {
            // The panel is never smaller than the client area, so the form only scrolls when the
            // frame is larger. With client 1000x700 and frame 800x900 this gives 1000x900.
            return new Size(Math.Max(ClientSize.Width, frameWidth), Math.Max(ClientSize.Height, frameHeight));
        }

        /**
         * 将RectangleF转换成Rectangle
         * @param rect
         * @return
         */
        public Rectangle GetRectangle(RectangleF rect)
        {
            // The casts truncate toward zero, so 10.9 becomes 10.
            return new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }

        /**
         * 根据当前缩放模式调整画面布局
         */
        private void UpdateLayout()
        {
            // Only original mode needs resizing here, because autosize mode relies on
            // DockStyle.Fill.
            if (paintPanel != null)
            {
                switch (zoomMode)
                {
                    case ZoomMode.ZOOM_MODE_ORIGINAL:
                        paintPanel.ClientSize = GetPanelSize();
                        break;
                }
            }
        }

        #endregion

        /**
        * RemoteForm窗口大小改变事件
        * @param sender
        * @param e
        */
        private void RemoteForm_Resize(object sender, EventArgs e)
        {
            UpdateLayout();
        }

        private void RemoteForm_MouseWheel(object sender, MouseEventArgs e)
        {
            // The wheel first scrolls the form itself. It is forwarded to the panel only when the
            // form is already at the top while scrolling up, or at the bottom while scrolling
            // down.
            if (e.Delta > 0)
            {
                if (VerticalScroll.Value <= 0)
                    paintPanel.PaintPanel_MouseWheel(sender, e);//滚动消息传送给内部的窗体处理
            }
            else if (e.Delta < 0)
            {
                if ((VerticalScroll.Value + ClientSize.Height) >= VerticalScroll.Maximum)
                    paintPanel.PaintPanel_MouseWheel(sender, e);//滚动消息传送给内部的窗体处理
            }
        }

        public void UpdateStaticInfo(int type, int value)
        {
            paintPanel.UpdateStaticInfo(type, value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = Color.Black;
            this.ClientSize = new Size(748, 594);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "RemoteForm";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Text = "RemoteForm";
            this.Resize += new EventHandler(this.RemoteForm_Resize);
            this.ResumeLayout(false);
        }
    }
}
