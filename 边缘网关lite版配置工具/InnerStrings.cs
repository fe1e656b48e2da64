/*
 * Keeps message texts in public static fields whose initial Chinese values stay in use until a
 * language switch replaces them, so code should read a field at the moment it shows a message
 * rather than copy the text early.
 */
namespace 边缘网关lite版配置工具
{
    /// <summary>
    /// 程序内使用的提示文字，切换语言时由MainWindow.findAllResource按字段名从语言资源中赋值
    /// </summary>
    public static class InnerStrings
    {
        /// <summary>
        /// The fields stay writable and their names must match the language resource keys, since
        /// values are assigned by name; a renamed field keeps its default.
        /// </summary>
        public static string InnerStringCommunicationError = "通讯异常";
        public static string InnerStringCommunicationFault = "通讯故障";
        public static string InnerStringConnectFailed = "连接失败";
        public static string InnerStringDataError = "数据错误";
        public static string InnerStringErrorReading = "读取出错";
        public static string InnerStringErrorWriting = "写入出错";
        public static string InnerStringExportFailed = "导出失败";
        public static string InnerStringExportSuccess = "导出成功";
        public static string InnerStringImportSuccess = "导入成功";
        public static string InnerStringInputWriteIP = "请输入正确的IP地址";
        public static string InnerStringNoConnect = "设备未连接";
        public static string InnerStringNoParametersForExport = "没有可导出的参数";
        public static string InnerStringNoParasToImport = "没有可导入的参数";
        public static string InnerStringNotConnect = "未连接";
        public static string InnerStringReadFault = "读取失败";
        public static string InnerStringReadFinish = "读取完成";
        public static string InnerStringScanfailedCheckWinPcap = "扫描失败，请检查是否安装WinPcap";
        public static string InnerStringSelectDeviceFirst = "请先选择设备";
        public static string InnerStringSelectUpSucess = "设置成功";
        public static string InnerStringSetFaultCheckRemote = "设置失败，请检查远程设备";
        public static string InnerStringSetFinish = "写入完成";
        public static string InnerStringStateNormal = "状态正常";
        /// <summary>
        /// Worded as a question for a confirmation prompt before switching to TCP.
        /// </summary>
        public static string InnerStringWarnning = "将切换TCP连接，是否继续？";
        public static string InnerStringWriteDataError = "写入数据错误";
        public static string InnerStringXMLFault = "参数文件错误";
    }
}
