/*
 * Holds the main window's bindable state: the device list and selection, the status and log texts,
 * connection and IP settings, and the protocol choice. Every setter raises a notification under
 * its own property name, so bindings refresh when a property is reassigned, not when an object it
 * holds changes inside.
 */
using System.Collections.Generic;
using ProfinetTools.Interfaces.Models;

namespace 边缘网关lite版配置工具.VM
{
    /// <summary>
    /// 主窗口的数据上下文
    /// </summary>
    public class VMmain : BasePropertyChange
    {
        /// <summary>
        /// Starts empty; adding to the list raises nothing, so the view refreshes only when a new
        /// list is assigned.
        /// </summary>
        private List<DeviceBase> _devList = new List<DeviceBase>();
        public List<DeviceBase> devList
        {
            get { return _devList; }
            set { _devList = value; NotifyPropertyChanged("devList"); }
        }

        private DeviceBase _selectedDev;
        /// <summary>
        /// Null until a device is chosen.
        /// </summary>
        public DeviceBase selectedDev
        {
            get { return _selectedDev; }
            set { _selectedDev = value; NotifyPropertyChanged("selectedDev"); }
        }

        private string _statue;
        public string statue
        {
            get { return _statue; }
            set { _statue = value; NotifyPropertyChanged("statue"); }
        }

        private string _version;
        public string version
        {
            get { return _version; }
            set { _version = value; NotifyPropertyChanged("version"); }
        }

        private string _power;
        public string power
        {
            get { return _power; }
            set { _power = value; NotifyPropertyChanged("power"); }
        }

        private string _log;
        public string log
        {
            get { return _log; }
            set { _log = value; NotifyPropertyChanged("log"); }
        }

        // 连接TCP时校验的IP，初始为空字符串
        private string _connectIP = "";
        public string connectIP
        {
            get { return _connectIP; }
            set { _connectIP = value; NotifyPropertyChanged("connectIP"); }
        }

        // 要设置给PROFINET设备的新IP
        private string _tempSetIP = "";
        /// <summary>
        /// Starts empty, like connectIP, so a check of the text sees a string rather than null.
        /// </summary>
        public string tempSetIP
        {
            get { return _tempSetIP; }
            set { _tempSetIP = value; NotifyPropertyChanged("tempSetIP"); }
        }

        private int _protocolIndex;
        public int protocolIndex
        {
            get { return _protocolIndex; }
            set { _protocolIndex = value; NotifyPropertyChanged("protocolIndex"); }
        }

        private bool _savePara;
        public bool savePara
        {
            get { return _savePara; }
            set { _savePara = value; NotifyPropertyChanged("savePara"); }
        }

        // 设置IP时一同下发的子网掩码和网关
        private Device _settingPara = new Device() { SubnetMask = "255.255.255.0", Gateway = "0.0.0.0" };
        /// <summary>
        /// Each VMmain gets its own Device with these defaults; editing that Device's fields raises
        /// no notification from VMmain.
        /// </summary>
        public Device settingPara
        {
            get { return _settingPara; }
            set { _settingPara = value; NotifyPropertyChanged("settingPara"); }
        }
    }
}
