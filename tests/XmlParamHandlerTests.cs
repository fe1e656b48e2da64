/*
 * Tests XmlParamHandler's export and import against a temporary file. The file's name is a fresh
 * Guid for each test, and Dispose deletes it even when no file was created.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;
using 边缘网关lite版配置工具.FUNC;

namespace LiteTests
{
    /// <summary>
    /// 参数导出、导入
    /// </summary>
    public class XmlParamHandlerTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void ExportThenImportGivesBackIdsAndValues()
        {
            // 小数点为逗号的区域性下也要原样读回
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE, 50.25 formats as 50,25, so a culture-bound writer or reader would break
            // the round trip; finally restores the old culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var export = new XmlParamHandler();
                export.AddParameter("P0-00", 2);
                export.AddParameter("P0-03", 50.25);

                Assert.True(export.ExportToXml(path));
                var import = new XmlParamHandler();
                Assert.True(import.ImportFromXml(path));

                Assert.Equal(export.Parameters, import.Parameters);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ImportOfMissingFileFailsAndKeepsCurrentSet()
        {
            var handler = new XmlParamHandler();
            handler.AddParameter("P0-04", 20);

            // Nothing was written to the path, so the import fails and the earlier parameter must
            // survive.
            Assert.False(handler.ImportFromXml(path));

            Assert.True(handler.GetIntParameter("P0-04", out int value));
            Assert.Equal(20, value);
        }

        [Fact]
        public void ExportOfEmptySetFailsAndWritesNoFile()
        {
            // With no parameters, the export reports failure and creates no file.
            Assert.False(new XmlParamHandler().ExportToXml(path));

            Assert.False(File.Exists(path));
        }
    }
}
