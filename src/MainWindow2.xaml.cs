/*
 * Code-behind for a second window that only loads the content defined in its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfApplication4
{
    /// <summary>
    /// MainWindow2.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow2 : Window
    {
        public MainWindow2()
        {
            InitializeComponent();
        }
    }
}
