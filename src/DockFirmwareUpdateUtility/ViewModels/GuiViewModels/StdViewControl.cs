using Navigators;

namespace DockFirmwareUpdateUtility.ViewModels.GuiViewModels
{
    /// <summary>
    /// View model of the STD layout.
    /// </summary>
    public class StdViewControl : DorviliaViewModel
    {
        public StdViewControl(AppContent appContent) : base(appContent)
        {
        }
    }
}
