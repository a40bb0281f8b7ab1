/*
 * Keeps the view model that the window shows and announces each replacement; the command is built
 * around this navigator, so running it can change that view model.
 */
using System.Windows.Input;
using Models;
using ViewModels;
using ViewModels.Commands;

namespace Navigators
{
    /// <summary>
    /// The window's navigator: UpdateCurrentViewModelCommand picks the layout's view model, and the
    /// window shows CurrentViewModel.
    /// </summary>
    public class Navigator : ObservableObject, INavigator
    {
        private ViewModelBase _currentViewModel;

        public ViewModelBase CurrentViewModel
        {
            get
            {
                return _currentViewModel;
            }
            set
            {
                _currentViewModel = value;
                // The change notice is raised on every set, even if the same view model is set
                // again.
                OnPropertyChanged(nameof(CurrentViewModel));
            }
        }

        public ICommand UpdateCurrentViewModelCommand { get; }

        public Navigator()
        {
            // Program runs this command once, with the AppContent, before the window opens.
            UpdateCurrentViewModelCommand = new UpdateCurrentViewModelCommand(this);
        }
    }
}
