/*
 * Checks the stateless helpers in Func: CRC framing, hex parsing and embedded resource lookup,
 * none of which need a device or a configuration file.
 */
using Xunit;
using 边缘网关lite版配置工具.FUNC;

namespace LiteTests
{
    /// <summary>
    /// 每次收发所依赖的帧处理，以及fileExists查找参数文件的方式
    /// </summary>
    public class FuncTests
    {
        [Fact]
        public void CountCRC16AppendsModbusCrcLowByteFirst()
        {
            byte[] frame = Func.countCRC_16(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01 });

            // Six input bytes come back as eight: the unchanged input followed by the CRC's low
            // byte, then its high byte.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0x84, 0x0A }, frame);
        }

        [Fact]
        public void StringToHexReadsRegisterAddressesAndRejectsOtherText()
        {
            Assert.Equal(new byte[] { 0x70, 0x02 }, Func.StringToHex("7002"));
            Assert.Equal(new byte[] { 0x00, 0x09 }, Func.StringToHex("00 09"));
            Assert.Null(Func.StringToHex("P0-09"));
            // Rejected because three digits can't form whole byte pairs.
            Assert.Null(Func.StringToHex("700"));
        }

        [Fact]
        public void EmbeddedRegisterFileIsFoundAndMissingLanguageFileIsNot()
        {
            // fileExists的资源名："边缘网关lite版配置工具.REGISTER." + 文件名 + ".xml"
            Assert.True(Func.IsEmbeddedResourceExists("边缘网关lite版配置工具.REGISTER.PN.xml", null));
            // A null assembly makes the lookup search the assembly that contains Func, not this
            // test assembly.
            Assert.False(Func.IsEmbeddedResourceExists("边缘网关lite版配置工具.REGISTER.PN_EN.xml", null));
        }
    }
}
