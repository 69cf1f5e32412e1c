/*
 * Progress window whose status text and bar App updates.
 */
using System.Windows;

namespace BrilaLix.renviNo.AndroidCommandRunner
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
