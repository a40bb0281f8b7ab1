using System.Windows.Input;
using Navigators;
using DockFirmwareUpdateUtility.ViewModels;
using ViewModels;

namespace Navigators
{
    /// <summary>
    /// Passed by value into view models, so changes made there do not reach the caller.
    /// </summary>
    public struct AppContent
    {
        public ViewType ViewType;
        /// <summary>
        /// Plain int with no enum; its meaning lies with the view code.
        /// </summary>
        public int ShowCompomentType;
        public string DataPath;
    }

    public enum ViewType
    {
        STD_Layout,
        KST_Layout
    }

    /// <summary>
    /// Defines the contract for objects that can perform navigation.
    /// </summary>
    public interface INavigator
    {
        /// <summary>
        /// Gets or sets the current view model for the navigator to display.
        /// </summary>
        ViewModelBase CurrentViewModel { get; set; }

        /// <summary>
        /// Gets a command to switch the views.
        /// </summary>
        ICommand UpdateCurrentViewModelCommand { get; }
    }
}
