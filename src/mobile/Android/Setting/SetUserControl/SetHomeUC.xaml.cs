/*
 * Shows one line built as 回到 + text + 界面; for example, text "设置" reads 回到设置界面.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IXSALIA.mobile.Android.Setting.SetUserControl
{
    /// <summary>
    /// SetHomeUC.xaml 的交互逻辑
    /// </summary>
    public partial class SetHomeUC : UserControl
    {
        public SetHomeUC(String text)
        {
            InitializeComponent();
            this.txtShow.Text = "回到" + text + "界面";
        }
    }
}
