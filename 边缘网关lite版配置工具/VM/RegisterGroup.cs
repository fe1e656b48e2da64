/*
 * Groups registers under a name and exposes the groups as a collection that the parameter tab
 * control binds to.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace 边缘网关lite版配置工具.VM
{
    /// <summary>
    /// 寄存器分组列表，绑定到参数页的TabControl
    /// </summary>
    public class RegisterGroup2TabControl : BasePropertyChange
    {
        private ObservableCollection<RegisterGroup> _TabList;
        public ObservableCollection<RegisterGroup> TabList
        {
            get { return _TabList; }
            set { _TabList = value; NotifyPropertyChanged("TabList"); }
        }
    }

    /// <summary>
    /// 一个寄存器分组
    /// </summary>
    public class RegisterGroup
    {
        public string groupName { get; set; }
        /// <summary>
        /// Starts empty rather than null; because it is a plain List, later additions aren't
        /// announced to the view.
        /// </summary>
        public List<Register> registerList { get; set; } = new List<Register>();
    }
}
