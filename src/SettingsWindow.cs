using System.IO;
using System.Windows;

namespace CRAPV3
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            // Loads the XAML markup; it must run before named elements are used.
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Owner is only set after construction, so the list is read here. A local
            // IgnoreFile.json in the working directory wins over the embedded default, as it does
            // for comparisons.
            if (File.Exists("IgnoreFile.json"))
            {
                IgnoreList.Text = File.ReadAllText("IgnoreFile.json");
            }
            else
            {
                IgnoreList.Text = ((MainWindow)Owner).ReadIgnoreFileResource();
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The next comparison reads the saved IgnoreFile.json.
            MainWindow.WriteFilesToList(IgnoreList.Text);
            Close();
        }
    }
}
