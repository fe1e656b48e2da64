/*
 * Describes one register for the parameter pages. The definition properties are plain values,
 * while the selection and the read and set values raise change notifications for the bound view.
 * Combo box and bit list items hang off the register as arrays.
 */
namespace 边缘网关lite版配置工具.VM
{
    /// <summary>
    /// 一个寄存器的定义（来自参数文件）和界面上的读写值
    /// </summary>
    public class Register : BasePropertyChange
    {
        /// <summary>
        /// These definition properties announce nothing when changed, so a bound view won't show
        /// later changes to them.
        /// </summary>
        public string code { get; set; }
        public string name { get; set; }
        public string ramAddr { get; set; }
        public string type { get; set; }
        public string unit { get; set; }
        public string defaultValue { get; set; }
        public string min { get; set; }
        public string max { get; set; }
        public bool canWrite { get; set; }
        public bool isReadonly { get; set; }
        public bool dynamicRresolution { get; set; }
        /// <summary>
        /// Starts at 1 rather than 0 when not assigned.
        /// </summary>
        public double coef { get; set; } = 1;
        public BitListItem[] bitListItems { get; set; }
        /// <summary>
        /// Both arrays stay null unless assigned.
        /// </summary>
        public RegisterComboboxItem[] comboboxItems { get; set; }

        private bool _selected;
        public bool selected
        {
            get { return _selected; }
            // The notified name must equal the property name, or bindings won't refresh.
            set { _selected = value; NotifyPropertyChanged("selected"); }
        }

        private string _currentValue;
        public string currentValue
        {
            get { return _currentValue; }
            set { _currentValue = value; NotifyPropertyChanged("currentValue"); }
        }

        private object _setValue;
        public object setValue
        {
            get { return _setValue; }
            set { _setValue = value; NotifyPropertyChanged("setValue"); }
        }

        private int _bitItemSelected;
        public int bitItemSelected
        {
            get { return _bitItemSelected; }
            set { _bitItemSelected = value; NotifyPropertyChanged("bitItemSelected"); }
        }

        private RegisterComboboxItem _selectedItem;
        public RegisterComboboxItem selectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value; NotifyPropertyChanged("selectedItem"); }
        }
    }

    public class BitListItem
    {
        public string bitName { get; set; }
    }

    public class RegisterComboboxItem
    {
        public string comboboxName { get; set; }
        public int comboboxValue { get; set; }
    }
}
