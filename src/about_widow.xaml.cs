using System.Reflection;
using System.Windows;

namespace FWTool
{
    /// <summary>
    /// about_widow.xaml 的互動邏輯
    /// </summary>
    public partial class about_widow : Window
    {
        public about_widow()
        {
            InitializeComponent();
            VersionLabel.Content = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
