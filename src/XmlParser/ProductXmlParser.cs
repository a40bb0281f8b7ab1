/*
 * Loads a firmware package XML file and builds a ProductInfo from it. The constructor loads the
 * file and runs NodesParser over every FW_Package element. NodesParser fills the product fields
 * and passes Billboard and Component children to their own parsers. NextNodesParser builds one
 * ComponentInfo per component element, plus extra entries for nested PD and MST_HUB elements.
 * DeviceDetect later compares the component count from the XML with the USB hubs and devices that
 * are connected.
 */
using System;
using System.Xml;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;


namespace XmlParser
{
    public class ProductXmlParser
    {
        private string _xmlfilePath { get; set; }
        private string _name { get; set; }
        private XmlDocument _xml { get; set; }
        /// <summary>
        /// Created once per parser and returned as-is by GetProductInfo. A later FW_Package element
        /// overwrites the product fields and appends more ComponentInfoCollections.
        /// </summary>
        private readonly ProductInfo productInfo = new ProductInfo();

        /// <summary>
        /// Looks for name in a ToolBox folder under the current working directory. Errors from
        /// Load, such as a missing file or malformed XML, are not caught here and reach the caller.
        /// </summary>
        public ProductXmlParser(string name)
        {
            this._xmlfilePath = Path.Combine(Environment.CurrentDirectory, "ToolBox", name);
            this._xml = new XmlDocument();
            _xml.Load(_xmlfilePath);
            NodesParser(_xml.SelectNodes("//FW_Package"));
        }

        public ProductXmlParser(string name, string path)
        {
            this._xmlfilePath = Path.Combine(path, name);
            this._xml = new XmlDocument();
            _xml.Load(_xmlfilePath);
            NodesParser(_xml.SelectNodes("//FW_Package"));
        }

        public string GetProductName() => productInfo.ProductName;

        public string GetProductSkuName() => productInfo.ProductSkuName;

        public string GetMainVersion() => productInfo.MainVersion;

        public ProductInfo GetProductInfo() => productInfo;

        /// <summary>
        /// Copies Vid, Pid, HubLayer, ToolsType and MemoryShare from the element that encloses a PD
        /// or MST_HUB child onto comp. That element's ModelName, Image and Vendor go onto a new
        /// Parents object. Every child is scanned, so values placed before or after the nested
        /// element are read the same way.
        /// </summary>
        private void NodeParentParser(XmlNode parentNode, ref ComponentInfo comp)
        {           
            comp.parents = new Parents();

            foreach (XmlNode childNode in parentNode)
            {                
                switch (childNode.Name)
                {
                    case "VID":
                        comp.Vid = childNode.InnerText;
                        break;

                    case "PID":
                        comp.Pid = childNode.InnerText;
                        break;

                    case "Layer":
                        // Layer is kept only when the enclosing element is USB_HUB. The indexer
                        // returns the first Layer child, which is childNode itself unless Layer is
                        // repeated.
                        if (parentNode.Name == "USB_HUB")
                        {
                            comp.HubLayer = childNode.ParentNode["Layer"].InnerText;
                        }
                        break;

                    case "ToolsType":
                        comp.ToolsType = childNode.InnerText.ToUpper();
                        break;

                    case "MemoryShare":
                        comp.MemoryShare = childNode.InnerText == "Yes";
                        break;

                    case "ModelName":
                        comp.parents.ModelName = childNode.InnerText;
                        break;

                    case "Image":
                        // The same double-quote wrapping is applied to every Image value this
                        // class reads.
                        comp.parents.Image = string.Format("\"{0}\"", childNode.InnerText);
                        break;

                    case "Vendor":                       
                        comp.parents.Vendor = childNode.InnerText;
                        break;
                }
            }           
        }

        /// <summary>
        /// Builds exactly one ComponentInfo for a PD or MST_HUB element. nodeList is that element's
        /// children, and parentNode is the element around it. Vid and Pid come only from the
        /// enclosing element; names, version, image, vendor and address come from the nested
        /// element's own children. Group and index stay at their defaults.
        /// </summary>
        private List<ComponentInfo> NodeWithParentParser(XmlNodeList nodeList, XmlNode parentNode)
        {
            List<ComponentInfo> list = new List<ComponentInfo>();
            ComponentInfo comp = new ComponentInfo();
            NodeParentParser(parentNode, ref comp);

            foreach (XmlNode node in nodeList)
            {                
                // ComponentType becomes the nested element's own name, such as PD or MST_HUB. It
                // stays empty if the element has no children.
                comp.ComponentType = node.ParentNode.Name;

                switch (node.Name)
                {
                    case "ModelName":
                        comp.ModelName = node.InnerText;
                        break;

                    case "ShowName":
                        comp.ShowName = node.InnerText;
                        break;

                    case "Version":
                        comp.NewVersion = node.InnerText;
                        break;

                    case "Billboard_VID":
                        comp.Billboard_Vid = node.InnerText;
                        break;

                    case "Billboard_PID":
                        comp.Billboard_Pid = node.InnerText;
                        break;

                    case "Image":
                        comp.Image = string.Format("\"{0}\"", node.InnerText);
                        break;

                    case "Vendor":
                        comp.Vendor = node.InnerText;
                        break;

                    case "SlaveAddr":
                        comp.SlaveAddr = node.InnerText;
                        break;
                }
            }            
            list.Add(comp);
            return list;
        }

        /// <summary>
        /// Fills a new Childs object from the PD element's ModelName and Image. Returns the same
        /// comp it was given, which is updated in place.
        /// </summary>
        private ComponentInfo NodeWithChildParser(ComponentInfo comp, XmlNodeList nodes)
        {
            comp.Childs = new Childs();
            
            foreach (XmlNode node in nodes)
            {             
                switch (node.Name)
                {
                    case "ModelName":
                        comp.Childs.ModelName = node.InnerText;
                        break;

                    case "Image":
                        comp.Childs.Image = string.Format("\"{0}\"", node.InnerText);
                        break;
                }
            }
            return comp;
        }

        /// <summary>
        /// Builds the ComponentInfo for one component element, typed with its element name. This
        /// entry comes last in the returned list, after any PD or MST_HUB entries in document
        /// order. For example, an MCU element that contains a PD yields two entries: the PD entry,
        /// then the MCU entry.
        /// </summary>
        private List<ComponentInfo> NextNodesParser(XmlNodeList nodeList, string parentName, string group = "", int index = 0)
        {
            List<ComponentInfo> lstTotal = new List<ComponentInfo>();
            List<ComponentInfo> lstTemp = new List<ComponentInfo>();
            ComponentInfo compTotal = new ComponentInfo();           
            compTotal.ComponentType = parentName;
            compTotal.Group = group;
            compTotal.index = index;

            foreach (XmlNode node in nodeList)
            {                       
                switch (node.Name)
                {                       
                    case "ModelName":
                        compTotal.ModelName = node.InnerText;
                        break;

                    case "ShowName":
                        compTotal.ShowName = node.InnerText;
                        break;

                    case "VID":
                        compTotal.Vid = node.InnerText;
                        break;

                    case "PID":
                        compTotal.Pid = node.InnerText;
                        break;

                    case "Layer":
                        compTotal.HubLayer = node.InnerText;
                        break;

                    case "PortIndex":
                        compTotal.PortIndex = node.InnerText;
                        break;

                    case "Version":
                        compTotal.NewVersion = node.InnerText;
                        break;

                    case "Image":
                        compTotal.Image = string.Format("\"{0}\"", node.InnerText);
                        break;                    

                    case "Vendor":
                        compTotal.Vendor = node.InnerText;
                        break;

                    case "ToolsType":
                        compTotal.ToolsType = node.InnerText.ToUpper();
                        break;

                    case "MemoryShare":
                        compTotal.MemoryShare = node.InnerText == "Yes";
                        break;

                    // 因為PD會因為memory share設定為yes而child的資訊不一樣,所以在這裡存取
                    case "PD":
                        // node.ParentNode is the component element being parsed here, so the PD
                        // entry takes that element's VID, PID and tool settings. MemoryShare is
                        // tested at this point, so it must come before PD in the XML; if it comes
                        // after, the flag ends up true but Childs stays null.
                        lstTemp = NodeWithParentParser(node.ChildNodes,node.ParentNode);
                        if (compTotal.MemoryShare == true)
                        {
                            compTotal = NodeWithChildParser(compTotal, node.ChildNodes);
                        }
                        lstTotal.AddRange(lstTemp); 
                        break;

                    case "MST_HUB":
                        lstTemp = NodeWithParentParser(node.ChildNodes,node.ParentNode);
                        lstTotal.AddRange(lstTemp);
                        break;
                }
            }
            lstTotal.Add(compTotal);
            return lstTotal;
        }
       
        /// <summary>
        /// Replaces productInfo.Billboard on every call, so with several Billboard elements only
        /// the last one's VID and PID remain.
        /// </summary>
        private void BillboardNodesParser(XmlNodeList xmlNodeList)
        {
            productInfo.Billboard = new Billboard();

            foreach (XmlNode node in xmlNodeList)
            {              
                switch (node.Name)
                {
                    case "VID":
                        productInfo.Billboard.Vid = node.InnerText;
                        break;

                    case "PID":
                        productInfo.Billboard.Pid = node.InnerText;
                        break;
                }
            }
        }

        /// <summary>
        /// Builds one Collection from a Collection element's children. Every child that is not
        /// Group, Vendor or a comment becomes component entries tagged with the Group read so far.
        /// Components listed before the Group element therefore get an empty group. Vendor is not
        /// passed to the components.
        /// </summary>
        public Collection Collections(XmlNodeList xmlNodeList)
        {
            var collectionItem = new Collection();            

            var index = 0;  // 用來判斷要有幾個MCU Group

            foreach (XmlNode node in xmlNodeList)
            {                
                switch (node.Name)
                {
                    case "Group":
                        collectionItem.Group = node.InnerText;
                        break;

                    case "Vendor":
                        collectionItem.Vendor = node.InnerText;
                        break;

                    case "#comment":
                        break;

                    default:                        
                        // Text nodes and unknown elements land here as well and each one produces
                        // a component and advances the index.
                        collectionItem.ComponetInfoList.AddRange(NextNodesParser(node.ChildNodes,node.Name, collectionItem.Group, ++index));
                        break;
                }           
            }
            return collectionItem;
        }

        /// <summary>
        /// Builds one ComponentInfoCollection from a Component element. Collection children go
        /// through Collections. Every other child, except the version fields and comments, goes
        /// through NextNodesParser with no group and index 0. The result is appended to
        /// productInfo.
        /// </summary>
        private void ComponentNodesParser(XmlNodeList xmlNodeList)
        {
            ComponentInfoCollection componentInfoCollection = new ComponentInfoCollection();

            foreach (XmlNode rootNode in xmlNodeList)
            {
                List<Collection> collectionItems = new List<Collection>();
                List<ComponentInfo> lstTotal = new List<ComponentInfo>();

                switch (rootNode.Name)
                {
                    case "PackageVersion":
                        componentInfoCollection.PackageVersion = rootNode.InnerText;
                        break;

                    case "HardwareVersion":
                        componentInfoCollection.HardwareVersion = rootNode.InnerText;
                        break;

                    case "Collection":
                        collectionItems.Add(Collections(rootNode.ChildNodes));
                        break;

                    case "#comment":
                        break;

                    default:
                        lstTotal.AddRange(NextNodesParser(rootNode.ChildNodes, rootNode.Name, "", 0));
                        break;                        
                }
                componentInfoCollection.Collection.AddRange(collectionItems);
                componentInfoCollection.ComponetInfoList.AddRange(lstTotal);
            }

            // MCU group 
            if (componentInfoCollection.Collection.Count != 0)
            {
                // Grouped entries are appended after all direct ones, each Collection's entries in
                // order. These are the same objects as in collection.ComponetInfoList, so a change
                // made through either list shows in both.
                foreach (Collection collection in componentInfoCollection.Collection)
                {                    
                    componentInfoCollection.ComponetInfoList.AddRange(collection.ComponetInfoList);
                }
            }
            componentInfoCollection.UsbDeviceQty = UsbDeviceQty(componentInfoCollection.ComponetInfoList);
            productInfo.ComponentInfoCollections.Add(componentInfoCollection);
        }

        /// <summary>
        /// Walks the direct children of each FW_Package element and ignores names not listed here.
        /// Any exception is written to the console and swallowed, leaving productInfo with whatever
        /// was filled before the failure.
        /// </summary>
        private void NodesParser(XmlNodeList nodes)
        {
            try
            {
                if (nodes.Count != 0)
                {
                    foreach (XmlNode rootNode in nodes)
                    {
                        foreach (XmlNode node in rootNode.ChildNodes)
                        {
                            XmlNodeList childNodes = node.ChildNodes;

                            switch (node.Name)
                            {
                                case "Company":
                                    productInfo.Company = node.InnerText;
                                    break;

                                case "ProductName":
                                    productInfo.ProductName = node.InnerText;
                                    break;

                                case "ProductSkuName":
                                    productInfo.ProductSkuName = node.InnerText;
                                    break;

                                case "MainVersion":
                                    productInfo.MainVersion = node.InnerText;
                                    break;

                                case "Billboard":
                                    BillboardNodesParser(childNodes);
                                    break;

                                case "Component":
                                    ComponentNodesParser(childNodes);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }            
        }

        // 計算Xml內容中的組件數量，來核對硬體上的數量用來判斷插上的是Dock還是錯誤的產品
        private int UsbDeviceQty(List<ComponentInfo> components)
        {
            // Counts entries typed USB_HUB, MCU or USB_DEV; PD, MST_HUB and other types add
            // nothing. A list of USB_HUB, MCU, PD and MCU entries gives 3.
            var qty = 0;

            foreach (var comp in components)
            {
                switch (comp.ComponentType)
                {                
                    case "USB_HUB":
                        qty++;
                        break;

                    case "MCU":
                        qty++;
                        break;
                    
                    case  "USB_DEV":
                        qty++;
                        break;
                }
            }
            return qty;
        }

        /// <summary>
        /// Counts the USB_HUB, MCU and USB_DEV entries whose "VID_&lt;Vid&gt;&amp;PID_&lt;Pid&gt;"
        /// text appears in the instance ID of a connected hub or device. For example, Vid ABCD and
        /// Pid 0001 search for VID_ABCD&amp;PID_0001. Contains is case-sensitive. Each entry is
        /// tested on its own, so two entries with the same IDs both count when one such device is
        /// present.
        /// </summary>
        private int CheckDockUsbDeviceQty(List<ComponentInfo> components)
        {
            var qty = 0;

            foreach (var comp in components)
            {
                switch (comp.ComponentType)
                {
                    case "USB_HUB":                     
                        if ( USBLib.USB.GetHubList().Exists(x => x.HubInstanceID
                            .Contains(string.Format("VID_{0}&PID_{1}", comp.Vid, comp.Pid))))
                        {                            
                            qty++;
                        }
                        break;

                    case "MCU":                        
                        if ( USBLib.USB.GetConnectedDevices().Exists(x => x.DeviceInstanceID
                            .Contains(string.Format("VID_{0}&PID_{1}", comp.Vid, comp.Pid))))
                        {                            
                            qty++;
                        }
                        break;

                    case "USB_DEV":                        
                        USBLib.USB.GetConnectedDevices();
                        if ( USBLib.USB.GetConnectedDevices().Exists(x => x.DeviceInstanceID
                            .Contains(string.Format("VID_{0}&PID_{1}", comp.Vid, comp.Pid))))
                        {                           
                            qty++;
                        }                        
                        break;
                }
            }

            return qty;
        }

        // 檢查usb的內容數量需要一致
        public bool DeviceDetect(ComponentInfoCollection component)
        {
            // For a collection built by this parser, UsbDeviceQty counts the same entries, so the
            // counts are equal only when every USB_HUB, MCU and USB_DEV entry matched a connected
            // device.
            if (CheckDockUsbDeviceQty(component.ComponetInfoList) != component.UsbDeviceQty)
            {
                return false;
            }
            return true;
        }
    }
}
