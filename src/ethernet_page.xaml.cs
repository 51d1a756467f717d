/*
 * A page that starts a UDP device search and shows the found device's address. Search clears the
 * shared "ethDevice" application property and opens a UDPSearch window modally with the owner's
 * current language dictionary. It then displays the static ethernetDevice and copies its IP and
 * port to the owning MainWindow. getEthernetInfo is static and refreshes that field from the
 * "ethDevice" property. ParentWindow must be set before a search, because widowInitial reads its
 * language name and uses it as owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FWTool.Models;
namespace FWTool
{
    /// <summary>
    /// ethernet_page.xaml 的互動邏輯
    /// </summary>
    public partial class ethernet_page : Page
    {
        public ethernet_page()
        {
            InitializeComponent();
            ethernetDevice = new FWTool.Models.Ethernet();
            this.Loaded += Page_Loaded;
        }

        private string Resourecs;
        private MainWindow parentWindow;
        public MainWindow ParentWindow
        {
            get { return parentWindow; }
            set { parentWindow = value; }
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Static, so the static getEthernetInfo can write it and it is shared by every instance of
        /// the page.
        /// </summary>
        private static FWTool.Models.Ethernet ethernetDevice;

        private void Search_btn_Click(object sender, RoutedEventArgs e)
        {
            IPTxt.Text = "";
            Application.Current.Properties["ethDevice"] = "";
            UDPSearch udp = new UDPSearch();
            widowInitial(udp);
            // The constructor starts this as an empty Ethernet, so the check fails only if
            // getEthernetInfo stored null.
            if(ethernetDevice!= null)
            {
                IPTxt.Text = ethernetDevice.IP + ":" + ethernetDevice.Port;
                parentWindow.EthIP = ethernetDevice.IP;
                parentWindow.EthPort = ethernetDevice.Port;
            }

        }

        public static void getEthernetInfo()
        {
            // A direct cast: the property must hold an Ethernet or null.
            ethernetDevice = (FWTool.Models.Ethernet)Application.Current.Properties["ethDevice"];
        }

        private void widowInitial(Window window)
        {
            
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Owner = parentWindow;
            Resourecs = parentWindow.LanResourecs;
            // Builds the relative path Language\<LanResourecs>.xaml and loads it as a
            // ResourceDictionary.
            var path = "Language\\" + Resourecs + ".xaml ";
            var rd = System.Windows.Application.LoadComponent(new Uri(path, UriKind.Relative)) as ResourceDictionary;
            // Keeps the first merged dictionary, removes all the others and appends the language
            // one. For example, with 3 dictionaries, two RemoveAt(1) calls leave one, and the new
            // dictionary becomes the second.
            int subindex = window.Resources.MergedDictionaries.Count;
            if (subindex > 0)
            {
                for (int index = 1; index < subindex; index++)
                {
                    window.Resources.MergedDictionaries.RemoveAt(1);
                }
            }
            window.Resources.MergedDictionaries.Add(rd);
            // Blocks until the search window closes, so the display code in Search_btn_Click runs
            // with whatever the window left behind.
            window.ShowDialog();
        }

    }
}
