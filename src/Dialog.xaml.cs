/*
 * A confirmation window that records the user's choice in the static MainWindow.isUpdate flag: OK
 * sets it true and Cancel sets it false. Both buttons set DialogResult to true, so callers must
 * read isUpdate rather than the result of ShowDialog.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Net.NetworkInformation;
using FWTool;
using FWTool.Models;
using FWTool.Tool;

namespace FWTool
{
    /// <summary>
    /// Interaction logic for Dialog.xaml
    /// </summary>
    public partial class Dialog : Window
    {
        public Dialog()
        {
            InitializeComponent();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.isUpdate = false;
            this.DialogResult = true;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.isUpdate = true;
            this.DialogResult = true;
        }
    }
}
