/*
 * NoteWindow is a dialog whose OK and close buttons both just close the window, without setting
 * DialogResult or passing any value back.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXSALIA
{
    /// <summary>
    /// Interaction logic for NoteWindow.xaml
    /// </summary>
    public partial class NoteWindow : Window
    {

        public NoteWindow()
        {
            InitializeComponent();
         }



        #region Events Handlers

        void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
           
            this.Close();
        }

        #endregion  
   }
}
