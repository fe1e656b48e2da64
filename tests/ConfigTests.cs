/*
 * Exercises Config against the test assembly's own exe.config, so every test writes real settings
 * to disk and later tests can see earlier values. Each check saves through one Config call and
 * reads back through another, which reopens the file.
 */
using Xunit;
using 边缘网关lite版配置工具.FUNC;
using 边缘网关lite版配置工具.VM;

namespace LiteTests
{
    /// <summary>
    /// 程序配置文件的读写（测试中为测试程序集自己的config文件）
    /// </summary>
    public class ConfigTests
    {
        [Fact]
        public void SettingAddedThenUpdatedIsReadBack()
        {
            Config.AddUpdateAppSettings("COMSet", "USB-SERIAL CH340 (COM3)");
            Assert.Equal("USB-SERIAL CH340 (COM3)", Config.ReadSetting("COMSet"));

            // The key exists after the first call, so this takes the update branch instead of
            // adding a second entry.
            Config.AddUpdateAppSettings("COMSet", "USB-SERIAL CH340 (COM4)");
            Assert.Equal("USB-SERIAL CH340 (COM4)", Config.ReadSetting("COMSet"));
        }

        [Fact]
        public void LangFileSavedIsLoadedBack()
        {
            Config.saveConfig<LangFile>(new LangFile() { name = "EN", path = "Langs/EN.xaml" }, "LangFile");

            var loaded = new LangFile();
            Config.loadConfig<LangFile>(loaded, "LangFile");

            Assert.Equal("EN", loaded.name);
            Assert.Equal("Langs/EN.xaml", loaded.path);
        }

        [Fact]
        public void AbsentKeysReadEmptyAndLeaveLoadedValues()
        {
            Assert.Equal("", Config.ReadSetting("NoSuchSetting"));

            var lang = new LangFile() { name = "CN" };
            // No NoSuchLangFile keys exist, so loadConfig skips both properties and name keeps
            // what was set before.
            Config.loadConfig<LangFile>(lang, "NoSuchLangFile");
            Assert.Equal("CN", lang.name);
        }
    }
}
