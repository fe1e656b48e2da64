/*
 * Pairs a language name with a file path; ToString returns the name, so a list shows it.
 */
namespace 边缘网关lite版配置工具.VM
{
    /// <summary>
    /// 语言文件：名称为文件名，路径为完整路径
    /// </summary>
    public class LangFile
    {
        public string name { get; set; }
        public string path { get; set; }

        public override string ToString()
        {
            return name;
        }
    }
}
