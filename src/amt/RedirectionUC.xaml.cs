/*
 * Connects an ISO image or a local CD drive to the managed machine over IDE redirection. It then
 * sets the machine to boot from CD on its next boot and resets it. The constructor fills the drive
 * list with local CD drives. The Start handler checks that the chosen source has a value before
 * StartIDER runs the whole sequence on the UI thread. Stop ends the redirection session. Start and
 * Stop swap their enabled state only when the device call succeeds.
 */
using Intel.Manageability;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace IXSALIA.amt
{
    /// <summary>
    /// RedirectionUC.xaml 的交互逻辑
    /// </summary>
    public partial class RedirectionUC : UserControl
    {
        IAMTInstance amt = null;
        public RedirectionUC(IAMTInstance amt)
        {
            InitializeComponent();
            this.amt = amt;
            // The drive list is filled once here; drives attached later do not appear.
            LoadDriveLists();
            btnStart.IsEnabled = true;
            btnStop.IsEnabled = false;
        }

        private void sourceTypeChanged(object sender, RoutedEventArgs e)
        {

        }
        private void btnBrowseISO_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog() { Filter = "ISO Images|*.ISO" };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtISO.Text = dlg.FileName;
            }
        }
        private void LoadDriveLists()
        {
            // Cleared first so a repeated call does not add duplicates.
            lstCDDrives.Items.Clear();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // Only optical drives are listed, by root name such as "D:\".
                if (drive.DriveType == DriveType.CDRom)
                {
                    lstCDDrives.Items.Add(drive.Name);
                }
            }
            if (lstCDDrives.Items.Count > 0)
            {
                lstCDDrives.SelectedIndex = 0;
            }
            else
            {
                // With no CD drive the list is disabled and nothing is selected, so the local-CD
                // path cannot pass the Start check.
                lstCDDrives.IsEnabled = false;
            }
        }
        private void optImageCD_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void optLocalCD_Checked(object sender, RoutedEventArgs e)
        {

        }
        private void StartIDER()
        {
            // Steps run in order: enable the redirection interface, start the CD session, swap the
            // buttons, set the next boot, reset. A ManageabilityException stops at the step that
            // failed and leaves the later ones undone.
            try
            {
                ((Intel.Manageability.Redirection.IRedirectionAdmin)amt.RedirectionIDER).SetInterfaceState(true);
                if (optImageCD.IsChecked == true)
                {
                    amt.RedirectionIDER.StartIDERCD(txtISO.Text.ToString());
                }
                else if (optLocalCD.IsChecked == true)
                {
                    amt.RedirectionIDER.StartIDERCD(lstCDDrives.SelectedItem.ToString());
                }
                btnStart.IsEnabled = false;
                btnStop.IsEnabled = true;
                // The next boot is set only after the session has started, and the reset follows
                // straight away so the machine takes that boot.
                Intel.Manageability.BootControl.BootSource bootSrc = new Intel.Manageability.BootControl.BootSource(Intel.Manageability.BootControl.BootSourceEnum.BootCD
               , 1);
                amt.BootControl.SetNextBoot(bootSrc);
                // Resets whatever the machine's current power state is.
                amt.Power.Reset();
                Console.WriteLine("Set next boot Succeed");
            }
            catch (Intel.Manageability.Exceptions.ManageabilityException e)
            {
                // Only ManageabilityException is caught here; other exceptions leave this method.
                System.Windows.MessageBox.Show(e.Message);
                Console.WriteLine(e.Message);
            }
        }
        public void StopIDER()
        {
            try
            {
                // On any failure the buttons stay as they were and the message is shown.
                amt.RedirectionIDER.StopIDER();
                btnStart.IsEnabled = true;
                btnStop.IsEnabled = false;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            if (optImageCD.IsChecked == true || optLocalCD.IsChecked == true)
            {//判断是否绑定镜像文件
                // Example: with the image option checked and an empty path, or the local option
                // checked and no drive selected, the message is shown and nothing is sent to the
                // device.
                if ((!string.IsNullOrEmpty(txtISO.Text.ToString()) && optImageCD.IsChecked == true)
                    || (lstCDDrives.SelectedItem != null && !string.IsNullOrEmpty(lstCDDrives.SelectedItem.ToString()) && optLocalCD.IsChecked == true))
                {
                    StartIDER();//启动重定向
                }
                else
                {
                    MessageBox.Show("请选择一个镜像文件");
                }

            }
            else
            {
                MessageBox.Show("请选择一个镜像文件");
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            StopIDER();
        }

    }
}
