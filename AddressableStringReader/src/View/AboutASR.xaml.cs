using System.Reflection;
using System.Windows;

namespace AddressableStrings.AddressableStringReader.View
{
    /// <summary>
    /// Interaction logic for AboutASR.xaml: the program's name and version.
    /// </summary>
    public partial class AboutASR : Window
    {
        public AboutASR()
        {
            this.InitializeComponent();
            version.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
