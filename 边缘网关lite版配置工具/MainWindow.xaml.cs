/*
 * The main window of a WPF configuration tool that talks to one device at a time, either over a
 * COM port (vmMain.devList[0]) or over TCP (vmMain.devList[1]). Register definitions come from an
 * embedded XML file picked by protocol and language suffix. The read and write buttons turn each
 * selected register into a six-byte frame in getCMD and send it through the selected device. A
 * background loop polls four fixed registers for the version, power and a scale exponent, and that
 * exponent sets the coef of the registers that read and write use. Every Write and the
 * DeviceAnswer read after it sit under _semaphore, so the polling loop and the button handlers
 * never interleave on the link. Other handlers cover language switching, XML import and export of
 * parameter values, adapter scanning and sending IP settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using SharpPcap.WinPcap;
using 边缘网关lite版配置工具.FUNC;
using 边缘网关lite版配置工具.VM;
using ProfinetTools.Logic.Services;
using SharpPcap;
using System.Reflection;
using System.Windows.Media;

namespace 边缘网关lite版配置工具
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Window DataContext, set in InitBinding. Holds the device list, the selected device, the
        /// log text, the status and version strings, and the values bound in XAML.
        /// </summary>
        VMmain vmMain = new VMmain();
        /// <summary>
        /// Filled from config in LoadParas. LoadLanguagePlug compares its name with each language
        /// file found, and a pick in cmb_Lang replaces it.
        /// </summary>
        LangFile languagefile = new LangFile();
        /// <summary>
        /// Built in Window_Loaded from Config.ReadSetItem pairs. Each entry's para is stored under
        /// the setting key paraCMD + "Para".
        /// </summary>
        ObservableCollection<VMPara> listCMD = new ObservableCollection<VMPara>();
        /// <summary>
        /// Its TabList is replaced only by loadxmlParas. The read, write, export, import and
        /// polling code all walk that same TabList.
        /// </summary>
        RegisterGroup2TabControl registerGroup = new RegisterGroup2TabControl();

        /// <summary>
        /// 互斥锁，串口每次只允许一个任务写入
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Registers flagged dynamicRresolution in the current TabList. The polling loop sets each
        /// one's coef from register P0-09. While this is null the loop uses an empty array.
        /// </summary>
        private Register[] dynamicRegs = null;
        /// <summary>
        /// Reset at the start of each write batch in btn_SetPara_Click, set by StatueChangeEvent,
        /// and checked before each register is written.
        /// </summary>
        private bool stopWrite = false;
        /// <summary>
        /// COM port names plus a trailing "刷新" entry. Picking that entry rebuilds the list.
        /// </summary>
        private List<string> comItemList = new List<string>();

        Regex regexIP = new Regex(@"^((25[0-5]|2[0-4][0-9]|1[0-9]{2}|[1-9]?[0-9])\.){3}(25[0-5]|2[0-4][0-9]|1[0-9]{2}|[1-9]?[0-9])$");

        //设备搜索部分
        private readonly DeviceService deviceService = new DeviceService();
        private readonly AdaptersService adaptersService = new AdaptersService();
        private ProfinetTools.Logic.Services.SettingsService settingsService = new ProfinetTools.Logic.Services.SettingsService();
        /// <summary>
        /// Overwritten with each adapter's result during a scan. Only entries with Type "FFC3" are
        /// copied into vmDevices.
        /// </summary>
        private List<ProfinetTools.Interfaces.Models.Device> Devices = new List<ProfinetTools.Interfaces.Models.Device>();
        /// <summary>
        /// Bound to lv_deviceScan in InitBinding and cleared at the start of every scan.
        /// </summary>
        private ObservableCollection<VMDevice> vmDevices = new ObservableCollection<VMDevice>();

        // 当前使用的协议名称
        private string protocolName = "PN";
        // 当前语言文件后缀，如 "_CN"
        private string currentLanguageSuffix = "";
        //读写参数的XML
        private string finalParasFileName = "";

        /// <summary>
        /// Caps the window a few pixels under the maximized primary-screen size.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight - 5;
            this.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth - 8;
        }

        /// <summary>
        /// WPF's DragMove needs the left button held, so the drag is started only while it is
        /// pressed.
        /// </summary>
        private void window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();//使窗体具有鼠标拖动的属性
            }
        }

        private void window_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Toggles between Maximized and Normal. The double-click handler below calls it with null
        /// arguments, which it never reads.
        /// </summary>
        private void window_Max(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;
            else
                WindowState = WindowState.Maximized;
        }
        private void window_Min(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void DockPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                window_Max(null, null);
            }
        }

        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke, so background code (such as the adapter
        /// scan's Task.Run) can call it. It opens a non-modal Info window owned by this one, red
        /// for errors and white otherwise.
        /// </summary>
        private void ShowInfo(string message, bool red = false)
        {
            this.Dispatcher.Invoke(() =>
            {
                Info info = new Info();
                info.lb_Message.Content = message;
                if (red)
                    info.lb_Message.Foreground = new SolidColorBrush(Colors.Red);
                else
                    info.lb_Message.Foreground = new SolidColorBrush(Colors.White);
                info.WindowStartupLocation = WindowStartupLocation.Manual;
                info.Owner = this;
                double left = this.Left;
                double top = this.Top;

                // When maximized the window starts at the screen origin, so 0,0 is used as the
                // base for the popup's position.
                if (WindowState == WindowState.Maximized)
                {
                    left = 0;
                    top = 0;
                }

                // The popup is shown before it is placed because its ActualWidth is known only
                // after layout. It is then centred horizontally, 100 px above the window's bottom
                // edge.
                info.Show();

                info.Left = left + this.ActualWidth / 2 - info.ActualWidth / 2;
                info.Top = top + this.ActualHeight - 100;
            });


        }

        /// <summary>
        /// Toggles the log box and its splitter together. Hidden keeps their layout space rather
        /// than collapsing it.
        /// </summary>
        private void Show_MessageBox(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (tbx_showlog.Visibility == System.Windows.Visibility.Visible)
            {
                tbx_showlog.Dispatcher.Invoke(() =>
                {
                    tbx_showlog.Visibility = System.Windows.Visibility.Hidden;
                    gsp_showlog.Visibility = System.Windows.Visibility.Hidden;
                });
            }

            else
            {
                tbx_showlog.Dispatcher.Invoke(() =>
                {
                    tbx_showlog.Visibility = System.Windows.Visibility.Visible;
                    gsp_showlog.Visibility = System.Windows.Visibility.Visible;

                });
            }
        }

        /// <summary>
        /// Runs after a language dictionary swap. It copies the new strings into InnerStrings, then
        /// refreshes the view models. It indexes devList[0] and devList[1], so both devices must
        /// already be added.
        /// </summary>
        void loadLanStr()
        {
            findAllResource();
            vmMain.refresh();
            vmMain.devList[0].refresh();
            vmMain.devList[1].refresh();
        }

        private void LoadLanguagePlug()
        {

            // Each ".xaml" file in the Langs folder beside the executable is one language.
            string rootPath = AppDomain.CurrentDomain.BaseDirectory + "\\Langs\\";

            if (!System.IO.Directory.Exists(rootPath))
            {
                return;
            }

            DirectoryInfo mydir = new DirectoryInfo(rootPath);
            FileInfo[] files = mydir.GetFiles();
            if (files.Length == 0)
            {
                return;
            }
            cmb_Lang.Items.Clear();
            foreach (FileInfo file in files)
            {
                // Files with other extensions are skipped. The language name is the file name
                // without extension, so "CN.xaml" gives "CN" and the parameter-file suffix "_CN".
                if (file.Extension != ".xaml") continue;
                LangFile lang = new LangFile()
                {
                    name = file.Name.Replace(file.Extension, ""),
                    path = file.FullName

                };
                cmb_Lang.Items.Add(lang);
                // Only the file whose name matches the saved languagefile is selected and loaded.
                // If none matches, no language is loaded here and currentLanguageSuffix stays
                // empty.
                if (languagefile.name == lang.name)
                {
                    cmb_Lang.SelectedItem = lang;
                    LoadLanguageFile(lang);
                }
            }
        }

        /// <summary>
        /// Leaves res untouched when the key is missing, because FindResource throws and the
        /// exception is swallowed.
        /// </summary>
        void findResource(string resName, ref string res)
        {
            try
            {
                string found = (string)this.FindResource(resName);
                if (found != null)
                {
                    res = found;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies every public static field of InnerStrings from a same-named resource. A missing
        /// key is skipped, and only that field keeps its old text.
        /// </summary>
        void findAllResource()
        {
            // The cast throws if a resource under a field's name is not a string. The outer catch
            // then ends the loop, and all later fields keep their old text.
            try
            {
                //把静态变量空的空间都赋值
                Type type = typeof(InnerStrings);
                foreach (var item in type.GetFields())
                {
                    string found = (string)this.TryFindResource(item.Name);
                    if (found != null)
                    {
                        item.SetValue(null, found);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns "" for a missing key instead of throwing.
        /// </summary>
        string findResource(string resName)
        {
            try
            {
                return (string)this.FindResource(resName);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public void LoadLanguageFile(LangFile languagefile)
        {
            try
            {
                // Replaces the first merged dictionary of the application, so that slot must
                // already exist. A bad path or a missing slot lands in the catch and shows a red
                // message.
                System.Windows.Application.Current.Resources.MergedDictionaries[0] = new ResourceDictionary() { Source = new Uri(languagefile.path, UriKind.RelativeOrAbsolute) };

                loadLanStr();
            }
            catch (Exception)
            {
                ShowInfo("导入语言包失败", true);
            }

            //更新语言后缀并重新加载参数文件
            currentLanguageSuffix = "_" + languagefile.name;
            // The suffix is set and the parameter file re-chosen even when the dictionary load
            // failed.
            loadxmlParas();

        }
        /// <summary>
        /// Reselecting the same language still reloads the dictionary. loadxmlParas returns early
        /// when the target file is unchanged.
        /// </summary>
        private void cmb_Lang_DropDownClosed(object sender, EventArgs e)
        {
            if (cmb_Lang.SelectedItem == null) return;

            languagefile = cmb_Lang.SelectedItem as LangFile;
            LoadLanguageFile(languagefile);
        }

        /// <summary>
        /// On startup this runs before listCMD is filled, so only the language setting is read
        /// here. Each VMPara added later in Window_Loaded reads its own value.
        /// </summary>
        private void LoadParas()
        {
            Config.loadConfig<LangFile>(languagefile, "LangFile");
            foreach (VMPara vmPara in listCMD)
            {
                vmPara.para = Config.ReadSetting(vmPara.paraCMD + "Para");
            }
        }

        /// <summary>
        /// Called from Window_Closed. It writes the language, every VMPara value and the protocol
        /// index back to config.
        /// </summary>
        private void SaveParas()
        {
            Config.saveConfig<LangFile>(languagefile, "LangFile");
            foreach (VMPara vmPara in listCMD)
            {
                Config.AddUpdateAppSettings(vmPara.paraCMD + "Para", vmPara.para);
            }

            Config.AddUpdateAppSettings("Protocol", vmMain.protocolIndex.ToString());
        }

        /// <summary>
        /// The order matters here. The devices are added before LoadLanguagePlug, because loading a
        /// language refreshes devList[0] and devList[1]. loadxmlParas runs first with an empty
        /// suffix and may run again once a language is loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadParas();
            protocolName = "PN";
            loadxmlParas();

            // The rest of the window relies on position: index 0 is the COM-port device and index
            // 1 is the TCP device.
            vmMain.devList.Add(new Relay());
            vmMain.devList.Add(new TcpDevice());
            vmMain.selectedDev = vmMain.devList[0];


            getComList();

            LoadLanguagePlug();
            InitBinding();
            // A stored protocol index is used only if it parses and lies in 0..2. Otherwise the
            // bound default stays.
            string protocolIndex = Config.ReadSetting("Protocol");
            if (int.TryParse(protocolIndex, out int index))
            {
                if (index >= 0 && index <= 2)
                {
                    vmMain.protocolIndex = index;
                }
            }
            string comset = Config.ReadSetting("COMSet");
            // Every item whose text equals the stored COMSet is selected in turn, so the last
            // match wins.
            for (int i = 0; i < ComboxBox_COMSet.Items.Count; i++)
            {
                if (ComboxBox_COMSet.Items[i].ToString() == comset)
                {
                    ComboxBox_COMSet.SelectedIndex = i;
                }
            }

            string ip = Config.ReadSetting("TCPIP");
            // The stored IP is restored only if it passes regexIP.
            if (regexIP.IsMatch(ip))
            {
                vmMain.connectIP = ip;
            }

            var pairs = Config.ReadSetItem();
            if (pairs != null)
            {
                foreach (var keyValuePair in pairs)
                {
                    VMPara para = new VMPara() { paraName = keyValuePair.Key, paraCMD = keyValuePair.Value, para = Config.ReadSetting(keyValuePair.Value + "Para") };
                    listCMD.Add(para);
                }
            }

            // Polling loop. Every 300 ms the outer loop checks the selected device. While it is
            // closed, the status is set to "not connected". Once it is open, the inner loop reads
            // the version, power and exponent registers one after another with a 200 ms gap, and
            // breaks back out when the device closes.
            Thread thread = new Thread(async () =>
            {
                while (true)
                {
                    await Task.Delay(300);
                    if (vmMain.selectedDev?.IsOpen != true)
                    {
                        vmMain.statue = InnerStrings.InnerStringNotConnect;
                        continue;
                    }
                    // The four registers are found by code in the first tab that has them, once
                    // per connection. A reload of TabList while connected takes effect only after
                    // the next reconnect.
                    Register versionReg = registerGroup.TabList?.FirstOrDefault(a => a.registerList.Any(b => b.code == "U1-00"))?.registerList.FirstOrDefault(c => c.code == "U1-00");
                    Register prefixReg = registerGroup.TabList?.FirstOrDefault(a => a.registerList.Any(b => b.code == "U1-01"))?.registerList.FirstOrDefault(c => c.code == "U1-01");
                    Register powerReg = registerGroup.TabList?.FirstOrDefault(a => a.registerList.Any(b => b.code == "U1-02"))?.registerList.FirstOrDefault(c => c.code == "U1-02");
                    Register exponentReg = registerGroup.TabList?.FirstOrDefault(a => a.registerList.Any(b => b.code == "P0-09"))?.registerList.FirstOrDefault(c => c.code == "P0-09");
                    while (true)
                    {
                        try
                        {
                            if (vmMain.selectedDev?.IsOpen == true)
                            {
                                // getCMD returns null when a register's ramAddr does not give
                                // exactly two bytes. In that case the pass restarts without
                                // writing.
                                byte[] cmd = getCMD(vmMain.selectedDev, versionReg);
                                byte[] prefixCmd = getCMD(vmMain.selectedDev, prefixReg);
                                if (cmd == null)
                                    continue;

                                // Write and the DeviceAnswer read after it share one lock hold.
                                // Without it, a button handler's frame could land between them and
                                // its reply would be taken as this one.
                                await _semaphore.WaitAsync();
                                try
                                {
                                    if (await vmMain.selectedDev.Write(cmd, 500))
                                    {
                                        VFDNAnswer answer = vmMain.selectedDev.DeviceAnswer;
                                        if (await vmMain.selectedDev.Write(prefixCmd, 500))
                                        {
                                            VFDNAnswer prefixAnswer = vmMain.selectedDev.DeviceAnswer;
                                            if (answer != null && prefixAnswer != null)
                                            {
                                                int data = answer.data;
                                                // The version is built from two replies. Data 5 with
                                                // prefix 0 gives "A005", and prefix 3 turns it into
                                                // "L03A005".
                                                string str = $"A{data.ToString().PadLeft(3, '0')}";
                                                int prefix = prefixAnswer.data;
                                                if (prefix != 0)
                                                {
                                                    str = $"L{prefix.ToString().PadLeft(2, '0')}" + str;
                                                }
                                                vmMain.version = str;
                                                vmMain.statue = InnerStrings.InnerStringStateNormal;
                                            }
                                            else vmMain.statue = InnerStrings.InnerStringCommunicationError;
                                        }
                                        else vmMain.statue = InnerStrings.InnerStringCommunicationError;
                                    }
                                    else vmMain.statue = InnerStrings.InnerStringCommunicationError;
                                }
                                finally
                                {
                                    _semaphore.Release();
                                }
                                //让出CPU时间片改为使用延时关闭
                                await Task.Delay(200);
                                // After each step's pause, the inner loop is left if the device
                                // closed. The outer loop then waits for a new connection.
                                if (vmMain.selectedDev?.IsOpen != true)
                                    break;
                            }
                            else break;
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            if (vmMain.selectedDev?.IsOpen == true)
                            {
                                byte[] cmd = getCMD(vmMain.selectedDev, powerReg);
                                if (cmd == null)
                                    continue;

                                await _semaphore.WaitAsync();
                                try
                                {
                                    if (await vmMain.selectedDev.Write(cmd, 500))
                                    {
                                        VFDNAnswer answer = vmMain.selectedDev.DeviceAnswer;
                                        if (answer != null)
                                        {
                                            // The reply is in tenths of a kilowatt, so a reply of
                                            // 75 shows as "7.5kW".
                                            double data = answer.data;
                                            vmMain.power = (data / 10).ToString() + "kW";
                                        }
                                        else vmMain.statue = InnerStrings.InnerStringCommunicationError;
                                    }
                                    else vmMain.statue = InnerStrings.InnerStringCommunicationError;
                                }
                                finally
                                {
                                    _semaphore.Release();
                                }
                                //让出CPU时间片改为使用延时关闭
                                await Task.Delay(200);
                                if (vmMain.selectedDev?.IsOpen != true)
                                    break;
                            }
                            else break;
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            if (vmMain.selectedDev?.IsOpen == true)
                            {
                                byte[] cmd = getCMD(vmMain.selectedDev, exponentReg);
                                if (cmd == null)
                                    continue;

                                await _semaphore.WaitAsync();
                                try
                                {
                                    if (await vmMain.selectedDev.Write(cmd, 500))
                                    {
                                        VFDNAnswer answer = vmMain.selectedDev.DeviceAnswer;
                                        if (answer != null)
                                        {
                                            // The exponent becomes a power of 0.1 on every dynamic
                                            // register. An exponent of 2 gives a coef of 0.01, so
                                            // a DECIMAL raw value of 1234 reads as 12.34.
                                            int exponent = answer.data;
                                            Register[] regs = dynamicRegs ?? new Register[0];
                                            foreach (var item in regs)
                                            {
                                                item.coef = Math.Pow(0.1, exponent);
                                            }
                                        }
                                        else vmMain.statue = InnerStrings.InnerStringCommunicationError;
                                    }
                                    else vmMain.statue = InnerStrings.InnerStringCommunicationError;
                                }
                                finally
                                {
                                    _semaphore.Release();
                                }
                                //让出CPU时间片改为使用延时关闭
                                await Task.Delay(200);
                                if (vmMain.selectedDev?.IsOpen != true)
                                    break;
                            }
                            else break;
                        }
                        catch (Exception)
                        {
                        }

                    }
                }
            });
            // Background, so this thread does not keep the process alive after the window closes.
            thread.IsBackground = true;
            thread.Start();

        }

        /// <summary>
        /// Logs each received frame as spaced hex bytes, for example "01 03 02".
        /// </summary>
        private void ReceiveEvent(DeviceBase self, byte[] data)
        {
            sendlog_Message("收到设备'" + self.devSource + "'消息:" + BitConverter.ToString(data).Replace("-", " "));
        }

        /// <summary>
        /// Only the TCP device subscribes this handler. A message containing "读写错误" while TCP is
        /// selected stops the current write batch instead of showing a popup. Any other message is
        /// shown, in red when alert is true.
        /// </summary>
        private void StatueChangeEvent(string info, string message, bool alert)
        {
            if (info.IndexOf("读写错误") >= 0 && vmMain.selectedDev is TcpDevice)
                stopWrite = true;
            else
                ShowInfo(info, alert);
        }

        /// <summary>
        /// Port names come from the Name property of Win32_PnPEntity entries. "刷新" is appended last
        /// so the user can trigger a rescan.
        /// </summary>
        void getComList()
        {
            var ports = Func.MulGetHardwareInfo(HardwareEnum.Win32_PnPEntity, "Name");
            comItemList = new List<string>(ports);
            comItemList.Add("刷新");
            ComboxBox_COMSet.ItemsSource = comItemList;
        }

        private void ComboxBox_COMSet_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            // Choosing "刷新" clears the selection and rebuilds the list, so that entry is never
            // kept as a port.
            if (comboBox.SelectedIndex >= 0 && comboBox.Text == "刷新")
            {
                comboBox.SelectedIndex = -1;
                getComList();
            }
        }

        //'主要的初始化'
        public void InitBinding()
        {
            // Binds the whole window to vmMain and the scan list to vmDevices.
            this.DataContext = vmMain;
            lv_deviceScan.ItemsSource = vmDevices;

        }

        /// <summary>
        /// Enables or disables every Button that controlFinder.findChildList returns for tbc.
        /// </summary>
        private void setButtonEnable(bool enable)
        {
            List<Button> buttonlist = controlFinder.findChildList<Button>(tbc, "");
            foreach (Button button in buttonlist)
            {
                button.IsEnabled = enable;
            }
        }

        void sendlog_Message(string str)
        {
            // The log is trimmed by dropping its first 5000 characters once it passes 10000. A
            // 10040-character log keeps its last 5040.
            vmMain.log += DateTime.Now.ToString("HH:mm:ss") + " " + str + "\r\n";
            if (vmMain.log.Length > 10000)
            {
                vmMain.log = vmMain.log.Substring(5000);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            SaveParas();
        }

        /// <summary>
        /// Toggles the COM-port device. Opening it first closes the TCP device and removes its
        /// handlers, so only one link is open. A successful open stores devSource under COMSet,
        /// which Window_Loaded later matches against the port list.
        /// </summary>
        private void btn_ComOpen_Click(object sender, RoutedEventArgs e)
        {
            vmMain.selectedDev = vmMain.devList[0];
            if (vmMain.selectedDev.IsOpen)
            {
                vmMain.selectedDev.MessageEvent -= ReceiveEvent;
                vmMain.selectedDev.close();
            }
            else
            {
                if (ComboxBox_COMSet.SelectedValue != null)
                {

                    //检查是否占用争取关闭使用tcp的设备
                    if (vmMain.devList[1].IsOpen)
                    {
                        vmMain.devList[1].MessageEvent -= ReceiveEvent;
                        vmMain.devList[1].StatueChange -= StatueChangeEvent;
                        vmMain.devList[1].close();
                    }

                    // init receives the selected port text. Success is judged only by IsOpen
                    // afterwards.
                    vmMain.selectedDev.init(ComboxBox_COMSet.SelectedValue.ToString());
                    //失败，提示
                    if (vmMain.selectedDev.IsOpen)
                    {
                        //成功，保存配置
                        vmMain.selectedDev.MessageEvent += ReceiveEvent;
                        Config.AddUpdateAppSettings("COMSet", vmMain.selectedDev.devSource);
                    }
                    else ShowInfo(InnerStrings.InnerStringConnectFailed, true);
                }
            }
        }
        /// <summary>
        /// The confirmation is asked before both opening and closing. Cancel aborts either one.
        /// </summary>
        private void btn_TCPOpen_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult messageBoxResult = MessageBox.Show(InnerStrings.InnerStringWarnning, "", MessageBoxButton.OKCancel);
            if (messageBoxResult == MessageBoxResult.Cancel) return;

            vmMain.selectedDev = vmMain.devList[1];
            if (vmMain.selectedDev.IsOpen)
            {
                vmMain.selectedDev.MessageEvent -= ReceiveEvent;
                vmMain.selectedDev.StatueChange -= StatueChangeEvent;
                vmMain.selectedDev.close();
            }
            else
            {

                // The IP is checked before the COM-port device is touched, so a bad address leaves
                // the serial link open.
                if (!regexIP.IsMatch(vmMain.connectIP))
                {
                    MessageBox.Show(InnerStrings.InnerStringInputWriteIP);
                    return;
                }
                //检查是否占用争取关闭使用串口的设备
                if (vmMain.devList[0].IsOpen)
                {
                    vmMain.devList[0].MessageEvent -= ReceiveEvent;
                    vmMain.devList[0].close();
                }

                // On success the TCP device gets both the receive handler and the status handler.
                // The IP is saved as TCPIP.
                vmMain.selectedDev.init(vmMain.connectIP);
                //失败，提示
                if (vmMain.selectedDev.IsOpen)
                {
                    //成功，保存配置
                    vmMain.selectedDev.MessageEvent += ReceiveEvent;
                    vmMain.selectedDev.StatueChange += StatueChangeEvent;
                    Config.AddUpdateAppSettings("TCPIP", vmMain.connectIP);
                }
                else ShowInfo(InnerStrings.InnerStringConnectFailed, true);
            }
        }

        private void lv_device_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Selects every register in the group bound to the checkbox. A group without a list is
        /// treated as empty.
        /// </summary>
        private void ckb_AllRigister_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox ck = sender as CheckBox;
            RegisterGroup rg = ck.DataContext as RegisterGroup;
            foreach (var item in rg.registerList ?? new List<Register>())
            {
                item.selected = true;
            }
        }

        private void ckb_AllRigister_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox ck = sender as CheckBox;
            RegisterGroup rg = ck.DataContext as RegisterGroup;
            if (rg == null) return;
            foreach (var item in rg.registerList ?? new List<Register>())
            {
                item.selected = false;
            }
        }

        /// <summary>
        /// Reads every selected register of the visible tab in order. Each read builds a frame,
        /// writes it under the lock and formats the reply by register type.
        /// </summary>
        private async void btn_ReadPara_Click(object sender, RoutedEventArgs e)
        {
            if (vmMain.selectedDev?.IsOpen != true)
            {
                ShowInfo(InnerStrings.InnerStringNoConnect, true);
                return;
            }
            gd_Loading.Visibility = Visibility.Visible;
            RegisterGroup rg = tbRegisterGroup.SelectedItem as RegisterGroup;
            // Only registers with selected set are read. Others keep their last shown value.
            Register[] registers = rg.registerList.Where(a => a.selected).ToArray();
            bool fault = false;
            foreach (var reg in registers)
            {
                byte[] cmd = getCMD(vmMain.selectedDev, reg);
                if (cmd == null)
                {
                    reg.currentValue = InnerStrings.InnerStringXMLFault;
                    continue;
                }

                // The lock is taken per register, so polling frames can run between two reads of a
                // batch.
                await _semaphore.WaitAsync();
                try
                {
                    if (await vmMain.selectedDev.Write(cmd, 500))
                    {
                        VFDNAnswer answer = vmMain.selectedDev.DeviceAnswer;

                        // A missing answer marks only this register. It does not set fault, so the
                        // final message can still report success.
                        if (answer == null)
                        {
                            reg.currentValue = InnerStrings.InnerStringReadFault;
                            continue;
                        }
                        // HEX shows two or more hex digits with "H" (10 gives "0AH"). BIT shows
                        // four digits with "0x" (5 gives "0x0005"). ENUM shows the matching item
                        // name, or nothing when no value matches. DECIMAL scales by coef. Any
                        // other type shows the raw number with the unit.
                        if (reg.type == "HEX")
                        {
                            reg.bitItemSelected = answer.data;
                            reg.currentValue = reg.bitItemSelected.ToString("X2") + "H";
                        }
                        else if (reg.type == "BIT")
                        {
                            reg.currentValue = "0x" + answer.data.ToString("X4");
                        }
                        else if (reg.type == "ENUM")
                        {
                            reg.currentValue = reg.comboboxItems.FirstOrDefault(a => a.comboboxValue == answer.data)?.comboboxName;
                        }
                        else if (string.Equals(reg.type, "DECIMAL", StringComparison.OrdinalIgnoreCase))
                        {
                            // 根据系数计算并换算为正常的物理量值，保存小数部分
                            reg.currentValue = (answer.data * reg.coef).ToString() + reg.unit;
                        }
                        else
                        {
                            reg.currentValue = answer.data.ToString() + reg.unit;
                        }
                    }
                    else
                    {
                        // Only a failed Write sets fault and turns the final message into the
                        // reading-error one.
                        fault = true;
                        reg.currentValue = InnerStrings.InnerStringCommunicationFault;
                    }
                }
                finally
                {
                    _semaphore.Release();
                }
            }
            gd_Loading.Visibility = Visibility.Hidden;
            if (fault)
                ShowInfo(InnerStrings.InnerStringErrorReading, true);
            else ShowInfo(InnerStrings.InnerStringReadFinish, false);
        }

        /// <summary>
        /// Writes the selected, non-readonly registers of the visible tab. The values come from
        /// setValue, bitItemSelected or selectedItem, depending on type.
        /// </summary>
        private async void btn_SetPara_Click(object sender, RoutedEventArgs e)
        {
            if (vmMain.selectedDev?.IsOpen != true)
            {
                ShowInfo(InnerStrings.InnerStringNoConnect, true);
                return;
            }
            gd_Loading.Visibility = Visibility.Visible;
            RegisterGroup rg = tbRegisterGroup.SelectedItem as RegisterGroup;
            Register[] registers = rg.registerList.Where(a => a.selected).ToArray();
            stopWrite = false;
            bool fault = false;

            foreach (var reg in registers)
            {
                // Checked before each register. StatueChangeEvent sets it on a TCP read/write
                // error, and the batch stops with a warning.
                if (stopWrite)
                {
                    ShowInfo(InnerStrings.InnerStringSetFaultCheckRemote, true);
                    break;
                }
                if (reg.isReadonly) continue;
                // vmMain.savePara is passed as save, which changes the address byte inside getCMD.
                // A null frame means the typed value could not be turned into a number.
                byte[] cmd = getCMD(vmMain.selectedDev, reg, true, vmMain.savePara);
                if (cmd == null)
                {
                    reg.currentValue = InnerStrings.InnerStringDataError;
                    continue;
                }

                await _semaphore.WaitAsync();
                try
                {
                    // A successful write leaves currentValue unchanged. Only a failure writes an
                    // error text into it.
                    if (await vmMain.selectedDev.Write(cmd, 500))
                    {
                    }
                    else
                    {
                        fault = true;
                        reg.currentValue = InnerStrings.InnerStringWriteDataError;
                    }
                }
                finally
                {
                    _semaphore.Release();
                }
            }
            gd_Loading.Visibility = Visibility.Hidden;
            // A write error wins. When the batch was stopped without one, the warning was already
            // shown in the loop, so no finish message follows.
            if (fault)
                ShowInfo(InnerStrings.InnerStringErrorWriting, true);
            else if (!stopWrite) ShowInfo(InnerStrings.InnerStringSetFinish, false);
        }

        /// <summary>
        /// Exports, from every tab, the selected non-readonly registers with the values typed or
        /// chosen in the UI, not the last values read.
        /// </summary>
        private void btn_ExportPara_Click(object sender, RoutedEventArgs e)
        {
            XmlParamHandler xmlParamHandler = new XmlParamHandler();
            foreach (var item in registerGroup.TabList)
            {
                foreach (var reg in item.registerList)
                {
                    if (reg.isReadonly || !reg.selected)
                    {
                        continue;
                    }
                    else if (reg.type == "HEX")
                        xmlParamHandler.AddParameter(reg.code, reg.bitItemSelected);
                    else if (reg.type == "BIT")
                    {
                        // BIT text is parsed as hex. Text that does not parse exports as 0.
                        int.TryParse(reg.setValue?.ToString(), System.Globalization.NumberStyles.HexNumber, null, out int iSetBIT);
                        xmlParamHandler.AddParameter(reg.code, iSetBIT);
                    }
                    else if (reg.type == "ENUM")
                    {
                        // An ENUM with no chosen item exports 0.
                        xmlParamHandler.AddParameter(reg.code, reg.selectedItem?.comboboxValue ?? 0);
                    }
                    else
                    {
                        // 尝试解析为double
                        if (double.TryParse(reg.setValue?.ToString(), out double setDouble))
                        {
                            // Other types are stored as a double when setValue parses as one.
                            // Values that parse neither way are left out of the file.
                            xmlParamHandler.AddParameter(reg.code, setDouble);
                        }
                        else if (int.TryParse(reg.setValue?.ToString(), out int setInt))
                        {
                            xmlParamHandler.AddParameter(reg.code, setInt);
                        }
                    }
                }
            }
            // The save dialog is offered only when at least one value was collected.
            if (xmlParamHandler.Parameters.Count == 0)
            {
                ShowInfo(InnerStrings.InnerStringNoParametersForExport, true);
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "XML file|*.xml";
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    if (xmlParamHandler.ExportToXml(saveFileDialog.FileName))
                    {
                        ShowInfo(InnerStrings.InnerStringExportSuccess, false);
                    }
                    else
                    {
                        ShowInfo(InnerStrings.InnerStringExportFailed, true);
                    }
                }
                catch (Exception err)
                {
                    ShowInfo(err.Message, true);
                }
            }
        }

        /// <summary>
        /// Loads code/value pairs from an XML file and applies them to the registers with matching
        /// codes across all tabs.
        /// </summary>
        private void btn_ImportPara_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "XML file|*.xml";
            if (openFileDialog.ShowDialog() == true)
            {
                XmlParamHandler xmlParamHandler = new XmlParamHandler();
                try
                {
                    // A false result ends the import. A thrown error is shown, and the import then
                    // goes on with any parameters that were loaded.
                    if (!xmlParamHandler.ImportFromXml(openFileDialog.FileName)) return;
                }
                catch (Exception err)
                {
                    ShowInfo(err.Message, true);
                }
                if (xmlParamHandler.Parameters.Count > 0)
                {
                    //把能够匹配的进行匹配一下
                    foreach (var item in registerGroup.TabList)
                    {
                        // Each group is selected in turn, so the last tab stays selected
                        // afterwards.
                        tbRegisterGroup.SelectedItem = item;
                        foreach (var reg in item.registerList)
                        {
                            if (reg.isReadonly) continue;
                            // FirstOrDefault on pairs gives a default pair with a null Key when no
                            // code matches. That null key is the "not found" test.
                            var val = xmlParamHandler.Parameters.FirstOrDefault(a => a.Key == reg.code);
                            //找到
                            if (val.Key != null)
                            {
                                // A matched register is selected so that a later write or export
                                // picks it up.
                                reg.selected = true;
                                // A type branch is used only when its value parses as a decimal
                                // int. Otherwise the value falls through to the generic branch
                                // below.
                                if (reg.type == "HEX" && int.TryParse(val.Value.ToString(), out int value))
                                {
                                    reg.bitItemSelected = value;
                                }
                                else if (reg.type == "BIT" && int.TryParse(val.Value.ToString(), out int bitValue))
                                {
                                    // BIT values are stored as four hex digits, matching the hex
                                    // parse done on write. An imported 10 becomes "000A".
                                    reg.setValue = bitValue.ToString("X4");
                                }
                                else if (reg.type == "ENUM" && int.TryParse(val.Value.ToString(), out int cmbIndex))
                                {
                                    // The ENUM choice changes only when an item has that value.
                                    // Otherwise the previous choice stays.
                                    var comboboxItem = reg.comboboxItems.FirstOrDefault(a => a.comboboxValue == cmbIndex);
                                    if (comboboxItem != null) reg.selectedItem = comboboxItem;
                                }
                                else
                                {
                                    // An int is tried before a double, so "12" stays an integer
                                    // and "12.5" is kept as a double.
                                    if (int.TryParse(val.Value.ToString(), out int intValue))
                                    {
                                        reg.setValue = intValue;
                                    }
                                    else if (double.TryParse(val.Value.ToString(), out double doubleValue))
                                    {
                                        // 保存带小数的数值
                                        reg.setValue = doubleValue;
                                    }
                                }

                            }
                            else
                            {
                                // Writable registers that are not in the file are deselected, so
                                // importing defines the whole selection. Readonly registers are
                                // left as they were.
                                reg.selected = false;
                            }
                        }
                    }

                    ShowInfo(InnerStrings.InnerStringImportSuccess, false);
                }
                else
                {
                    ShowInfo(InnerStrings.InnerStringNoParasToImport, true);
                }

            }
        }

        /// <summary>
        /// Builds a six-byte frame for one register and returns it after Func.countCRC_16, or
        /// returns null when the address or the value cannot be used. Byte order depends on the
        /// device. TCP frames put the address high byte first and the value high byte first. Serial
        /// frames swap both.
        /// </summary>
        private byte[] getCMD(DeviceBase device, Register reg, bool write = false, bool save = false)
        {
            byte[] code = Func.StringToHex(reg.ramAddr);
            // ramAddr must convert to exactly two bytes. Anything else gives null, and callers
            // then show an error or skip the register.
            if (code == null || code.Length != 2) return null;

            // This is the serial read frame. The TCP branch rewrites its first, second and last
            // bytes.
            byte[] cmd = new byte[] { 0xFC, 0x06, 0x03, 0x00, 0x00, 0x00 };

            // TCP layout: 0x01, function 0x03 (read) or 0x06 (write), address byte 0, address byte
            // 1, then a two-byte value. A read leaves that value as 0x00 0x01.
            if (device is TcpDevice)
            {
                if (write)
                    cmd[1] = 0x06;
                else cmd[1] = 0x03;
                cmd[0] = 0x01;
                cmd[2] = code[0];
                cmd[3] = code[1];
                if (save)
                {
                    // With save, 0x60 is added to the address byte that came from code[0]. Both
                    // device types add it to that same source byte, and the cast wraps any
                    // overflow.
                    cmd[2] = (byte)(cmd[2] + 0x60);
                }
                cmd[5] = 0x01;
            }
            else
            {
                // Serial layout: 0xFC, 0x06 for a read or 0x07 for a write, then the address bytes
                // in swapped order. A read leaves both value bytes at zero.
                if (write)
                    cmd[1] = 0x07;
                cmd[2] = code[1];
                cmd[3] = code[0];
                if (save)
                {
                    cmd[3] = (byte)(cmd[3] + 0x60);
                }
            }

            // Only writes fill the value bytes. Each type keeps the low 16 bits of an int. A value
            // of 0x1234 goes out as 12 34 over TCP and 34 12 over serial, and -1 becomes FF FF.
            if (write)
            {
                if (reg.type == "HEX")
                {
                    int i = reg.bitItemSelected;
                    if (device is TcpDevice)
                    {
                        cmd[5] = (byte)i;
                        cmd[4] = (byte)(i >> 8);
                    }
                    else
                    {
                        cmd[4] = (byte)i;
                        cmd[5] = (byte)(i >> 8);
                    }
                }
                else if (reg.type == "BIT")
                {
                    // BIT text must parse as hex, for example "00FF". Otherwise no frame is built.
                    if (int.TryParse(reg.setValue?.ToString(), System.Globalization.NumberStyles.HexNumber, null, out int pValue))
                    {
                        if (device is TcpDevice)
                        {
                            cmd[5] = (byte)pValue;
                            cmd[4] = (byte)(pValue >> 8);
                        }
                        else
                        {
                            cmd[4] = (byte)pValue;
                            cmd[5] = (byte)(pValue >> 8);
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (reg.type == "ENUM")
                {
                    // An ENUM with no chosen item gives no frame.
                    if (reg.selectedItem == null) return null;
                    int iSetENUM = reg.selectedItem.comboboxValue;

                    if (device is TcpDevice)
                    {
                        cmd[5] = (byte)iSetENUM;
                        cmd[4] = (byte)(iSetENUM >> 8);
                    }
                    else
                    {
                        cmd[4] = (byte)iSetENUM;
                        cmd[5] = (byte)(iSetENUM >> 8);
                    }
                }
                else if (string.Equals(reg.type, "DECIMAL", StringComparison.OrdinalIgnoreCase))
                {
                    // 尝试解析为double，保存小数后将数值除以系数并取整写入
                    if (double.TryParse(reg.setValue?.ToString(), out double pValueDouble))
                    {
                        // The typed physical value is divided by coef and rounded to the nearest
                        // count, so 12.34 with coef 0.01 gives 1234 even where the division lands
                        // just under it. The result keeps only 16 bits.
                        pValueDouble = pValueDouble / reg.coef;
                        int pValue = (int)Math.Round(pValueDouble);
                        if (device is TcpDevice)
                        {
                            cmd[5] = (byte)pValue;
                            cmd[4] = (byte)(pValue >> 8);
                        }
                        else
                        {
                            cmd[4] = (byte)pValue;
                            cmd[5] = (byte)(pValue >> 8);
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    // Other types need plain integer text. A decimal such as "1.5" returns null.
                    if (int.TryParse(reg.setValue?.ToString(), out int pValue))
                    {
                        if (device is TcpDevice)
                        {
                            cmd[5] = (byte)pValue;
                            cmd[4] = (byte)(pValue >> 8);
                        }
                        else
                        {
                            cmd[4] = (byte)pValue;
                            cmd[5] = (byte)(pValue >> 8);
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return Func.countCRC_16(cmd);
        }

        private void lb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Lists adapters on a pool thread, then asks each adapter for devices with a 0.5 s wait
        /// and keeps those with Type "FFC3". The loading overlay is hidden on every exit path.
        /// </summary>
        private async void btn_ScanDevice_Click(object sender, RoutedEventArgs e)
        {
            vmDevices.Clear();
            gd_Loading.Visibility = Visibility.Visible;
            List<ICaptureDevice> adapterList = null;
            //等待0.5秒轮捕获数据
            await Task.Run(() =>
            {
                try
                {
                    adapterList = adaptersService.GetAdapters();
                }
                catch (Exception)
                {
                    // This runs off the UI thread, which ShowInfo handles through its Dispatcher.
                    // adapterList then stays null and the scan ends.
                    ShowInfo(InnerStrings.InnerStringScanfailedCheckWinPcap, false);
                }
            });
            if (adapterList == null)
            {
                gd_Loading.Visibility = Visibility.Hidden;
                return;
            }
            foreach (var adapter in adapterList)
            {
                // Adapters are queried one after another, so the scan takes about half a second
                // per adapter. A null result skips that adapter.
                Devices = await deviceService.GetDevices(adapter, TimeSpan.FromSeconds(0.5));
                if (Devices == null)
                {
                    continue;
                }
                else
                {
                    foreach (var device in Devices)
                    {
                        // 这里根据实际设备类型进行过滤
                        if (device?.Type == "FFC3")
                        {
                            VMDevice dev = new VMDevice();
                            dev.device = device;
                            // The adapter is kept with the device so that the IP settings are
                            // later sent through the same interface.
                            dev.adapter = (SharpPcap.WinPcap.WinPcapDevice)adapter;
                            vmDevices.Add(dev);
                        }
                    }
                }
            }
            gd_Loading.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Sends vmMain.settingPara and vmMain.tempSetIP to the selected scanned device's MAC
        /// through the adapter it was found on. The service's Success flag and ErrorMessage choose
        /// the message.
        /// </summary>
        private async void btn_SetDeviceIP_Click(object sender, RoutedEventArgs e)
        {
            if (lv_deviceScan.SelectedItem == null)
            {
                ShowInfo(InnerStrings.InnerStringSelectDeviceFirst, false);
                return;
            }
            VMDevice device = lv_deviceScan.SelectedItem as VMDevice;
            var res = await settingsService.SendSettings(device.adapter, device.device.MAC, vmMain.settingPara, vmMain.tempSetIP);
            if (!res.Success)
            {
                ShowInfo(res.ErrorMessage, false);
                return;
            }
            else
            {
                ShowInfo(InnerStrings.InnerStringSelectUpSucess, false);
            }
        }
        #region 自动切换参数文件
        /// <summary>
        /// Chooses the parameter file by fallback: protocol plus language suffix, then the protocol
        /// alone, then "PN". For protocol "ASI" and language "CN" it tries "ASI_CN", then "ASI",
        /// then "PN". The file is reloaded only when that choice changes.
        /// </summary>
        private void loadxmlParas()
        {
            string targetFile;

            if (fileExists(protocolName + currentLanguageSuffix))
                targetFile = protocolName + currentLanguageSuffix;
            else if (fileExists(protocolName))
                targetFile = protocolName;
            else
                targetFile = "PN";
            // finalParasFileName starts empty, so the first call from Window_Loaded loads the file
            // and collects dynamicRegs.
            if (tbRegisterGroup == null || finalParasFileName == targetFile)
                return;//防止UI还没有初始化导致API报错

            //切换协议进行重新加载参数文件
            finalParasFileName = targetFile;
            // The new TabList replaces the old one, so selections and typed values from the
            // previous file are not carried over.
            registerGroup.TabList = LoadXML.loadXML(finalParasFileName);
            tbRegisterGroup.DataContext = registerGroup;


            //从当前的寄存器组中，获取需要动态刷新的寄存器
            dynamicRegs = registerGroup.TabList
            .SelectMany(a => a.registerList) // 拍平所有注册表列表
            .Where(b => b.dynamicRresolution) // 筛选出需要动态刷新的寄存器
            .ToArray();
            // The first tab is shown after each reload.
            tbRegisterGroup.SelectedIndex = 0;
        }
        /// <summary>
        /// Checks for an embedded resource named "边缘网关lite版配置工具.REGISTER." + name + ".xml". Any
        /// exception counts as not found, so loadxmlParas falls through to its next choice.
        /// </summary>
        private bool fileExists(string filePath)
        {
            try
            {
                // 构建嵌入资源名称
                string res = "边缘网关lite版配置工具.REGISTER." + filePath + ".xml";

                // 检查嵌入资源是否存在
                return Func.IsEmbeddedResourceExists(res, null);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Index 2 selects "ASI". Every other index selects "PN". The parameter file is then
        /// re-chosen for the current language.
        /// </summary>
        private void cmb_protocolSelectionChange(object sender, SelectionChangedEventArgs e)
        {
            if (vmMain.protocolIndex == 2)
            {
                protocolName = "ASI";
            }
            else
            {
                protocolName = "PN";
            }

            loadxmlParas();
        }

        #endregion
    }
}
