/*
 * Sets the navigator's current view model from the layout named in an AppContent parameter. The
 * command can always execute, and its only state is the navigator given to the constructor. Each
 * Execute call creates a new view model.
 */
using Navigators;
using System;
using System.Windows.Input;
using DockFirmwareUpdateUtility.ViewModels.GuiViewModels;

namespace ViewModels.Commands
{
    // 放在 ViewModels/Command 裡的檔案主要是用來針對 XAML 的 Control 事件操作
    public class UpdateCurrentViewModelCommand : ICommand
    {
        private readonly INavigator _navigator;
        public event EventHandler CanExecuteChanged;

        public UpdateCurrentViewModelCommand(INavigator navigator)
        {
            _navigator = navigator;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A parameter that is not an AppContent leaves CurrentViewModel unchanged, and so does
            // any ViewType other than the two layouts handled here.
            if (parameter is AppContent)      
            {
                var appContent = (AppContent)parameter;

                switch (appContent.ViewType)
                {
                    case ViewType.STD_Layout:
                        _navigator.CurrentViewModel = new StdViewControl(appContent);
                        break;
                    case ViewType.KST_Layout:
                        _navigator.CurrentViewModel = new KstViewContorl(appContent);
                        break;
                    default:                       
                        break;
                }                           
            }    
        }     
    }
}
