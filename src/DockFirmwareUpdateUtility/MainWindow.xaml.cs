using System.Windows;
using System.Windows.Input;

namespace DockFirmwareUpdateUtility
{
    /// <summary>
    /// The window has no system caption: it is dragged by any free spot, and closed through the
    /// view model's CloseBtnClicked, which deletes the data folder.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void OnDragWindow(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
