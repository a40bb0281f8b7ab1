/*
 * Common base for view models; adds nothing beyond ObservableObject.
 */
using System.Runtime.CompilerServices;
using Models;

namespace ViewModels
{
    public class ViewModelBase : ObservableObject
    {
        public ViewModelBase()
        {
        }
    }
}
