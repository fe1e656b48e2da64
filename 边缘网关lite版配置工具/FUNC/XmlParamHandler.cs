/*
 * Keeps a table of parameters that maps string IDs to doubles in memory, and saves it to or
 * restores it from a flat XML file of Param elements with ID and Value attributes. The Add methods
 * overwrite existing IDs, export writes the whole table, and import replaces it. Both file methods
 * write the reason for a failure to the console and return false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace 边缘网关lite版配置工具.FUNC
{
    public class XmlParamHandler
    {
        // 存储参数的字典，键为ID，值为数值
        public Dictionary<string, double> Parameters { get; private set; }

        // 构造函数
        public XmlParamHandler()
        {
            Parameters = new Dictionary<string, double>();
        }

        #region 公共方法

        /// <summary>
        /// 添加或更新参数
        /// </summary>
        public void AddParameter(string id, int value)
        {
            // Assigning through the indexer adds a new ID or replaces the existing value, so a
            // repeated ID never throws.
            Parameters[id] = value;
        }

        /// <summary>
        /// 添加或更新参数（数值类型）
        /// </summary>
        public void AddParameter(string id, double value)
        {
            Parameters[id] = value;
        }


        /// <summary>
        /// Merges the given entries, and incoming values win over existing IDs; a null dictionary
        /// throws here, because this method has no catch.
        /// </summary>
        public void AddParameters(Dictionary<string, double> parameters)
        {
            foreach (var item in parameters)
            {
                Parameters[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// 将参数导出到XML文件
        /// </summary>
        /// <param name="filePath">XML文件保存路径</param>
        /// <returns>导出成功返回true，失败返回false</returns>
        public bool ExportToXml(string filePath)
        {
            try
            {
                // 检查参数是否为空
                if (Parameters.Count == 0)
                {
                    // An empty table is refused by throwing into the catch below, so export
                    // returns false and no file is written.
                    throw new InvalidOperationException("没有可导出的参数");
                }

                // 创建XML文档根元素
                XElement root = new XElement("Parameters");

                // 添加每个参数节点
                foreach (var param in Parameters)
                {
                    // XAttribute formats the double through XmlConvert, which does not depend on
                    // culture and matches the invariant-culture parse in ImportFromXml, so values
                    // survive a save and reload.
                    root.Add(new XElement("Param",
                        new XAttribute("ID", param.Key),
                        new XAttribute("Value", param.Value)
                    ));
                }

                // 保存XML文件
                XDocument xmlDoc = new XDocument(
                    new XDeclaration("1.0", "UTF-8", "yes"),
                    root
                );

                // Any existing file at filePath is overwritten.
                xmlDoc.Save(filePath);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"导出失败：{ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 从XML文件导入参数
        /// </summary>
        /// <param name="filePath">XML文件路径</param>
        /// <returns>导入成功返回true，失败返回false</returns>
        public bool ImportFromXml(string filePath)
        {
            try
            {
                // 验证文件是否存在
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException("文件不存在", filePath);
                }

                // 清空当前参数
                Parameters.Clear();

                // 加载XML文件
                XDocument xmlDoc = XDocument.Load(filePath);

                // 获取所有参数节点
                var paramNodes = xmlDoc.Descendants("Param").ToList();

                // The table has already been cleared at this point, so a file without Param nodes,
                // like a malformed one, leaves it empty and the method returns false.
                if (!paramNodes.Any())
                {
                    throw new InvalidDataException("XML中未包含参数数据");
                }

                // 解析每个参数节点
                foreach (var node in paramNodes)
                {
                    // 获取ID属性和值属性
                    string id = node.Attribute("ID")?.Value;
                    string valueStr = node.Attribute("Value")?.Value;
                    // Param nodes are found at any depth below the root; a node missing either
                    // attribute is skipped and does not fail the import.
                    if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(valueStr))
                    {
                        Console.WriteLine("跳过无效参数节点（缺少ID或Value属性）");
                        continue;
                    }

                    // 尝试将值转换为数字
                    if (double.TryParse(valueStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value))
                    {
                        // When an ID appears more than once, the last value read is kept; the
                        // method still returns true even if every node was skipped.
                        Parameters[id] = value;
                    }
                    else
                    {
                        Console.WriteLine($"参数 {id} 的值 {valueStr} 无法转换为数值，已跳过");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"导入失败：{ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 获取指定ID的参数值
        /// </summary>
        /// <param name="id">参数ID</param>
        /// <param name="value">输出参数，存储查询到的值</param>
        /// <returns>存在返回true，不存在返回false</returns>
        public bool GetParameter(string id, out double value)
        {
            return Parameters.TryGetValue(id, out value);
        }

        /// <summary>
        /// 获取指定ID的int类型参数值（自动四舍五入）
        /// </summary>
        public bool GetIntParameter(string id, out int value)
        {
            if (Parameters.TryGetValue(id, out double doubleValue))
            {
                // Math.Round rounds halves to the nearest even number by default, so 2.5 gives 2
                // and 3.5 gives 4; a missing ID gives 0 and false.
                value = (int)Math.Round(doubleValue);
                return true;
            }
            value = 0;
            return false;
        }

        #endregion
    }
}
