/*
 * Shows a modal WPF message box with one OK button and an error, information or warning icon. The
 * text comes from a StringBuilder, and each method reports whether the box closed with OK.
 */
using System.Text;
using System.Windows;

namespace CustomerMessageBox
{
    class ShowMessageBox
    {
        /// <summary>
        /// Returns true only when MessageBox.Show reports OK, which is also passed as the default
        /// result. A null builder throws at ToString before any box appears.
        /// </summary>
        public bool ShowErrorWithBtnOK(string caption, StringBuilder builder)
        {
            MessageBoxImage im = MessageBoxImage.Error;
            MessageBoxButton mb = MessageBoxButton.OK;
            if (MessageBox.Show(builder.ToString(), caption, mb, im, MessageBoxResult.OK) != MessageBoxResult.OK)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same flow as ShowErrorWithBtnOK; only the icon differs.
        /// </summary>
        public bool ShowInformationWithBtnOK(string caption, StringBuilder builder)
        {
            MessageBoxImage im = MessageBoxImage.Information;
            MessageBoxButton mb = MessageBoxButton.OK;
            if (MessageBox.Show(builder.ToString(), caption, mb, im, MessageBoxResult.OK) != MessageBoxResult.OK)
            {
                return false;
            }
            return true;
        }

        public bool ShowWarningWithBtnOK(string caption, StringBuilder builder)
        {
            MessageBoxImage im = MessageBoxImage.Warning;
            MessageBoxButton mb = MessageBoxButton.OK;
            if (MessageBox.Show(builder.ToString(), caption, mb, im, MessageBoxResult.OK) != MessageBoxResult.OK)
            {
                return false;
            }
            return true;
        }
    }
}
