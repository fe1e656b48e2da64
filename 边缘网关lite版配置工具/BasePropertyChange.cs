/*
 * Base for bindable objects: NotifyPropertyChanged raises PropertyChanged for one property name,
 * and refresh re-announces every public property so bound views reread them all.
 */
using System;
using System.ComponentModel;

namespace 边缘网关lite版配置工具
{
    public class BasePropertyChange : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public void refresh()
        {
            // GetType returns the runtime type, so properties declared by subclasses are included.
            foreach (var pro in this.GetType().GetProperties())
            {
                this.NotifyPropertyChanged(pro.Name);
            }
        }
    }
}
