/*
 * Creates, updates and prints the file-level text custom properties of SolidWorks documents
 * through an ISldWorks the caller already holds. New parts and assemblies go through saveNewDoc,
 * which writes the properties, saves under the given path and closes the document. Existing files
 * are opened silently by openDoc, which picks the document type from the extension, and are then
 * either written back with Save2 or listed. The int results are 1 for done and 0 for a failed
 * save; a failed save is reported on the console and leaves the document open.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;

namespace WelleRio.Sample
{
    partial class Program
    {
        private static int newPart(string partPath, ISldWorks swApp, Dictionary<string, string> attributes)
        {
            // 创建新的零件
            ModelDoc2 swModel = (ModelDoc2)swApp.NewPart();

            return saveNewDoc(swModel, partPath, swApp, attributes);
        }

        private static int newAssem(string partPath, ISldWorks swApp, Dictionary<string, string> attributes)
        {
            // 创建新的装配体
            ModelDoc2 swModel = (ModelDoc2)swApp.NewAssembly();

            return saveNewDoc(swModel, partPath, swApp, attributes);
        }

        /// <summary>
        /// The properties are set before SaveAs so that they are in the saved file. CloseDoc is
        /// given the new path because that is the document's name once SaveAs has succeeded.
        /// </summary>
        private static int saveNewDoc(ModelDoc2 swModel, string partPath, ISldWorks swApp, Dictionary<string, string> attributes)
        {
            setAttributes(swModel, attributes);

            if (!swModel.SaveAs(partPath))
            {
                Console.WriteLine("保存失败: " + partPath);
                return 0;
            }
            swApp.CloseDoc(partPath);

            return 1;
        }

        /// <summary>
        /// Every value is stored as text, whatever it looks like, so "3" stays a string. An empty
        /// dictionary leaves the document untouched.
        /// </summary>
        private static void setAttributes(ModelDoc2 swModel, Dictionary<string, string> attributes)
        {
            // 文件级自定义属性（配置为空）
            CustomPropertyManager swCustPropMgr = swModel.Extension.get_CustomPropertyManager("");

            foreach (KeyValuePair<string, string> entry in attributes)
            {
                // 已有则替换，没有则添加
                swCustPropMgr.Add3(entry.Key, (int)swCustomInfoType_e.swCustomInfoText, entry.Value, (int)swCustomPropertyAddOption_e.swCustomPropertyReplaceValue);
            }
        }

        private static ModelDoc2 openDoc(string partPath, ISldWorks swApp)
        {
            int errors = 0;
            int warnings = 0;

            int docType = 0;
            // 根据文件后缀确定文档类型
            switch (System.IO.Path.GetExtension(partPath).ToLower())
            {
                case ".sldprt":
                    docType = (int)swDocumentTypes_e.swDocPART;
                    break;
                case ".sldasm":
                    docType = (int)swDocumentTypes_e.swDocASSEMBLY;
                    break;
                case ".slddrw":
                    docType = (int)swDocumentTypes_e.swDocDRAWING;
                    break;
                default:
                    throw new ArgumentException("Unsupported file type");
            }

            // The errors and warnings codes are filled in by OpenDoc6 but are not examined here.
            return (ModelDoc2)swApp.OpenDoc6(partPath, docType, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);
        }

        private static int WriteAttr(string partPath, Dictionary<string, string> attributes, ISldWorks swApp)
        {
            ModelDoc2 swModel = openDoc(partPath, swApp);

            setAttributes(swModel, attributes);

            // 保存并关闭文档；保存失败时文档保持打开，属性不丢失
            if (swModel.Save2(true) != 0)
            {
                Console.WriteLine("保存失败: " + partPath);
                return 0;
            }
            swApp.CloseDoc(partPath);

            return 1;
        }

        private static int ReadAttr(string partPath, ISldWorks swApp)
        {
            ModelDoc2 swModel = openDoc(partPath, swApp);

            CustomPropertyManager swCustPropMgr = swModel.Extension.get_CustomPropertyManager("");

            // 以 属性=值 的格式输出，与 -updateattr 的参数一致
            string[] names = (string[])swCustPropMgr.GetNames();
            // GetNames gives null rather than an empty array for a document without properties, so
            // nothing is printed then.
            if (names != null)
            {
                foreach (string name in names)
                {
                    string value;
                    string resolvedValue;
                    // Only the raw value is printed; resolvedValue is discarded.
                    swCustPropMgr.Get4(name, false, out value, out resolvedValue);
                    Console.WriteLine(name + "=" + value);
                }
            }

            swApp.CloseDoc(partPath);

            // Returns 1 even when the document has no properties.
            return 1;
        }
    }
}
