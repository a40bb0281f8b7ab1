/*
 * Holds the two numeric UI settings that UiXmlParser fills from App elements.
 */
namespace XmlParser
{
    public class AppInfo
    {
        // 程式顯示的介面
        public int GuiLayoutType { get; set; }
        // 組件顯示的名稱類型
        public int ShowCompomentType { get; set; }
    }
}
