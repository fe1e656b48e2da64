/*
 * Holds one device's MAC, name, type, role, IP, subnet mask and gateway as string properties. Each
 * setter stores a differing value and then calls the base class's raisePropertyChanged with that
 * property's name.
 */
using ProfinetTools.Interfaces.Commons;

namespace ProfinetTools.Interfaces.Models
{
    public class Device : NotifyPropertyChanged
    {
        private string mac;
        public string MAC
        {
            get { return mac; }
            set
            {
                // The == comparison is ordinal string equality, so assigning the same text, or
                // null twice, returns early and raises nothing.
                if (value == mac) return;
                mac = value;
                // This literal is not tied to the property by the compiler, so renaming a property
                // means changing its string here too.
                raisePropertyChanged("MAC");
            }
        }
        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (value == name) return;
                name = value;
                raisePropertyChanged("Name");
            }
        }
        private string type;
        public string Type
        {
            get { return type; }
            set
            {
                if (value == type) return;
                type = value;
                raisePropertyChanged("Type");
            }
        }
        private string role;
        public string Role
        {
            get { return role; }
            set
            {
                if (value == role) return;
                role = value;
                raisePropertyChanged("Role");
            }
        }
        private string ip;
        public string IP
        {
            get { return ip; }
            set
            {
                // Addresses are kept as plain strings with no format check, so any text, including
                // empty or null, is accepted.
                if (value == ip) return;
                ip = value;
                raisePropertyChanged("IP");
            }
        }
        private string subnetMask;
        public string SubnetMask
        {
            get { return subnetMask; }
            set
            {
                if (value == subnetMask) return;
                subnetMask = value;
                raisePropertyChanged("SubnetMask");
            }
        }
        private string gateway;
        public string Gateway
        {
            get { return gateway; }
            set
            {
                // Same early return as the other setters: a repeated gateway value causes no call
                // to raisePropertyChanged.
                if (value == gateway) return;
                gateway = value;
                raisePropertyChanged("Gateway");
            }
        }
    }
}
