/*
 * Stores settings in the program's own exe.config appSettings and reopens the file on each call,
 * so reads see what the last save wrote. saveConfig and loadConfig map an object's public string
 * properties to keys named name.property, so a LangFile saved under LangFile uses the keys
 * LangFile.name and LangFile.path.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;

namespace 边缘网关lite版配置工具.FUNC
{
    /// <summary>
    /// 读写程序自身的配置文件（exe.config）的appSettings
    /// </summary>
    public static class Config
    {
        private static Configuration open()
        {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }

        /// <summary>
        /// 读取配置，不存在时返回""
        /// </summary>
        public static string ReadSetting(string key)
        {
            return open().AppSettings.Settings[key]?.Value ?? "";
        }

        /// <summary>
        /// 添加或更新配置，并立即保存
        /// </summary>
        public static void AddUpdateAppSettings(string key, string value)
        {
            var configFile = open();
            var settings = configFile.AppSettings.Settings;
            if (settings[key] == null)
            {
                // A null value is stored as an empty string in both branches.
                settings.Add(key, value ?? "");
            }
            else
            {
                settings[key].Value = value ?? "";
            }
            // The file is saved once per key, so saveConfig saves once per property.
            configFile.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// 把对象的每个公共字符串属性保存为"name.属性名"
        /// </summary>
        public static void saveConfig<T>(T obj, string name)
        {
            foreach (var property in typeof(T).GetProperties().Where(a => a.PropertyType == typeof(string)))
            {
                AddUpdateAppSettings(name + "." + property.Name, (string)property.GetValue(obj));
            }
        }

        /// <summary>
        /// 从"name.属性名"读取对象的公共字符串属性，只填写存在的配置
        /// </summary>
        public static void loadConfig<T>(T obj, string name)
        {
            var settings = open().AppSettings.Settings;
            // Unlike saveConfig, this skips properties without a setter; a missing key leaves its
            // property as it was.
            foreach (var property in typeof(T).GetProperties().Where(a => a.PropertyType == typeof(string) && a.CanWrite))
            {
                var setting = settings[name + "." + property.Name];
                if (setting != null)
                {
                    property.SetValue(obj, setting.Value);
                }
            }
        }

        /// <summary>
        /// 读取配置节SetItem（参数名->参数命令），没有该节时返回null
        /// </summary>
        public static Dictionary<string, string> ReadSetItem()
        {
            // Read through ConfigurationManager.GetSection rather than open(); a SetItem section
            // of another kind also yields null through the as cast.
            var section = ConfigurationManager.GetSection("SetItem") as NameValueCollection;
            return section?.AllKeys.ToDictionary(a => a, a => section[a]);
        }
    }
}
