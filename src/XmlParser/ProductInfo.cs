/*
 * Data holders for a firmware package description. ProductXmlParser fills one ProductInfo with the
 * product fields, an optional Billboard and one ComponentInfoCollection per Component element.
 * Each ComponentInfoCollection lists ComponentInfo entries, both directly and through Collection
 * groups. ComponentInfo holds the values read from the XML and also fields for update and check
 * state. Parents and Childs hold details of a related PD or MST_HUB element.
 */
using System.Collections.Generic;

namespace XmlParser
{
    public class ProductInfo
    {
        public string Company { get; set; } = "";
        public string ProductName { get; set; } = "";
        public string ProductSkuName { get; set; } = "";
        public string MainVersion { get; set; } = "";
        public Billboard Billboard { get; set; }
        /// <summary>
        /// A field, not a property; ProductXmlParser adds one entry per Component element it
        /// parses.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ComponentInfoCollection> ComponentInfoCollections = new System.Collections.ObjectModel.ObservableCollection<ComponentInfoCollection>();
    }

    // Billboard
    public class Billboard
    {
        public string Vid { get; set; } = "";
        public string Pid { get; set; } = "";

    }

    // Component
    public class ComponentInfoCollection
    {
        public string PackageVersion { get; set; } = "";
        public string HardwareVersion { get; set; } = "";
        /// <summary>
        /// ProductXmlParser sets this to the number of ComponetInfoList entries typed USB_HUB, MCU
        /// or USB_DEV, and DeviceDetect compares it with the count of matching connected devices.
        /// </summary>
        public int UsbDeviceQty { get; set; }      // Dock產品組件USB外部接口用來辨別是否Xml內容對上硬體的數量
        public List<Collection> Collection = new List<Collection>();
        /// <summary>
        /// Holds the entries listed directly under Component, followed by the entries of every
        /// Collection, so grouped entries appear both here and in their Collection.
        /// </summary>
        public List<ComponentInfo> ComponetInfoList = new List<ComponentInfo>();
    }

    // Collection
    public class Collection
    {
        public string Group { get; set; } = "";
        public string Vendor { get; set; } = "";
        public bool IsUpdate { get; set; } = false;     // Dock group update Flag        
        public List<ComponentInfo> ComponetInfoList = new List<ComponentInfo>();
    }

    // ComponentInfo
    public class ComponentInfo
    { 
        /// <summary>
        /// Position of the entry within its Collection, starting at 1; entries outside a
        /// Collection, and PD or MST_HUB entries, keep 0.
        /// </summary>
        public int index { get; set; }       
                
        /* Result*/
        public System.Windows.Media.Brush color { get; set; } = System.Windows.Media.Brushes.Black;
        public bool MemoryShare { get; set; } = false;

        /* BillBoard Collection*/
        public string Billboard_Vid { get; set; } = ""; // 透過這兩個辨別
        public string Billboard_Pid { get; set; } = "";
        /// <summary>
        /// Filled only on entries built for a nested PD or MST_HUB element, from the element that
        /// encloses it; null on other entries.
        /// </summary>
        public Parents parents { get; set; }
        /// <summary>
        /// Set only on an entry whose MemoryShare was already Yes when its PD child was read;
        /// otherwise null.
        /// </summary>
        public Childs Childs { get; set; }

        /* Collection */
        public string Group { get; set; } = "";         // 用來辨別組件的群組        
        public string ComponentType { get; set; } = ""; // 用來辨別組件類型，USB HUB/MCU/USB_DEV        

        /* common field*/
        public string ModelName { get; set; } = "";     // 型號名稱
        public string ShowName { get; set; } = "";      // 顯示名稱
        public string Vid { get; set; } = "";           // 用來辨別組件需要的識別
        public string Pid { get; set; } = "";           // 用來辨別組件需要的識別
        public string HubLayer { get; set; } = "";      // 用來辨別Hub時會用到
        public string PortIndex { get; set; } = "";     // 用來辨別Hub時會用到
        public string NewVersion { get; set; } = "";    // 這邊當更新時是NewVersion,檢查時是LoadVersion
        /// <summary>
        /// The parser stores this wrapped in double quotes, so a.bin is kept as "a.bin".
        /// </summary>
        public string Image { get; set; } = "";         // 需要用到的檔案

        // USB_HUB
        public bool IsOutOfDate { get; set; } = false;      // 有可能版號出問題所以要拔除

        // MCU/USB_DEV     
        public string Vendor { get; set; } = "";            // 要放Gui顯示的圖片
        /// <summary>
        /// The parser upper-cases this value, so it holds the upper-case form of whatever the XML
        /// gives.
        /// </summary>
        public string ToolsType { get; set; } = "";         // No_ToolsType/Hub/PD/HID/USB_Burn/EC_Flasher/IspTool/SPI
        public string SlaveAddr { get; set; } = "";         // 從屬位址

        /* 更新時需要用到的 */
        public bool IsUpdate { get; set; } = false;         // Dock update flag      
        public bool IsReadFail { get; set; } = false;       // Dock check flag
        public bool Success { get; set; } = false;          // Dock check version in there
        public string CurrentVersion { get; set; } = "";        // 這裡放的是MCU/UsbDev/HUB Loader/Image的FW版號
        public string Status { get; set; } = "Waiting...";
    }

    // Parents
    public class Parents
    {
        public string ModelName { get; set; } = "";     // 型號名稱
        public string Image { get; set; } = "";         // 需要用到的檔案
        public string Vendor { get; set; } = "";
    }

    // Children
    public class Childs
    {
        public string ModelName { get; set; } = "";     // 型號名稱
        public string Image { get; set; } = "";         // 需要用到的檔案
    }
}
