/*
 * Three plain strings with no change notification, so bound views won't see later edits.
 */
namespace 边缘网关lite版配置工具.VM
{
    /// <summary>
    /// 配置文件SetItem中的一项参数
    /// </summary>
    public class VMPara
    {
        public string paraName { get; set; }
        public string paraCMD { get; set; }
        public string para { get; set; }
    }
}
