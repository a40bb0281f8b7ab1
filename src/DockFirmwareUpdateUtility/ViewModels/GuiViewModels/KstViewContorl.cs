using Navigators;

namespace DockFirmwareUpdateUtility.ViewModels.GuiViewModels
{
    /// <summary>
    /// View model of the KST layout, the compact one.
    /// </summary>
    public class KstViewContorl : DorviliaViewModel
    {
        public KstViewContorl(AppContent appContent) : base(appContent)
        {
        }
    }
}
