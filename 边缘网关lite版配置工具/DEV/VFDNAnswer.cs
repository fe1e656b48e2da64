namespace 边缘网关lite版配置工具
{
    /// <summary>
    /// 变频器应答中的16位数值
    /// </summary>
    public class VFDNAnswer
    {
        public int data { get; set; }
    }
}
