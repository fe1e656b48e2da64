/*
 * Reads a register description embedded in the assembly and turns it into groups of Register
 * objects. The XML has a Root element whose child elements are groups named by GpName, each
 * holding register elements. The type attribute of each register decides how its options, default
 * value and range strings are built. If the resource is absent the method returns null, and any
 * exception is shown in a message box before it also returns null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using 边缘网关lite版配置工具.VM;

namespace 边缘网关lite版配置工具.FUNC
{
    public class LoadXML
    {
        /// <summary>
        /// Captures the leading digits of an option such as "3:Stop" or "3：Stop"; the lookahead
        /// accepts an ASCII colon, a full-width colon or '|', and keeps that character out of the
        /// match.
        /// </summary>
        static Regex regex =new Regex(@"^\d+(?=[:|：])");
        public static ObservableCollection<RegisterGroup> loadXML(string path)
        {
            try
            {
                var collection = new ObservableCollection<RegisterGroup>();

                var xmlDoc = new XmlDocument();

                var assembly = Assembly.GetExecutingAssembly();
                // The path argument is only the base name, so "Demo" looks up
                // 边缘网关lite版配置工具.REGISTER.Demo.xml.
                string resourceName = $"边缘网关lite版配置工具.REGISTER.{path}.xml";

                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream != null)
                    {
                        xmlDoc.Load(stream);
                    }
                }
          

                // A missing resource leaves the document unloaded, so DocumentElement stays null
                // and the method returns null rather than an empty collection.
                if (xmlDoc.DocumentElement == null)
                    return null;

                // If no element named Root is found, root is null and the next line throws, which
                // ends in the catch below.
                var root = xmlDoc.SelectSingleNode("Root");
                var groupList = root.ChildNodes;
                foreach (XmlNode item in groupList)
                {
                    var group = new RegisterGroup();

                    // Every child of Root and of each group is cast to XmlElement, so a comment or
                    // text node there throws and stops the whole load.
                    var groupElement = (XmlElement)item;

                    group.groupName = groupElement.GetAttribute("GpName");

                    var registerList = groupElement.ChildNodes;

                    foreach (var registerItem in registerList)
                    {

                        var registerElement = (XmlElement)registerItem;
                        var singleRegister = new Register();
                        singleRegister.code = registerElement.GetAttribute("code");
                        singleRegister.name = registerElement.GetAttribute("name");
                        singleRegister.ramAddr = registerElement.GetAttribute("addr");

                        var canWrite = registerElement.GetAttribute("canWrite");
                        // GetAttribute returns an empty string for a missing attribute, so an
                        // absent or unparsable flag becomes false; bool.TryParse accepts "true" in
                        // any letter case.
                        bool.TryParse(canWrite, out bool write);
                        singleRegister.canWrite = write;

                        var readonlyAttr = registerElement.GetAttribute("isReadonly");
                        bool.TryParse(readonlyAttr, out bool isReadonly);
                        singleRegister.isReadonly = isReadonly;

                        var dynamicAttr = registerElement.GetAttribute("dynamicRresolution");
                        bool.TryParse(dynamicAttr, out bool isDynamic);
                        singleRegister.dynamicRresolution = isDynamic;

                        singleRegister.type = registerElement.GetAttribute("type");

                        // Type names are compared case-sensitively here, while DECIMAL further
                        // down is matched ignoring case.
                        if (singleRegister.type == "HEX")
                        {
                            var combList = registerElement.GetAttribute("combRange");
                            // Without a combRange, a HEX register gets neither bit items nor a
                            // default value.
                            if (combList != "")
                            {
                                var options = combList.Split(';');
                                List<BitListItem> bitListItems = new List<BitListItem>();
                                foreach (var option in options)
                                {
                                    // Each option becomes one BitListItem in the order given;
                                    // empty entries produced by a doubled ';' are kept as blank
                                    // names.
                                    bitListItems.Add(new BitListItem() { bitName = option });
                                }
                                singleRegister.bitListItems = bitListItems.ToArray();
                                var defaultValue = registerElement.GetAttribute("defaultValue");
                                if (int.TryParse(defaultValue, out int def))
                                {
                                    // The default is written as at least two uppercase hex digits
                                    // followed by H, so 10 becomes "0AH" and 300 becomes "12CH".
                                    singleRegister.defaultValue = def.ToString("X2") + "H";
                                }

                            }
                        }
                        else if(singleRegister.type == "BIT")
                        {
                            var defaultValue = registerElement.GetAttribute("defaultValue");
                            singleRegister.defaultValue = defaultValue;
                        }
                        else if (singleRegister.type == "ENUM")
                        {
                            var combList = registerElement.GetAttribute("combRange");
                            if (combList != "")
                            {
                                var options = combList.Split(';');
                                List<RegisterComboboxItem> items = new List<RegisterComboboxItem>();
                                foreach (var option in options)
                                {
                                    RegisterComboboxItem comboboxItem = new RegisterComboboxItem();
                                    comboboxItem.comboboxName = option;
                                    var match = regex.Match(option);
                                    // Options without a numeric prefix are left out of the combo
                                    // box; "5：Auto" gets the value 5 and keeps the full text as
                                    // its name.
                                    if (match.Success && int.TryParse(match.Value, out int value))
                                    {
                                        comboboxItem.comboboxValue = value;
                                        items.Add(comboboxItem);
                                    }
                                }
                                singleRegister.comboboxItems = items.ToArray();
                                var defaultValue = registerElement.GetAttribute("defaultValue");
                                if (double.TryParse(defaultValue, out double def))
                                {
                                    // The parsed default is compared with the item values, so "2"
                                    // selects the item whose prefix is 2; if no item matches,
                                    // defaultValue is null.
                                    singleRegister.defaultValue = singleRegister.comboboxItems.FirstOrDefault(a => a.comboboxValue == def)?.comboboxName;
                                }

                            }
                        }
                        else
                        {
                            singleRegister.unit = registerElement.GetAttribute("unit");
                            if(string.Equals(singleRegister.type , "DECIMAL", StringComparison.OrdinalIgnoreCase))
                            {
                                var coef = registerElement.GetAttribute("coef");
                                // Only DECIMAL registers read coef, and it is parsed with the
                                // invariant culture so "0.1" works under any system locale; all
                                // other types here get a coefficient of 1.
                                if (double.TryParse(coef, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value))
                                {
                                    singleRegister.coef = value;
                                }
                            }
                            else
                            {
                                singleRegister.coef = 1;
                            }
                            var min = registerElement.GetAttribute("rangeMin");
                            // The range bounds and the default are checked as numbers under the
                            // current culture. A number gets the unit appended, so rangeMin "0"
                            // with unit "V" becomes "0V", while text or an empty attribute is kept
                            // as written.
                            if (double.TryParse(min, out var minValue))
                            {
                                singleRegister.min = min + singleRegister.unit;
                            }
                            else
                            {
                                singleRegister.min = min;
                            }
                            var max = registerElement.GetAttribute("rangeMax");
                            if (double.TryParse(max, out var maxValue))
                            {
                                singleRegister.max = max + singleRegister.unit;
                            }
                            else
                            {
                                singleRegister.max = max;
                            }
                            var defaultValue = registerElement.GetAttribute("defaultValue");
                            if (double.TryParse(defaultValue, out var defValue))
                            {
                                singleRegister.defaultValue = defaultValue + singleRegister.unit;
                            }
                            else
                            {
                                singleRegister.defaultValue = defaultValue;
                            }
                        }
                        group.registerList.Add(singleRegister);
                    }
                    collection.Add(group);
                }
                return collection;
            }
            catch(Exception ex)
            {
                // Errors reach the user only through this message box, and callers get null, so
                // they must check for it.
                MessageBox.Show(ex.Message);
            }
            return null;
        }
    }
}
