using System.Windows;
using System.Windows.Controls;

namespace CRAPV3
{
    /// <summary>
    /// Interaction logic for CompareWindow.xaml
    /// </summary>
    public partial class CompareWindow : Window
    {
        public CompareWindow()
        {
            // Loads the XAML markup; it must run before named elements are used.
            InitializeComponent();
        }
    }
}
