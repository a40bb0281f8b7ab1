using System;

namespace DockFirmwareUpdateUtility.ViewModels.GuiViewModels
{
    /// <summary>
    /// Sent with ReadMessageEvent and UpdateMessageEvent: how many components the update has
    /// finished.
    /// </summary>
    public class EventUpdateMessage : EventArgs
    {
        public int updateNumber { get; set; }
    }
}
