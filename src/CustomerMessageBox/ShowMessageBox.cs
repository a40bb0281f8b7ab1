using System.Text;
using System.Windows;

namespace CustomerMessageBox
{
    /// <summary>
    /// Thin wrappers over the WPF MessageBox. Each returns true only when the result is OK; with a
    /// single OK button that is the normal outcome.
    /// </summary>
    class ShowMessageBox
    {
        public bool ShowErrorWithBtnOK(string caption, StringBuilder builder)
        {
            // Hand is the error (stop) icon.
            MessageBoxImage im = MessageBoxImage.Hand;
            MessageBoxButton mb = MessageBoxButton.OK;
            if (MessageBox.Show(builder.ToString(), caption, mb, im, MessageBoxResult.OK) != MessageBoxResult.OK)
            {
                return false;
            }
            return true;
        }

        public bool ShowInformationWithBtnOK(string caption, StringBuilder builder)
        {
            // Asterisk is the information icon.
            MessageBoxImage im = MessageBoxImage.Asterisk;
            MessageBoxButton mb = MessageBoxButton.OK;
            if (MessageBox.Show(builder.ToString(), caption, mb, im, MessageBoxResult.OK) != MessageBoxResult.OK)
            {
                return false;
            }
            return true;
        }

        public bool ShowWarningWithBtnOK(string caption, StringBuilder builder)
        {
            // Exclamation is the warning icon.
            MessageBoxImage im = MessageBoxImage.Exclamation;
            MessageBoxButton mb = MessageBoxButton.OK;
            if (MessageBox.Show(builder.ToString(), caption, mb, im, MessageBoxResult.OK) != MessageBoxResult.OK)
            {
                return false;
            }
            return true;
        }
    }
}
