/*
 * Owns the tray icon and its context menu, which are built in InitializeComponent and wired in the
 * parameterless constructor. It listens to connection state and switches between the logged-out
 * menu, with proxy settings, and the logged-in menu, with settings and logout. The show-window,
 * double-click and exit actions each branch on AgentService.Logined.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using IXSALIA.model;
using IXSALIA.util;
using IXSALIA.xmpp;
using IXSALIA.raldezo;

namespace IXSALIA {
    using System.Windows.Forms;
    using System.Drawing;

    public class NotifyIconWrapper : System.ComponentModel.Component, XmppStateListener {

        #region Component Designer generated code
        
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem cmdClose;
        private System.Windows.Forms.ToolStripMenuItem cmdShowWindow;
        private ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem cmdAbout;
        private System.Windows.Forms.ToolStripMenuItem cmdLogout;

        private System.Windows.Forms.ToolStripMenuItem cmdSettings;
        private System.Windows.Forms.ToolStripMenuItem cmdProxySettings;

        public NotifyIconWrapper() {
            InitializeComponent();
            // The icon is loaded from logo.ico in the application's startup folder at 16 by 16
            // pixels.
            notifyIcon1.Icon = new Icon(System.Windows.Forms.Application.StartupPath + "/logo.ico", new System.Drawing.Size (16, 16));
            notifyIcon1.Text = XTGlobals.AppTitle;
            XmppStateDispatcher.addListener(this);
            // Logout starts hidden because no one is logged in yet. The settings item is hidden in
            // InitializeComponent for the same reason.
            cmdLogout.Visible = false;
            cmdClose.Click += new EventHandler(cmdClose_Click);
            cmdLogout.Click += new EventHandler(cmdLogout_Click);
            cmdShowWindow.Click += new EventHandler(cmdShowWindow_Click);
            cmdSettings.Click += new EventHandler(cmdSettings_Click);
            cmdProxySettings.Click += new EventHandler(cmdProxySettings_Click);
            cmdAbout.Click += new EventHandler(cmdAbout_Click);
            notifyIcon1.DoubleClick += new EventHandler(cmdShowWindow_Click);
        }

        private void cmdAbout_Click(object sender, EventArgs e) {
            AboutWindow aboutWindow = new AboutWindow();
            aboutWindow.Show();
        }

        private void cmdSettings_Click(object sender, EventArgs e) {
            SettingsWindow settingsWindow = new SettingsWindow();
            settingsWindow.ShowTab(0);
        }
        
        private void cmdProxySettings_Click(object sender, EventArgs e)
        {
            ProxyWindow proxyWindow = new ProxyWindow();
            proxyWindow.Show();
        }

        /// <summary>
        /// Nothing happens while xMainWindow is null. When not logged in, this starts the main
        /// window's login flow instead of showing it. Otherwise it shows a hidden window or
        /// restores a minimized one, then activates it.
        /// </summary>
        private void cmdShowWindow_Click(object sender, EventArgs e) {
            MainWindow window = App.Instance.xMainWindow;
            if (window == null) {
                return;
            }

            if (! AgentService.Logined) {
                window.doLogin ();
                return;
            }

            if (!window.IsVisible) {
                window.Show();
            }
            else if (window.WindowState == WindowState.Minimized) {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
        }

        /// <summary>
        /// Posted with BeginInvoke, so the caller is not blocked. An unauthorized CLOSED returns
        /// early and leaves the menu as it was.
        /// </summary>
        public void onXmppStateChange (int state, int code)
        {
            App.Instance.Dispatcher.BeginInvoke(new Action(() => {
            
                if (state == XTService.XMPP_STATE_OPEN) {
                    cmdLogout.Visible = true;
                    cmdProxySettings.Visible = false;
                    cmdSettings.Visible = true;
                }
                else if (state == XTService.XMPP_STATE_CLOSED) {
                    if (code == XTService.ERROR_UNAUTHORIZED) {
                        return;
                    }
                    cmdProxySettings.Visible = true;
                    cmdSettings.Visible = false;
                    cmdLogout.Visible = false;
                }
            }), null);
        }

        /// <summary>
        /// Adds itself to the container but skips the icon, listener and click wiring done by the
        /// parameterless constructor.
        /// </summary>
        public NotifyIconWrapper(System.ComponentModel.IContainer container) {
            container.Add(this);
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// When logged in, exit goes through Logout with AppExitWhenLogout set rather than shutting
        /// down immediately; otherwise the application shuts down directly.
        /// </summary>
        private void cmdClose_Click(object sender, EventArgs e) {
            if (AgentService.Logined) {
                App.AppExitWhenLogout = true;
                AgentService.Instance.Logout ();
            } else {
                System.Windows.Application.Current.Shutdown ();
            }
        }

        private void cmdLogout_Click(object sender, EventArgs e) {
            AgentService.Instance.Logout ();
        }

        private void contextMenuStrip_Opening(object sender, EventArgs e) {

        }

        /// <summary>
        /// The tray icon and menu were created with components, so disposing it disposes them too.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Menu order is About, Settings, Proxy settings, Show window, separator, Logout, Exit.
        /// Visibility of Settings, Proxy settings and Logout is later switched by
        /// onXmppStateChange.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotifyIconWrapper));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmdAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdProxySettings = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdShowWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdLogout = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdClose = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip.SuspendLayout();
            //
            // notifyIcon1
            //
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip;
            this.notifyIcon1.Visible = true;
            //
            // contextMenuStrip
            //
            this.contextMenuStrip.Font = new System.Drawing.Font ("新宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
            this.contextMenuStrip.Items.AddRange (new System.Windows.Forms.ToolStripItem[] {
                this.cmdAbout, this.cmdSettings, this.cmdProxySettings, this.cmdShowWindow, this.toolStripSeparator1, this.cmdLogout, this.cmdClose});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(131, 142);
            this.contextMenuStrip.Opening += new CancelEventHandler(this.contextMenuStrip_Opening);
            //
            // cmdAbout
            //
            this.cmdAbout.Name = "cmdAbout";
            this.cmdAbout.Size = new System.Drawing.Size(130, 22);
            this.cmdAbout.Text = "关于";
            //
            // cmdSettings
            //
            this.cmdSettings.Name = "cmdSettings";
            this.cmdSettings.Size = new System.Drawing.Size(130, 22);
            this.cmdSettings.Text = "系统设置";
            this.cmdSettings.Visible = false;
            //
            // cmdProxySettings
            //
            this.cmdProxySettings.Name = "cmdProxySettings";
            this.cmdProxySettings.Size = new System.Drawing.Size(130, 22);
            this.cmdProxySettings.Text = "网络设置";
            //
            // cmdShowWindow
            //
            this.cmdShowWindow.Name = "cmdShowWindow";
            this.cmdShowWindow.Size = new System.Drawing.Size(130, 22);
            this.cmdShowWindow.Text = "显示主界面";
            //
            // toolStripSeparator1
            //
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(127, 6);
            //
            // cmdLogout
            //
            this.cmdLogout.Name = "cmdLogout";
            this.cmdLogout.Size = new System.Drawing.Size(130, 22);
            this.cmdLogout.Text = "注销";
            //
            // cmdClose
            //
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new System.Drawing.Size(130, 22);
            this.cmdClose.Text = "退出";
            this.contextMenuStrip.ResumeLayout(false);

        }
    }
}
