/*
 * Drives a WPF window that reads a dock's firmware versions and updates out-of-date parts through
 * an external tool. The constructor loads product data from ProductInfo.xml, identifies the
 * attached hardware and calls OnReflashClicked. When a dock is found, that call starts
 * ExecuteReadCmd on ReadThread, which compares each component's current version with the package
 * version and flags the ones to update. OnUpdateClicked counts the flagged components into
 * outOfDateQty and starts ExecuteUpdateCmd on UpdateThread, which flashes, waits, reads back and
 * retries. Both workers handle grouped collections with one tool call each, then ungrouped
 * components one by one, and raise events whose handlers rebuild ComponetInfoList so the bindings
 * refresh. The update relies on the IsUpdate flags set by the read or by OnForceUpdateClicked.
 */
using DebugLog;
using DFUU.Status;
using Navigators;
using Dorvilia.lib;
using Dorvilia.Pack;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using USBLib;
using ViewModels;
using ViewModels.Commands;
using XmlParser;

namespace DockFirmwareUpdateUtility.ViewModels.GuiViewModels
{
    public class DorviliaViewModel : ViewModelBase
    {
        //File
        private const string xmlFileName = "ProductInfo.xml";

        //Icon
        private const string logo = "logo.png";

        /// <summary>
        /// Product picture, found the same way as the logo and null when absent.
        /// </summary>
        private const string product = "product.png";

        /// <summary>
        /// Set by OnReadVersion just before ReadThread starts. It is cleared at the end of
        /// ExecuteReadCmd, or at once when no dock is detected, so outside code can poll whether a
        /// read is running.
        /// </summary>
        public bool IsReadExecute = false;

        /// <summary>
        /// True from OnUpdateClicked until the last line of ExecuteUpdateCmd on UpdateThread.
        /// </summary>
        public bool IsUpdateExecute = false;

        /// <summary>
        /// Chosen per layout by ListShowComponentHeader and ShowFromLayoutSelected. Once every
        /// flagged component is done, UpdatingMassage uses it to keep the progress bar visible
        /// (KST) or hide it (STD).
        /// </summary>
        private bool IsEndProgressVisibility = false;

        /// <summary>
        /// The same instance is sent with every read and update event. Only updateNumber is ever
        /// written to it.
        /// </summary>
        private EventUpdateMessage updateMessage { get; set; } = new EventUpdateMessage();

        /// <summary>
        /// Created anew by each OnReadVersion call; WindowClose aborts whichever thread it last
        /// held.
        /// </summary>
        public Thread ReadThread { get; set; }

        /// <summary>
        /// Created by OnUpdateClicked and aborted by WindowClose.
        /// </summary>
        public Thread UpdateThread { get; set; }

        private PackFunction packFunction = new PackFunction();

        /// <summary>
        /// Built from the data path in the constructor. It supplies toolPath and every read,
        /// version and update command that the workers hand to UserProcess.UpdateProcess.
        /// </summary>
        private DorviliaInterfaceFunction DorviliaInterface;

        private INavigator navigator { get; set; }
        /// <summary>
        /// Source of the product name, SKU name, main version and the ComponentInfoCollections list
        /// that hardware detection picks from.
        /// </summary>
        private ProductXmlParser ProductInfoParser { get; set; }
        /// <summary>
        /// The collection picked by DetectHardwareComponent. Its Collection list holds the groups
        /// that are read and flashed with one tool call each, and its ComponetInfoList seeds the
        /// bound list.
        /// </summary>
        private ComponentInfoCollection componentInfoCollection { get; set; }
        /// <summary>
        /// Base for the "ui" icon folder; WindowClose deletes this whole folder.
        /// </summary>
        private string executeDataPath = "";
        /// <summary>
        /// Outcome code set by the no-dock branch of OnReflashClicked, by ExecuteReadCmd and by
        /// ExecuteUpdateCmd.
        /// </summary>
        public Status Status;

        /// <summary>
        /// Number of flagged components counted by OnUpdateClicked. It is the "of m" in the install
        /// message and the count UpdatingMassage waits for before re-enabling the close button.
        /// </summary>
        private int outOfDateQty = 0;

        /// <summary>
        /// Attempt index at which a failing attempt becomes final. Grouped collections start
        /// counting at 1, so they get at most 5 attempts; ungrouped components start at 0, so they
        /// get at most 6.
        /// </summary>
        private int _retry = 5;

        public enum Command
        {
            None,
            Version,
            UpdateHub,
            UpdateViaHub,
            UpdateViaHubPdOld,
            UpdatePd,
            UpdateDevice,
        }

        /// <summary>
        /// Each bound value below pairs a public backing property with a wrapper that raises
        /// OnPropertyChanged; writing the backing member directly changes the value without telling
        /// the view.
        /// </summary>
        public BitmapImage _logoIcon { get; set; }

        public BitmapImage LogoIcon
        {
            get
            {
                return _logoIcon;
            }
            set
            {
                _logoIcon = value;
                OnPropertyChanged(nameof(LogoIcon));
            }
        }

        public string _title { get; set; }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string _productName { get; set; }

        public string ProductName
        {
            get
            {
                return _productName;
            }
            set
            {
                _productName = value;
                OnPropertyChanged(nameof(ProductName));
            }
        }

        /// <summary>
        /// Set from the product name's length by ProductNameDynamicFontSize.
        /// </summary>
        public int _productNameSize { get; set; }

        public int ProductNameSize
        {
            get
            {
                return _productNameSize;
            }
            set
            {
                _productNameSize = value;
                OnPropertyChanged(nameof(ProductNameSize));
            }
        }

        public string _productSkuName { get; set; }

        public string ProductSkuName
        {
            get
            {
                return _productSkuName;
            }
            set
            {
                _productSkuName = value;
                OnPropertyChanged(nameof(ProductSkuName));
            }
        }

        public int _productSkuNameSize { get; set; }

        public int ProductSkuNameSize
        {
            get
            {
                return _productSkuNameSize;
            }
            set
            {
                _productSkuNameSize = value;
                OnPropertyChanged(nameof(ProductSkuNameSize));
            }
        }

        public BitmapImage _productPicture { get; set; }

        public BitmapImage ProductPicture
        {
            get
            {
                return _productPicture;
            }
            set
            {
                _productPicture = value;
                OnPropertyChanged(nameof(ProductPicture));
            }
        }

        private ObservableCollection<ComponentInfo> _componetInfoList { get; set; }

        public ObservableCollection<ComponentInfo> ComponetInfoList
        {
            get
            {
                return _componetInfoList;
            }
            set
            {
                _componetInfoList = value;
                OnPropertyChanged(nameof(ComponetInfoList));
            }
        }

        /// <summary>
        /// Hidden until OnReflashClicked detects a dock in the STD layout.
        /// </summary>
        public Visibility _listVisbility { get; set; } = Visibility.Hidden;

        public Visibility ListVisbility
        {
            get
            {
                return _listVisbility;
            }
            set
            {
                _listVisbility = value;
                OnPropertyChanged(nameof(ListVisbility));
            }
        }

        public int _modelNameSize { get; set; }

        public int ModelNameSize
        {
            get
            {
                return _modelNameSize;
            }
            set
            {
                _modelNameSize = value;
                OnPropertyChanged(nameof(ModelNameSize));
            }
        }

        public int _showNameSize { get; set; }

        public int ShowNameSize
        {
            get
            {
                return _showNameSize;
            }
            set
            {
                _showNameSize = value;
                OnPropertyChanged(nameof(ShowNameSize));
            }
        }

        /// <summary>
        /// Sets the column chosen by ShowCompomentType to a width of 140 for STD and 90 for KST,
        /// and records whether the progress bar should stay after updating. Any other ViewType
        /// changes nothing.
        /// </summary>
        private void ListShowComponentHeader(AppContent appContent)
        {
            switch (appContent.ViewType)
            {
                case ViewType.STD_Layout:
                    SelectComponentHeaderSize(appContent.ShowCompomentType, 140);
                    IsEndProgressVisibility = false;
                    break;
                case ViewType.KST_Layout:
                    SelectComponentHeaderSize(appContent.ShowCompomentType, 90);
                    IsEndProgressVisibility = true;
                    break;
            }
        }

        /// <summary>
        /// Called only after a dock is detected: STD shows the component list and progress bar, KST
        /// hides both.
        /// </summary>
        private void ShowFromLayoutSelected(AppContent appContent)
        {
            switch (appContent.ViewType)
            {
                case ViewType.STD_Layout:
                    ListVisbility = Visibility.Visible;
                    ProgressBarVisibility = Visibility.Visible;
                    IsEndProgressVisibility = false;
                    break;
                case ViewType.KST_Layout:
                    ListVisbility = Visibility.Hidden;
                    ProgressBarVisibility = Visibility.Hidden;
                    IsEndProgressVisibility = true;
                    break;
            }
        }

        /// <summary>
        /// Type 0 sizes the model-name column and 1 the show-name column; other values are ignored.
        /// </summary>
        private void SelectComponentHeaderSize(int type, int size)
        {
            switch (type)
            {
                case 0:
                    ModelNameSize = size;
                    break;
                case 1:
                    ShowNameSize = size;
                    break;
            }
        }

        public string packageVersion { get; set; }

        public string PackageVersion
        {
            get
            {
                return packageVersion;
            }
            set
            {
                packageVersion = value;
                OnPropertyChanged(nameof(PackageVersion));
            }
        }

        public Visibility progressBarVisibility { get; set; } = Visibility.Hidden;

        public Visibility ProgressBarVisibility
        {
            get
            {
                return progressBarVisibility;
            }
            set
            {
                progressBarVisibility = value;
                OnPropertyChanged(nameof(ProgressBarVisibility));
            }
        }

        /// <summary>
        /// Set to outOfDateQty when updating starts, so Progress, which follows the finished count,
        /// fills the bar at the last component.
        /// </summary>
        public int progressMaximum { get; set; }

        public int ProgressMaximum
        {
            get
            {
                return progressMaximum;
            }
            set
            {
                progressMaximum = value;
                OnPropertyChanged(nameof(ProgressMaximum));
            }
        }

        public int progress { get; set; }

        public int Progress
        {
            get
            {
                return progress;
            }
            set
            {
                progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }

        public string mainVersion { get; set; }

        public string MainVersion
        {
            get
            {
                return mainVersion;
            }
            set
            {
                mainVersion = value;
                OnPropertyChanged(nameof(MainVersion));
            }
        }

        public string toolVersion { get; set; }

        public string ToolVersion
        {
            get
            {
                return toolVersion;
            }
            set
            {
                toolVersion = value;
                OnPropertyChanged(nameof(ToolVersion));
            }
        }

        public Visibility _toolVersionVisibility { get; set; } = Visibility.Hidden;

        public Visibility ToolVersionVisibility
        {
            get
            {
                return _toolVersionVisibility;
            }
            set
            {
                _toolVersionVisibility = value;
                OnPropertyChanged(nameof(ToolVersionVisibility));
            }
        }

        public Visibility updateBtnVisibility { get; set; } = Visibility.Hidden;

        public Visibility UpdateBtnVisibility
        {
            get
            {
                return updateBtnVisibility;
            }
            set
            {
                updateBtnVisibility = value;
                OnPropertyChanged(nameof(UpdateBtnVisibility));
            }
        }

        /// <summary>
        /// With no initializer this starts at Visibility.Visible, the enum's zero value, which the
        /// first OnShowFwDetail toggle hides.
        /// </summary>
        public Visibility infoVisibility { get; set; }

        public Visibility InfoVisibility
        {
            get
            {
                return infoVisibility;
            }
            set
            {
                infoVisibility = value;
                OnPropertyChanged(nameof(InfoVisibility));
            }
        }

        public Visibility _reflashBtnVisibility { get; set; } = Visibility.Hidden;

        public Visibility ReflashBtnVisibility
        {
            get
            {
                return _reflashBtnVisibility;
            }
            set
            {
                _reflashBtnVisibility = value;
                OnPropertyChanged(nameof(ReflashBtnVisibility));
            }
        }

        /// <summary>
        /// Cleared while updating and set again by UpdatingMassage when the finished count reaches
        /// outOfDateQty.
        /// </summary>
        private bool closeBtnEn { get; set; } = true;

        public bool CloseBtnEn
        {
            get
            {
                return closeBtnEn;
            }
            set
            {
                closeBtnEn = value;
                OnPropertyChanged(nameof(CloseBtnEn));
            }
        }

        private string installMsg { get; set; }

        public string InstallMsg
        {
            get
            {
                return installMsg;
            }
            set
            {
                installMsg = value;
                OnPropertyChanged(nameof(InstallMsg));
            }
        }

        private Visibility installMsgVisibility { get; set; } = Visibility.Hidden;

        public Visibility InstallMsgVisibility
        {
            get
            {
                return installMsgVisibility;
            }
            set
            {
                installMsgVisibility = value;
                OnPropertyChanged(nameof(InstallMsgVisibility));
            }
        }

        /// <summary>
        /// Shown while the first read runs; ExecuteReadCmd or the no-dock branch replaces it.
        /// </summary>
        private string _statusMessage { get; set; } = "Reading FW of Dock ... ";

        public string StatusMessage
        {
            get
            {
                return _statusMessage;
            }
            set
            {
                _statusMessage = value;
                OnPropertyChanged(nameof(StatusMessage));
            }
        }

        /// <summary>
        /// Opaque gray used until a read or update result sets red or green.
        /// </summary>
        private Brush _statusColor { get; set; } = new SolidColorBrush(Color.FromArgb(255, 113, 112, 112));

        public Brush StatusColor
        {
            get
            {
                return _statusColor;
            }
            set
            {
                _statusColor = value;
                OnPropertyChanged(nameof(StatusColor));
            }
        }

        public string _TextMsg { get; set; } = "This utitlity allows update to your Docking station Firmware. Apply to updates Firmware in the below list. Click \"update\" button to Firmware update.";

        public string TextMsg
        {
            get
            {
                return _TextMsg;
            }
            set
            {
                _TextMsg = value;
                OnPropertyChanged(nameof(TextMsg));
            }
        }

        /// <summary>
        /// Replaced by OnReflashClicked in both its detected and not-detected branches.
        /// </summary>
        public string _TextWarningMsg { get; set; } = "No any available Docking station was attached.";

        public string TextWarningMsg
        {
            get
            {
                return _TextWarningMsg;
            }
            set
            {
                _TextWarningMsg = value;
                OnPropertyChanged(nameof(TextWarningMsg));
            }
        }

        private SolidColorBrush _warningBackGroundColor { get; set; } = Brushes.Gold;

        public SolidColorBrush WarningBackGroundColor
        {
            get
            {
                return _warningBackGroundColor;
            }
            set
            {
                _warningBackGroundColor = value;
                OnPropertyChanged(nameof(WarningBackGroundColor));
            }
        }

        private SolidColorBrush _warnigMessageColor { get; set; } = Brushes.Black;

        public SolidColorBrush WarnigMessageColor
        {
            get
            {
                return _warnigMessageColor;
            }
            set
            {
                _warnigMessageColor = value;
                OnPropertyChanged(nameof(WarnigMessageColor));
            }
        }

        /// <summary>
        /// Toggled together with the firmware detail view by the hotkey command.
        /// </summary>
        private Visibility _forceVisibility { get; set; } = Visibility.Hidden;

        public Visibility ForceVisibility
        {
            get
            {
                return _forceVisibility;
            }
            set
            {
                _forceVisibility = value;
                OnPropertyChanged(nameof(ForceVisibility));
            }
        }

        /// <summary>
        /// Returns null when the file is missing. BitmapCacheOption.OnLoad decodes the whole image
        /// during EndInit so the file is not kept open, and Freeze lets the image be read from any
        /// thread.
        /// </summary>
        private BitmapImage GetIcon(string name)
        {
            DebugMsg.WriteLine(DebugMsg.Level.LogOnly, $"GetIcon({name}) ");
            BitmapImage icon = null;
            string iconPath = Path.Combine(executeDataPath, "ui", name);
            if (File.Exists(iconPath))
            {
                icon = new BitmapImage();
                icon.BeginInit();
                icon.UriSource = new Uri(iconPath);
                icon.CacheOption = BitmapCacheOption.OnLoad;
                icon.EndInit();
                icon.Freeze();
            }
            return icon;
        }

        private void GetUI()
        {
            LogoIcon = GetIcon(logo);
            ProductPicture = GetIcon(product);
        }

        /// <summary>
        /// Picks a font size from the name length: under 10 characters gives 36, under 13 gives 28,
        /// under 16 gives 24, under 24 gives 20 and under 30 gives 16. For example, "DOCK182" (7
        /// characters) gets 36. A name of 30 or more keeps the previous size, which is 0 on first
        /// use.
        /// </summary>
        private void ProductNameDynamicFontSize(string name)
        {
            int length = name.Length;
            if (length < 10)
            {
                ProductNameSize = 36;
            }
            else if (length < 13)
            {
                ProductNameSize = 28;
            }
            else if (length < 16)
            {
                ProductNameSize = 24;
            }
            else if (length < 24)
            {
                ProductNameSize = 20;
            }
            else if (length < 30)
            {
                ProductNameSize = 16;
            }
            // The SKU label takes the same size as the product name in every case.
            ProductSkuNameSize = ProductNameSize;
        }

        /// <summary>
        /// Chooses the component collection in one of three ways. Company "Tragus" goes by product
        /// name. With no billboard VID or PID, the first XML collection is taken without checking
        /// hardware. Otherwise the first collection is taken only if a USB device with that VID and
        /// PID is present.
        /// </summary>
        public ComponentInfoCollection DetectHardwareComponent()
        {
            ComponentInfoCollection result;
            string company = ProductInfoParser.GetProductInfo().Company;
            if (company == "Tragus")
            {
                result = GetProuctComponent(ProductInfoParser.GetProductInfo().ProductName);
            }
            else if (ProductInfoParser.GetProductInfo().Billboard == null || ProductInfoParser.GetProductInfo().Billboard.Vid == "" || ProductInfoParser.GetProductInfo().Billboard.Pid == "")
            {
                result = ProductInfoParser.GetProductInfo().ComponentInfoCollections[0];
            }
            else
            {
                result = IdentifyGeneric(ProductInfoParser.GetProductInfo().Billboard.Vid, ProductInfoParser.GetProductInfo().Billboard.Pid);
            }
            return result;
        }

        /// <summary>
        /// "DOCK182" is identified over USB, and "DOCK430" gets a newly constructed collection
        /// rather than one from the XML. Any other name gets the first XML collection.
        /// </summary>
        public ComponentInfoCollection GetProuctComponent(string product)
        {
            ComponentInfoCollection result = new ComponentInfoCollection();
            switch (product)
            {
                case "DOCK182":
                    result = IdentifyTragusProduct();
                    break;
                case "DOCK430":
                    break;
                default:
                    result = ProductInfoParser.GetProductInfo().ComponentInfoCollections[0];
                    break;
            }
            return result;
        }

        /// <summary>
        /// Matches the "VID_x&amp;PID_y" part of device instance IDs; for vid "1234" and pid "ABCD"
        /// it searches for "VID_1234&amp;PID_ABCD". Contains is case-sensitive, so the XML hex case
        /// must match the IDs. With no match, a newly constructed collection is returned.
        /// </summary>
        private ComponentInfoCollection IdentifyGeneric(string vid, string pid)
        {
            ComponentInfoCollection result = new ComponentInfoCollection();
            string vidPid = $"VID_{vid}&PID_{pid}";
            var devices = USB.GetConnectedDevices();
            if (!devices.Exists(x => x.DeviceInstanceID.Contains(vidPid)))
            {
                return result;
            }
            return ProductInfoParser.GetProductInfo().ComponentInfoCollections[0];
        }

        /// <summary>
        /// Finds the billboard device by the XML VID/PID and maps its friendly name to a hardware
        /// version: "DOCK182v2" to DOCK182v2, "DOCK182v3" or "DOCK182v4" to DOCK182v3, and any
        /// other name to DOCK182v4.
        /// </summary>
        private ComponentInfoCollection IdentifyTragusProduct()
        {
            ComponentInfoCollection result = new ComponentInfoCollection();
            string vidPid = $"VID_{ProductInfoParser.GetProductInfo().Billboard.Vid}&PID_{ProductInfoParser.GetProductInfo().Billboard.Pid}";
            var devices = USB.GetConnectedDevices();
            var device = devices.Find(x => x.DeviceInstanceID.Contains(vidPid));
            if (device != null)
            {
                if (device.DeviceFriendlyName == "DOCK182v2")
                {
                    result = GetComponent("DOCK182v2");
                }
                else if (device.DeviceFriendlyName == "DOCK182v4" || device.DeviceFriendlyName == "DOCK182v3")
                {
                    result = GetComponent("DOCK182v3");
                }
                else
                {
                    result = GetComponent("DOCK182v4");
                }
            }
            else
            {
                // With no billboard device, a hub with VID 05E3 and PID 0625 selects DOCK182v1; if
                // neither is found, the result is a newly constructed collection.
                var hubs = USB.GetHubList();
                if (hubs.Exists(x => x.HubInstanceID.Contains($"VID_{"05E3"}&PID_{"0625"}")))
                {
                    result = GetComponent("DOCK182v1");
                }
            }
            return result;
        }

        /// <summary>
        /// Linear scan by HardwareVersion. With duplicates the last match wins, and with none a
        /// newly constructed collection is returned.
        /// </summary>
        public ComponentInfoCollection GetComponent(string hardwareVersion)
        {
            ComponentInfoCollection result = new ComponentInfoCollection();
            foreach (var collection in ProductInfoParser.GetProductInfo().ComponentInfoCollections)
            {
                if (collection.HardwareVersion == hardwareVersion)
                {
                    result = collection;
                }
            }
            return result;
        }

        public DorviliaViewModel(AppContent appContent)
        {
            //debug message path

            DebugLog.DebugMsg.SetPath(appContent.DataPath);


            //Button
            CloseBtnClicked = new RelayCommand<Window>(WindowClose);
            MinimizeBtnClicked = new RelayCommand<Window>(WindowMinimize);
            UpdateBtnClicked = new RelayCommand(OnUpdateClicked);
            ForceUpdateClicked = new RelayCommand(OnForceUpdateClicked);
            ReflashBtnClicked = new RelayCommand(OnReflashClicked);
            HotkeyCommand = new RelayCommand(OnShowFwDetail);


            // ExecuteReadCmd and ExecuteUpdateCmd invoke these events directly, so both need a
            // handler before the read thread starts at the end of this constructor.
            ReadMessageEvent += ReadMassage;
            UpdateMessageEvent += UpdatingMassage;
            // The executing assembly's version, hidden until the hotkey toggles it.
            ToolVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Loads ProductInfo.xml from the data folder; every later product query goes through
            // this parser.
            ProductInfoParser = new ProductXmlParser(xmlFileName, appContent.DataPath);

            executeDataPath = appContent.DataPath;
            DorviliaInterface = new DorviliaInterfaceFunction(executeDataPath);


            // GetIcon combines executeDataPath, so that field must already hold the data path
            // here.
            GetUI();
            Title = "Dock Firmware Update Utility";

            // Runs detection right away. The ReflashBtnClicked binding must also pass an
            // AppContent, since OnReflashClicked casts its parameter and reads ViewType from it.
            OnReflashClicked(appContent);
        }

        public ICommand HotkeyCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Flips the info, tool version and force visibility, then sets the list to the opposite of
        /// the new info state. Starting from info Visible, one press gives info Hidden and list
        /// Visible.
        /// </summary>
        private void OnShowFwDetail(Object parameter)
        {
            DebugMsg.WriteLine(DebugMsg.Level.LogOnly, $"OnShowFwDetail() => {((InfoVisibility == Visibility.Visible) ? "Visble" : "Hidden")}");
            InfoVisibility = ReversVisibility(InfoVisibility);
            ToolVersionVisibility = ReversVisibility(ToolVersionVisibility);
            ForceVisibility = ReversVisibility(ForceVisibility);
            ListVisbility = ReversVisibility(InfoVisibility);
        }

        /// <summary>
        /// Only Visible maps to Hidden; Hidden and Collapsed both map to Visible.
        /// </summary>
        private Visibility ReversVisibility(Visibility v)
        {
            if (v == Visibility.Visible)
            {
                return Visibility.Hidden;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public ICommand ReflashBtnClicked
        {
            get;
            set;
        }

        /// <summary>
        /// Re-reads product data and hardware and sizes the header for the layout. It then either
        /// shows the component list and starts the background read, or shows the no-dock warning
        /// with ERR_DOCK_NOT_DETECTED. It returns before the read finishes.
        /// </summary>
        public void OnReflashClicked(object parameter)
        {
            DebugMsg.WriteLine(DebugMsg.Level.LogOnly, $"OnReflashClicked()");
            var param = (AppContent)parameter;
            ProductName = ProductInfoParser.GetProductName();
            ProductSkuName = ProductInfoParser.GetProductSkuName();
            ProductNameDynamicFontSize(ProductName);
            MainVersion = ProductInfoParser.GetMainVersion();
            DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"ProductName = {ProductName}");
            if (!string.IsNullOrEmpty(ProductSkuName))
            {
                DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"ProductSkuName = {ProductSkuName}");
            }
            DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"MainVersion = {MainVersion}");
            // Detection queries USB, so running this again after a replug can pick a different
            // collection.
            componentInfoCollection = DetectHardwareComponent();
            ListShowComponentHeader(param);
            // detect dock function
            if (ProductInfoParser.DeviceDetect(componentInfoCollection) && componentInfoCollection.ComponetInfoList.Count != 0)
            {

                // Reached only when DeviceDetect accepts the collection and that collection has at
                // least one component.
                ReflashBtnVisibility = Visibility.Hidden;
                ShowFromLayoutSelected(param);
                TextWarningMsg = "The update process must not be interrupted. Interruption of Dock Firmware update process will likely render your Dock corruption.";
                WarnigMessageColor = Brushes.Gray;
                WarningBackGroundColor = Brushes.LightGoldenrodYellow;
                PackageVersion = componentInfoCollection.PackageVersion;
                DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"PackageVersion = {PackageVersion}");
                DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"HardwareVersion = {componentInfoCollection.HardwareVersion}");
                // The new list holds the same ComponentInfo objects, so edits made on the worker
                // threads reach the bound items once the list is rebuilt.
                ComponetInfoList = new ObservableCollection<ComponentInfo>(componentInfoCollection.ComponetInfoList);

                // Starts ExecuteReadCmd on ReadThread and returns at once.
                OnReadVersion();
            }
            else
            {
                //No dock was detected.
                WarnigMessageColor = Brushes.Black;
                WarningBackGroundColor = Brushes.Gold;
                ListVisbility = Visibility.Hidden;
                ReflashBtnVisibility = Visibility.Hidden;
                //Status Message
                StatusMessage = $"No upgradeable dock detected";
                StatusColor = Brushes.Red;

                if (!string.IsNullOrEmpty(ProductSkuName))
                {
                    TextWarningMsg = $"No any available Docking station - {ProductSkuName} was attached. Please make sure right dock connection.";
                }
                else
                {
                    TextWarningMsg = "No any available Docking station was attached. Please make sure right dock connection.";
                }

                Status = Status.ERR_DOCK_NOT_DETECTED;

                DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"{StatusMessage}");
                // No read thread is started on this path, so the flag is cleared here.
                IsReadExecute = false;
            }
        }

        public ICommand CloseBtnClicked
        {
            get;
            set;
        }
        /// <summary>
        /// Deletes the data folder, aborts any worker ever started, then closes the window and
        /// shuts the application down.
        /// </summary>
        private void WindowClose(Window window)
        {
            //delete temp folder
            if (Directory.Exists(executeDataPath))
            {
                // A running read or update still holds the tool file; the close goes on without
                // the deletion.
                try
                {
                    Directory.Delete(executeDataPath, true);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    DebugMsg.WriteLine(DebugMsg.Level.ConsoleOnly, $"WindowClose() => {ex.Message}");
                }
            }

            // ReadThread and UpdateThread stay assigned after their threads end, so Abort is
            // called for every thread started here, finished or not.
            if(ReadThread != null)
            {
                ReadThread.Abort();
            }

            if (UpdateThread != null)
            {
                UpdateThread.Abort();
            }

            // close app
            window.Close();
            // Shutdown ends the application even if other windows are still open.
            Application.Current.Shutdown();
        }

        public ICommand MinimizeBtnClicked
        {
            get;
            set;
        }

        private void WindowMinimize(Window window)
        {
            DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"WindowMinimize()");
            window.WindowState = WindowState.Minimized;
        }

        public event EventHandler UpdateMessageEvent;

        /// <summary>
        /// Get-only; assigned once in the constructor.
        /// </summary>
        public ICommand UpdateBtnClicked
        {
            get;
        }


        /// <summary>
        /// Runs on the UI thread. It locks the close button and force option, marks every flagged
        /// item "Installing ..." in blue, and counts them into outOfDateQty and ProgressMaximum. It
        /// then publishes a new list so the view re-reads the items, and starts ExecuteUpdateCmd on
        /// UpdateThread.
        /// </summary>
        public void OnUpdateClicked(object parameter)
        {
            StatusMessage = "Start upgrading ...";
            DebugMsg.WriteLine(DebugMsg.Level.Console_Log, StatusMessage);

            DebugMsg.WriteLine(DebugMsg.Level.LogOnly, $"OnUpdateClicked()");
            IsUpdateExecute = true;

            ProgressBarVisibility = Visibility.Visible;
            InstallMsgVisibility = Visibility.Visible;
            CloseBtnEn = false;
            IsFoceUpdatEn = false;
            UpdateBtnVisibility = Visibility.Hidden;

            //update Status

            ObservableCollection<ComponentInfo> newList = new ObservableCollection<ComponentInfo>();

            // Reset so a second update run counts from zero.
            outOfDateQty = 0;

            // Counts every flagged item in the bound list, whatever its Group.
            foreach (var component in ComponetInfoList)
            {
                if (component.IsUpdate)
                {
                    component.color = Brushes.Blue;
                    component.Status = "Installing ...";
                    outOfDateQty++;
                }
                newList.Add(component);

                // An index of 0 is logged without the index tag.
                if (component.index != 0)
                {
                    DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"[{component.ModelName}][{component.index}] {component.Status}");
                }
                else
                {
                    DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"[{component.ModelName}] {component.Status}");
                }
            }

            ProgressMaximum = outOfDateQty;
            // Assigning a new collection raises PropertyChanged for ComponetInfoList, so the view
            // rebinds all items with their new status and color.
            ComponetInfoList = newList;
            UpdateThread = new Thread(new ThreadStart(this.ExecuteUpdateCmd));
            UpdateThread.Start();
        }

        /// <summary>
        /// Runs on UpdateThread in two phases. First, each flagged grouped collection is flashed
        /// with one tool call and checked with one combined read. Then each flagged ungrouped
        /// component is flashed and checked on its own. An attempt that does not reach the package
        /// version is repeated; only a failure on the last attempt marks components red and sets
        /// isFail, which decides the final status.
        /// </summary>
        public void ExecuteUpdateCmd()
        {
            DebugMsg.WriteLine(DebugMsg.Level.LogOnly, $"ExecuteUpdateCmd()");
            UserProcess.UpdateProcess.ReturnCode status = UserProcess.UpdateProcess.ReturnCode.Fail;
            UserProcess.UpdateProcess.ReturnCode verStatus = UserProcess.UpdateProcess.ReturnCode.Fail;
            // Count of flagged components finished so far, whether or not they succeeded; it
            // drives Progress and the event sent to UpdatingMassage.
            int updateNumber = 0;
            bool isFail = false;

            if (componentInfoCollection.Collection.Count != 0)
            {
                foreach (var collection in componentInfoCollection.Collection.ToArray())
                {
                    // Shows the count before this collection starts, so with three flagged items
                    // the first group reads "Installing 0 of 3".
                    InstallMsg = $"Installing {updateNumber} of {outOfDateQty}";
                    foreach (var component in collection.ComponetInfoList.ToArray())
                    {
                        if (component.IsUpdate)
                        {
                            DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"{InstallMsg} => [{component.ModelName}] [{component.index}]");
                        }
                    }


                    Boolean isDo = false;

                    UserProcess.UpdateProcess process = new UserProcess.UpdateProcess();
                    string rawData = null;
                    // Only collections flagged by the read or by the force option are flashed.
                    if (collection.IsUpdate)
                    {
                        // Starting at 1 with _retry 5 allows attempts 1 to 5.
                        int retry = 1;
                        // Starts the dot timer, which rewrites InstallMsg every second until
                        // StoptUpateAnimation.
                        StartUpateAnimation();
                        do
                        {

                            // One tool call updates every component of the collection; rawData
                            // receives the tool output.
                            status = process.CreateProcessForCollection(UserProcess.UpdateProcess.CmdType.Update, DorviliaInterface.toolPath, DorviliaInterface.GetUpdateCollectionCommand(collection), out rawData);
                            if (status == UserProcess.UpdateProcess.ReturnCode.Success)
                            {
                                // check version after update device
                                System.Threading.Thread.Sleep(10000);
                                // Runs 10 seconds after a successful update, using the same
                                // combined read command as ExecuteReadCmd.
                                verStatus = process.CreateProcessForCollection(UserProcess.UpdateProcess.CmdType.Read, DorviliaInterface.toolPath, DorviliaInterface.GetReadCollectionCommand(collection), out rawData);
                                // status is Success on this path, so equality means the read-back
                                // succeeded too.
                                if (status == verStatus)
                                {
                                    // The loop ends when every flagged component reaches the
                                    // package version, or on the last attempt.
                                    isDo = true;
                                    foreach (var component in collection.ComponetInfoList.ToArray())
                                    {
                                        if (component.IsUpdate)
                                        {
                                            // versionCheck
                                            // The combined read output is split per component by
                                            // its "[ModelName][index] Version=" tag.
                                            component.CurrentVersion = GetCollectionVersionParser(rawData, component);

                                            // 1 means still older than the package, 0 equal, -1
                                            // newer.
                                            int resultVersion = VersionCheck(component);
                                            switch (resultVersion)
                                            {
                                                case -1:
                                                    // A result of -1 means the device now reports a
                                                    // newer version than the package. Below the last
                                                    // attempt, this triggers another update.
                                                    if (retry == _retry)
                                                    {
                                                        component.Success = false;
                                                        component.Status = "Device FW updated failure.";
                                                        component.color = Brushes.Red;
                                                        isDo = true;
                                                        isFail = true;
                                                        DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"Retry = {retry}");
                                                    }
                                                    else
                                                    {
                                                        isDo = false;
                                                    }

                                                    break;

                                                // Success leaves isDo unchanged, so another
                                                // component in the group can still force a retry.
                                                // For example, if A matches but B is still older on
                                                // attempt 2, the whole group is flashed again.
                                                case 0:
                                                    component.Success = true;
                                                    component.Status = "Device FW updated completion.";
                                                    component.color = Brushes.Green;
                                                    break;
                                                // Still out of date: retried below the last attempt,
                                                // and marked as failed on it.
                                                case 1:
                                                default:
                                                    if (retry == _retry)
                                                    {
                                                        component.Success = false;
                                                        component.Status = "Device FW updated failure.";
                                                        component.color = Brushes.Red;
                                                        isDo = true;
                                                        isFail = true;
                                                        DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"Retry = {retry}");
                                                    }
                                                    else
                                                    {
                                                        isDo = false;
                                                    }

                                                    break;
                                            }


                                        }
                                    }
                                }
                                else
                                {
                                    // Read-back failed: below the last attempt isDo stays false
                                    // and the group is flashed again.
                                    if (retry == _retry)
                                    {
                                        foreach (var component in collection.ComponetInfoList.ToArray())
                                        {
                                            if (component.IsUpdate)
                                            {
                                                component.Success = false;
                                                component.Status = "Check version failure.";
                                                component.color = Brushes.Red;
                                            }
                                        }
                                        isDo = true;
                                        isFail = true;
                                        DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"Retry = {retry}");
                                    }
                                }
                            }
                            else
                            {
                                // The update call itself failed. On the last attempt, flagged
                                // components get the same "Check version failure." text as a
                                // read-back failure.
                                if (retry == _retry)
                                {
                                    foreach (var component in collection.ComponetInfoList.ToArray())
                                    {
                                        if (component.IsUpdate)
                                        {
                                            component.Success = false;
                                            component.Status = "Check version failure.";
                                            component.color = Brushes.Red;
                                        }
                                    }
                                    isDo = true;
                                    isFail = true;
                                    DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"Retry = {retry}");
                                }
                            }

                            // Logged after each attempt for every component in the group, flagged
                            // or not.
                            foreach (var component in collection.ComponetInfoList.ToArray())
                            {
                                DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"[{component.ModelName}][{component.index}] CurrentVersion = {component.CurrentVersion}, UpdateVersion = {component.NewVersion}, {component.Status}");
                            }
                            retry++;
                        }
                        while (!isDo);
                        // Each flagged component counts once, however many attempts it took.
                        updateNumber += collection.ComponetInfoList.Count(x => x.IsUpdate);
                        // Progress counts finished components, not successful ones.
                        Progress = updateNumber;
                        updateMessage.updateNumber = updateNumber;
                        // Raised on UpdateThread, so UpdatingMassage runs on this thread too.
                        UpdateMessageEvent(this, updateMessage);

                        // Stops this collection's timer before the next collection starts its own.
                        StoptUpateAnimation();
                    }

                }
            }

            // Second phase: ungrouped items, those with Group "", taken from a copy of the bound
            // list.
            foreach (var component in ComponetInfoList.ToArray())
            {
                if (component.Group == "")
                {
                    string rawData = null;
                    if (component.IsUpdate)
                    {
                        // Incremented before flashing, so here the message names the item being
                        // installed: the first reads "Installing 1 of 3", unlike in the grouped
                        // phase.
                        updateNumber++;
                        InstallMsg = $"Installing {updateNumber} of {outOfDateQty}";
                        DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"{InstallMsg} => [{component.ModelName}]");
                        StartUpateAnimation();

                        Boolean isDo = false;
                        // Starting at 0 with _retry 5 allows up to six attempts.
                        int retry = 0;
                        do
                        {
                            if (retry != 0)
                            {
                                DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"Retry = {retry}");
                            }
                            // A fresh process object is built for every attempt.
                            UserProcess.UpdateProcess process = new UserProcess.UpdateProcess();
                            status = process.CreateProcess(UserProcess.UpdateProcess.CmdType.Update, DorviliaInterface.toolPath, DorviliaInterface.GetUpdateCommand(component), out rawData);
                            if (status == UserProcess.UpdateProcess.ReturnCode.Success)
                            {
                                // Vendor "DL" gets a 12-second pause before the read-back; every
                                // other vendor gets 3 seconds.
                                if (component.Vendor == "DL")
                                {
                                    System.Threading.Thread.Sleep(12000);
                                }
                                else
                                {
                                    System.Threading.Thread.Sleep(3000);
                                }

                                // get fw version after update finish
                                UserProcess.UpdateProcess checkProcess = new UserProcess.UpdateProcess();
                                verStatus = checkProcess.CreateProcess(UserProcess.UpdateProcess.CmdType.Read, DorviliaInterface.toolPath, DorviliaInterface.GetVersionCommand(component), out rawData);
                                // The whole tool output is taken as the version, even when the
                                // read failed.
                                component.CurrentVersion = rawData;
                                if (status == verStatus)
                                {
                                    int resultVersion = VersionCheck(component);

                                    switch (resultVersion)
                                    {
                                        // A device newer than the package counts as a miss; below
                                        // the last attempt isDo is still false, so the loop
                                        // flashes again.
                                        case -1:
                                            if (retry == _retry)
                                            {
                                                component.Success = false;
                                                component.Status = "Device FW updated failure.";
                                                component.color = Brushes.Red;
                                                isDo = true;
                                                isFail = true;
                                            }
                                            break;

                                        // Here success must end the loop itself, since isDo starts
                                        // false for each component.
                                        case 0:
                                            component.Success = true;
                                            component.Status = "Device FW updated completion.";
                                            component.color = Brushes.Green;
                                            isDo = true;
                                            break;
                                        case 1:
                                        default:
                                            if (retry == _retry)
                                            {
                                                component.Success = false;
                                                component.Status = "Device FW updated failure.";
                                                component.color = Brushes.Red;
                                                isDo = true;
                                                isFail = true;
                                            }
                                            break;
                                    }
                                }
                                else
                                {
                                    // Read-back failed: retried below the last attempt, and marked
                                    // "Check version failure." on it.
                                    if (retry == _retry)
                                    {
                                        component.Success = false;
                                        component.Status = "Check version failure.";
                                        component.color = Brushes.Red;
                                        isDo = true;
                                        isFail = true;
                                    }
                                } // check version
                            }
                            else
                            {
                                // The update call failed; on the last attempt the item is marked
                                // "FW updated failure.".
                                if (retry == _retry)
                                {
                                    component.Success = false;
                                    component.Status = "FW updated failure.";
                                    component.color = Brushes.Red;
                                    isDo = true;
                                    isFail = true;
                                }
                            } // update

                            DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"[{component.ModelName}] CurrentVersion = {component.CurrentVersion}, UpdateVersion = {component.NewVersion}, {component.Status}");
                            retry++;
                        }
                        while (!isDo);
                        StoptUpateAnimation();
                    }

                    // Raised after every ungrouped item, flagged or not, so UpdatingMassage can
                    // receive the same count more than once.
                    Progress = updateNumber;
                    updateMessage.updateNumber = updateNumber;
                    UpdateMessageEvent(this, updateMessage);
                }
            }


            // One final failure anywhere marks the whole run as failed.
            if (isFail)
            {
                StatusMessage = "FW upgrade Failure. ";
                StatusColor = Brushes.Red;
                Status = Status.ERR_UPDATE_FAILURE;
            }
            else
            {
                StatusMessage = "FW upgrade successfully. ";
                StatusColor = Brushes.Green;
                Status = Status.SUCCESS;
            }

            DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"{StatusMessage}");
            // Cleared only here, after the final status is set.
            IsUpdateExecute = false;
        }

        /// <summary>
        /// Runs synchronously on the thread that raised the event. It rewrites the install message
        /// with the finished count, and always rebuilds the list so new statuses and colors show.
        /// </summary>
        private void UpdatingMassage(object sender, EventArgs e)
        {
            //delegte:Update Message
            DebugMsg.WriteLine(DebugMsg.Level.LogOnly, $"UpdatingMassage()");
            var message = (EventUpdateMessage)e;

            InstallMsg = $"Installing {message.updateNumber} of {outOfDateQty}";

            // For example, with outOfDateQty 3, the event carrying 3 ends the install display: the
            // message is hidden, the progress bar follows the layout and closing is allowed again.
            // Later events with the same count repeat these settings.
            if (message.updateNumber == outOfDateQty)
            {
                ProgressBarVisibility = (IsEndProgressVisibility) ? Visibility.Visible : Visibility.Hidden;
                InstallMsgVisibility = Visibility.Hidden;
                CloseBtnEn = true;
            }
            ComponetInfoList = new ObservableCollection<ComponentInfo>(ComponetInfoList);
        }

        /// <summary>
        /// Replaced by each StartUpateAnimation call; System.Timers.Timer raises Elapsed on a
        /// thread-pool thread, not on the UI thread.
        /// </summary>
        private System.Timers.Timer UpdateAnimation;
        private string dotAnimation = "";
        private void StartUpateAnimation()
        {
            DebugMsg.WriteLine(DebugMsg.Level.LogOnly, $"StartUpateAnimation()");
            UpdateAnimation = new System.Timers.Timer();
            dotAnimation = "";
            // The lambda reads InstallMsg at each tick, so a count that the worker writes between
            // ticks is picked up.
            UpdateAnimation.Elapsed += (sender, e) => UpdateAnimationContent(InstallMsg, e);
            UpdateAnimation.Interval = 1000;
            UpdateAnimation.Start();
        }

        /// <summary>
        /// sender is the current message text. Each tick cycles the dots through none, one, two,
        /// three and back to none. Periods in the text, including ones inside the message, become
        /// spaces and are trimmed before the new dots are appended; for example, "Installing 1 of 3
        /// .." becomes "Installing 1 of 3 ...".
        /// </summary>
        void UpdateAnimationContent(object sender, EventArgs e)
        {
            if (dotAnimation.Length < 3)
            {
                dotAnimation = $"{dotAnimation}.";
            }
            else
            {
                dotAnimation = "";
            }

            InstallMsg = $"{sender.ToString().Replace('.', ' ').TrimEnd(' ')} {dotAnimation}";
        }

        /// <summary>
        /// Needs an earlier StartUpateAnimation call, since it stops the timer that call created.
        /// </summary>
        private void StoptUpateAnimation()
        {
            DebugMsg.WriteLine(DebugMsg.Level.LogOnly, $"StoptUpateAnimation()");
            UpdateAnimation.Stop();
        }

        /// <summary>
        /// Returns the sign of package version compared with device version: 1 means out of date, 0
        /// means equal, -1 means the device is newer. For Vendor "CY", only versions tagged "md."
        /// or "dm." are compared, and any other value stays -1. For example, "md.1.2.0" against
        /// package "md.1.3.0" gives 1. RTK PD versions are compared as System.Version. For all
        /// other components, versions that System.Version can parse are compared as versions, so
        /// "10.0" is newer than "9.0", and other strings with the culture-aware String.CompareTo.
        /// System.Version throws on text it cannot parse.
        /// </summary>
        public int VersionCheck(ComponentInfo component)
        {
            DebugMsg.WriteLine(DebugMsg.Level.LogOnly, $"VersionCheck()");
            // Stays -1 when a CY version has neither tag, and callers treat that as newer.
            int result = -1;
            if (component.Vendor == "CY")
            {
                // The tag is looked for only in CurrentVersion. The same prefix is then stripped
                // from NewVersion, and a NewVersion without it is parsed as it stands.
                if (component.CurrentVersion.Contains("md."))
                {
                    var md = new Version(component.CurrentVersion.Replace("md.", ""));
                    var mdNew = new Version(component.NewVersion.Replace("md.", ""));
                    result = mdNew.CompareTo(md);
                }
                else if (component.CurrentVersion.Contains("dm."))
                {
                    var dm = new Version(component.CurrentVersion.Replace("dm.", ""));
                    var dmNew = new Version(component.NewVersion.Replace("dm.", ""));
                    result = dmNew.CompareTo(dm);
                }
            }
            else if (component.Vendor == "RTK" && component.ComponentType == "PD")
            {
                // Parsed with the Version constructor, which throws on text such as "N/A".
                var newVersion = new Version(component.NewVersion);
                var oldVersion = new Version(component.CurrentVersion);
                result = newVersion.CompareTo(oldVersion);
            }
            else if (Version.TryParse(component.NewVersion, out Version newVersion) && Version.TryParse(component.CurrentVersion, out Version oldVersion))
            {
                // TryParse needs two to four numeric parts, as in "1.2.3"; "v1.2" fails and falls
                // through to the string comparison.
                result = newVersion.CompareTo(oldVersion);
            }
            else
            {
                // Uses culture-aware text order: with NewVersion "10.0a" and CurrentVersion
                // "9.0a", the result is negative, so the device counts as newer. String.CompareTo
                // only promises a sign, and callers send any value other than -1, 0 or 1 to their
                // default branch.
                result = component.NewVersion.CompareTo(component.CurrentVersion);
            }

            return result;
        }

        /// <summary>
        /// Turns a read result into flags, status text and color on the same object, and returns
        /// that object. A failed read sets IsReadFail and version "N/A". An older device sets
        /// IsOutOfDate and IsUpdate. An equal, newer or any other result clears both.
        /// </summary>
        private ComponentInfo VersionCheckAndSet(ComponentInfo component, UserProcess.UpdateProcess.ReturnCode returnCode)
        {
            if (returnCode == UserProcess.UpdateProcess.ReturnCode.Success)
            {
                int result = VersionCheck(component);
                switch (result)
                {
                    case -1:
                        //set message
                        component.IsOutOfDate = false;
                        component.IsUpdate = false;
                        component.Status = "Device FW version is newer.";
                        component.color = Brushes.Black;
                        break;

                    case 0:
                        component.IsOutOfDate = false;
                        component.IsUpdate = false;
                        component.Status = "Device FW version is up-to-date.";
                        component.color = Brushes.Black;
                        break;
                    //set message
                    case 1:
                        component.IsOutOfDate = true;
                        component.IsUpdate = true;
                        component.Status = "Device FW version is out-of-date.";
                        component.color = Brushes.Blue;
                        break;
                    //set message
                    default:
                        component.IsOutOfDate = false;
                        component.IsUpdate = false;
                        component.Status = "Device FW version is newer.";
                        component.color = Brushes.Black;
                        break;
                }
            }
            else
            {
                component.IsOutOfDate = false;
                component.IsUpdate = false;
                component.IsReadFail = true;
                component.Status = "Cannot read device FW version.";
                component.color = Brushes.Red;
                component.CurrentVersion = "N/A";
                //set message
            }
            // Index 0 is logged without the index tag.
            if (component.index != 0)
            {
                DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"[{component.ModelName}][{component.index}] CurrentVersion = {component.CurrentVersion}, NewVersion = {component.NewVersion}, {component.Status}");
            }
            else
            {
                DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"[{component.ModelName}] CurrentVersion = {component.CurrentVersion}, NewVersion = {component.NewVersion}, {component.Status}");
            }

            return component;
        }


        /// <summary>
        /// Pulls one component's value out of combined tool output. With key "[PD][1] Version=" and
        /// data "[PD][1] Version=1.2.3\n[PD][2] Version=1.4.0", it returns "1.2.3". The value runs
        /// to the next "\n" or the end of the data, so a "\r" before the newline stays in it; a
        /// missing key gives "".
        /// </summary>
        private string GetCollectionVersionParser(string data, ComponentInfo component)
        {
            var key = $"[{component.ModelName}][{component.index}] Version=";
            var end = "\n";
            var start = data.IndexOf(key, 0);
            var stop = data.IndexOf(end, start + 1);
            string returnData = "";
            if (-1 != start)
            {
                if (stop == -1)
                {
                    stop = data.Length;
                }
                returnData = data.Substring(start + key.Length, stop - (start + key.Length));
            }
            return returnData;
        }

        public event EventHandler ReadMessageEvent;

        /// <summary>
        /// Sets the flag before starting the thread, so a poll right after this call already sees a
        /// read running.
        /// </summary>
        private void OnReadVersion()
        {
            DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"Start Read Version ...");
            DebugMsg.WriteLine(DebugMsg.Level.LogOnly, $"OnReadVersion()");
            IsReadExecute = true;
            ReadThread = new Thread(new ThreadStart(this.ExecuteReadCmd));
            ReadThread.Start();
        }

        /// <summary>
        /// Runs on ReadThread. Each grouped collection is read with one tool call and split per
        /// component, then each ungrouped item in the bound list is read alone. VersionCheckAndSet
        /// flags out-of-date items, and a ReadMessageEvent after each item refreshes the list. The
        /// final status depends on whether any read failed and how many items need updating.
        /// </summary>
        public void ExecuteReadCmd()
        {
            DebugMsg.WriteLine(DebugMsg.Level.LogOnly, $"ExecuteReadCmd()");
            int updateNumber = 0;
            Boolean isFail = false;

            if (componentInfoCollection.Collection.Count != 0)
            {
                foreach (var collection in componentInfoCollection.Collection.ToArray())
                {
                    UserProcess.UpdateProcess.ReturnCode status = UserProcess.UpdateProcess.ReturnCode.Fail;

                    UserProcess.UpdateProcess process = new UserProcess.UpdateProcess();
                    string rawData = null;

                    // rawData holds the output for the whole group.
                    status = process.CreateProcessForCollection(UserProcess.UpdateProcess.CmdType.Read, DorviliaInterface.toolPath, DorviliaInterface.GetReadCollectionCommand(collection), out rawData);

                    if (status == UserProcess.UpdateProcess.ReturnCode.Success)
                    {
                        foreach (var component in collection.ComponetInfoList.ToArray())
                        {
                            component.CurrentVersion = GetCollectionVersionParser(rawData, component);
                            ComponentInfo newComponent = VersionCheckAndSet(component, status);
                            if (newComponent.IsOutOfDate && newComponent.IsUpdate)
                            {
                                updateNumber++;
                                // Marks the group for ExecuteUpdateCmd, which skips groups without
                                // this flag.
                                collection.IsUpdate = true;
                            }
                            // Sends the shared updateMessage; ReadMassage does not look at its
                            // contents.
                            ReadMessageEvent(this, updateMessage);
                        }
                    }
                    else
                    {
                        // A failed group read marks each of its components unreadable.
                        isFail = true;
                        foreach (var component in collection.ComponetInfoList.ToArray())
                        {
                            // VersionCheckAndSet's failure path then replaces this parsed value
                            // with "N/A".
                            component.CurrentVersion = GetCollectionVersionParser(rawData, component);
                            VersionCheckAndSet(component, status);
                            ReadMessageEvent(this, updateMessage);
                        }
                    }
                }
            }



            // Ungrouped items come from the bound list, not from componentInfoCollection.
            foreach (var component in ComponetInfoList.ToArray())
            {
                if (component.Group == "")
                {
                    UserProcess.UpdateProcess.ReturnCode status = UserProcess.UpdateProcess.ReturnCode.Fail;

                    UserProcess.UpdateProcess process = new UserProcess.UpdateProcess();
                    string rawData = null;

                    status = process.CreateProcess(UserProcess.UpdateProcess.CmdType.Read, DorviliaInterface.toolPath, DorviliaInterface.GetVersionCommand(component), out rawData);

                    if (status == UserProcess.UpdateProcess.ReturnCode.Success)
                    {
                        component.CurrentVersion = rawData;
                        ComponentInfo newComponent = VersionCheckAndSet(component, status);
                        // VersionCheckAndSet sets IsUpdate and IsOutOfDate together, so counting
                        // IsUpdate alone matches the grouped phase.
                        if (newComponent.IsUpdate)
                        {
                            updateNumber++;
                        }
                    }
                    else
                    {
                        component.CurrentVersion = rawData;
                        VersionCheckAndSet(component, status);
                        isFail = true;
                    }
                    ReadMessageEvent(this, updateMessage);
                }

            }

            // read fw fail
            if (isFail)
            {
                // Logs only the items that VersionCheckAndSet marked unreadable.
                foreach (var component in ComponetInfoList.ToArray())
                {
                    if (component.IsReadFail)
                    {
                        DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"[{component.ModelName}] {component.Status}");
                    }
                }
                StatusMessage = "Cannot read dock firmware version. ";
                StatusColor = Brushes.Red;
                Status = Status.ERR_READ_VERSION_FAILURE;
            }
            // up-to-date or need to update
            else
            {
                // updateNumber is the out-of-date count from both phases.
                if (updateNumber != 0)
                {
                    UpdateBtnVisibility = Visibility.Visible;
                    StatusMessage = "Current Dock is ready to upgrade. ";
                    Status = Status.DOCK_FW_NEED_TO_UPDATE;
                }
                else
                {
                    StatusMessage = "All firmwares of Dock are up-to-date. ";
                    Status = Status.ALL_DOCK_FW_UP_TO_DATE;
                }
                // Force updating becomes available only after a read with no failures.
                IsFoceUpdatEn = true;
                DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"Dock need updateQty = {updateNumber}, {StatusMessage}");
            }

            // Hidden however the read ended.
            ProgressBarVisibility = Visibility.Hidden;
            IsReadExecute = false;
        }

        /// <summary>
        /// Ignores the event data; assigning a new collection makes the view redraw every item.
        /// </summary>
        private void ReadMassage(object sender, EventArgs e)
        {
            DebugMsg.WriteLine(DebugMsg.Level.LogOnly, $"ReadMassage()");
            ComponetInfoList = new ObservableCollection<ComponentInfo>(ComponetInfoList);
        }

        /// <summary>
        /// False until a read with no failures; OnUpdateClicked clears it again.
        /// </summary>
        Boolean _isFoceUpdateEn { get; set; }

        public Boolean IsFoceUpdatEn
        {
            get
            {
                return _isFoceUpdateEn;
            }
            set
            {
                _isFoceUpdateEn = value;
                OnPropertyChanged(nameof(IsFoceUpdatEn));
            }
        }

        /// <summary>
        /// Bound to the force-update check box; OnForceUpdateClicked reads this backing member.
        /// </summary>
        Boolean _isForceUpdateChecked { get; set; }

        public Boolean IsForceUpdateChecked
        {
            get
            {
                return _isForceUpdateChecked;
            }
            set
            {
                _isForceUpdateChecked = value;
                OnPropertyChanged(nameof(IsForceUpdateChecked));
            }
        }

        public ICommand ForceUpdateClicked
        {
            get;
            set;
        }

        /// <summary>
        /// With the force box checked, flags every grouped collection, every group component and
        /// every bound-list item for update. Unchecked, it restores the flags from IsOutOfDate. The
        /// update button is hidden first and shown again only if something ends up flagged, and the
        /// status text follows.
        /// </summary>
        public void OnForceUpdateClicked(object parameter)
        {
            DebugMsg.WriteLine(DebugMsg.Level.LogOnly, $"OnForceUpdateClicked()");
            DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"Set All component force to update...");
            UpdateBtnVisibility = Visibility.Hidden;
            var soloCounter = 0;
            if (componentInfoCollection.Collection.Count != 0)
            {
                foreach (var collection in componentInfoCollection.Collection.ToArray())
                {
                    if (_isForceUpdateChecked)
                    {
                        collection.IsUpdate = true;
                        foreach (var component in collection.ComponetInfoList.ToArray())
                        {
                            component.IsUpdate = true;
                            UpdateBtnVisibility = Visibility.Visible;
                            StatusMessage = "Force upgrade fw of dock. ";
                        }
                    }
                    else
                    {
                        // Cleared first, then set again if any member is out of date.
                        collection.IsUpdate = false;

                        foreach (var component in collection.ComponetInfoList.ToArray())
                        {
                            if (component.IsOutOfDate)
                            {
                                collection.IsUpdate = true;
                                component.IsUpdate = true;
                                UpdateBtnVisibility = Visibility.Visible;
                                StatusMessage = "Current Dock is ready to upgrade. ";
                            }
                            else
                            {
                                soloCounter++;
                                component.IsUpdate = false;
                                if (soloCounter == collection.ComponetInfoList.Count())
                                {
                                    StatusMessage = "All firmwares of Dock are up-to-date. ";
                                }
                            }
                        }
                    }
                }
            }
            // This loop covers every item in the bound list whatever its Group, not only ungrouped
            // ones.
            foreach (var component in ComponetInfoList)
            {
                if (_isForceUpdateChecked)
                {
                    component.IsUpdate = true;
                    UpdateBtnVisibility = Visibility.Visible;
                    StatusMessage = "Force upgrade fw of dock. ";
                }
                else
                {
                    // Cleared first, then set again only for items the read found out of date.
                    component.IsUpdate = false;
                    if (component.IsOutOfDate)
                    {
                        component.IsUpdate = true;
                        UpdateBtnVisibility = Visibility.Visible;
                        StatusMessage = "Current Dock is ready to upgrade. ";
                    }
                    else
                    {
                        soloCounter++;
                        if (soloCounter == ComponetInfoList.Count())
                        {
                            StatusMessage = "All firmwares of Dock are up-to-date. ";
                        }
                    }
                }
            }
            DebugMsg.WriteLine(DebugMsg.Level.LogOnly, $"{StatusMessage}");
        }
    }
}
