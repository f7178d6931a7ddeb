/*
 * Connects to a running SolidWorks session over COM, tries to load an add-in from a folder read
 * from the per-user registry, and then runs one command chosen by the first command-line argument.
 * The commands cover PDF and STEP export, inserting components into an assembly, attribute writing
 * and reading, and file renaming. Every command uses the same ISldWorks object, and key=value
 * arguments are collected into a dictionary before the command runs. StartSwApp and
 * GetSwAppFromProcess can instead launch the executable and find its instance in the COM Running
 * Object Table by process id.
 */
using Microsoft.Win32;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace WelleRio.Sample
{
    partial class Program
    {

        /// <summary>
        /// Native bind-context factory from ole32. GetSwAppFromProcess needs the bind context to
        /// reach the Running Object Table. The reserved argument must be 0.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int CreateBindCtx(uint reserved, out IBindCtx ppbc);



        /// <summary>
        /// Returns null only when no instance is running, and Main treats that as "not started".
        /// Loading the add-in is best effort: the catch below swallows any registry or LoadAddIn
        /// exception, so a connected app is still returned.
        /// </summary>
        static SldWorks ConnectToSW()
        {

            SldWorks app = null;

            // 尝试连接到正在运行的 SolidWorks 实例
            // 这就像是询问系统：“我要找的那个 SolidWorks.Application 小助手在哪里？”
            try
            {
                // GetActiveObject looks up the ProgID in the Running Object Table and throws when
                // no instance is registered, which the catch turns into a null result.
                app = (SldWorks)Marshal.GetActiveObject("SldWorks.Application");
            }
            catch (Exception)
            {
                // 没有正在运行的实例，交给 Main 提示
                return null;
            }

            try
            {
                // This key is under HKEY_CURRENT_USER, so a missing key quietly skips the add-in
                // load for this user.
                string regPath = @"SOFTWARE\BRANENIX\BraneNix-DesignFusion";

                using (var key = Registry.CurrentUser.OpenSubKey(regPath))
                {
                    if (key != null)
                    {
                        Object installDirValue = key.GetValue("installDir");

                        // A value of another registry type, such as a DWORD, counts as absent and
                        // takes the else branch.
                        if (installDirValue != null && installDirValue is string)
                        {
                            string installDir = (string)installDirValue;

                            Console.WriteLine("installDir: " + installDir);

                            // Every backslash in installDir is doubled, and the verbatim literal
                            // adds its own doubled separators. No separator is inserted between
                            // the two parts, so installDir must end with one. Example: "C:\Tools\"
                            // becomes "C:\\Tools\\lib\\SolidWorks_ADDIN\\…dll".
                            string pdmAddinPath1 = installDir.Replace("\\", "\\\\") + @"lib\\SolidWorks_ADDIN\\PLMDesignFusion.dll";

                            Console.WriteLine("pdmAddinPath1: " + pdmAddinPath1);



                            // The LoadAddIn result is not checked, so a failed load still lets the
                            // connection proceed.
                            app.LoadAddIn(pdmAddinPath1);



                        }
                        else
                        {
                            Console.WriteLine("注册表中没有找到 installDir 键.");
                        }

                        // 关闭注册表项
                        key.Close();
                    }
                }
            }
            catch (Exception)
            {
            }

            return app;
        }

        /// <summary>
        /// The extension is checked before anything is activated, so an unsupported name throws
        /// without touching SolidWorks. The assembly is re-activated by its title so that
        /// AddComponent5 targets it even after NewPart or NewAssembly has made another document
        /// active. The component is placed at the origin, and its own document is then closed. The
        /// method always returns 1.
        /// </summary>
        private static int insertExistComponent(ModelDoc2 swModel, string name,String AssemblyTitle, AssemblyDoc swAssemblyDoc, ISldWorks swApp, Dictionary<string, string> attributes,string flag)
        {
            //激活当前装配体文件
            int Errors = 0;
            // 确保 swAssemblyDoc 对应的 ModelDoc2 是 active doc
            string fileExt = System.IO.Path.GetExtension(name).ToLower();
            // The comparison is case-insensitive because of ToLower, so "A.SLDPRT" and "a.sldprt"
            // both pass. Drawings pass this check too.
            if (fileExt != ".sldprt" && fileExt != ".sldasm" && fileExt != ".slddrw")
            {
                throw new ArgumentException("Unsupported file type");
            }
            // Activation is by window title, not path. The swModel assigned here is a local copy
            // of the parameter, so the caller does not see it.
            swModel = (ModelDoc2)swApp.ActivateDoc3(AssemblyTitle, true, 0, ref Errors);

            // 使用AddComponent5方法添加组件
            swAssemblyDoc.AddComponent5(name, 0, "", false, "", 0, 0, 0);


            // Closes the separately opened component document by name. The assembly stays open for
            // the next insertion.
            swApp.CloseDoc(name);

            return 1;
        }


        /// <summary>
        /// Creates an empty assembly, titles it, saves it as name plus ".SLDASM", and inserts the
        /// saved file. Example: "测试装配体" becomes "测试装配体.SLDASM". The title and file name must match
        /// the name passed to insertExistComponent.
        /// </summary>
        private static int insertNewAssemComponent(ModelDoc2 swModel, string name, String AssemblyTitle, AssemblyDoc swAssemblyDoc, ISldWorks swApp, Dictionary<string, string> attributes)
        {
            // 创建新的装配体
            ModelDoc2 Newassem = (ModelDoc2)swApp.NewAssembly();

            // The title is set before SaveAs so the new window is labelled with the intended name.
            Newassem.SetTitle2(name);
            string assemName = name + ".SLDASM";
            Newassem.SaveAs(assemName);
            insertExistComponent(swModel, assemName, AssemblyTitle, swAssemblyDoc, swApp, attributes, "1");

            return 1;
        }

        /// <summary>
        /// Mirrors insertNewAssemComponent for parts. Example: "测试零部件" is saved as "测试零部件.SLDPRT"
        /// and then inserted.
        /// </summary>
        private static int insertNewPartComponent(ModelDoc2 swModel, string name,String AssemblyTitle,AssemblyDoc swAssemblyDoc,ISldWorks swApp, Dictionary<string, string> attributes)
        {
            // 创建新的零件
            ModelDoc2 Newpart = (ModelDoc2)swApp.NewPart();

            Newpart.SetTitle2(name);
            string partName = name + ".SLDPRT";
            Newpart.SaveAs(partName);
            insertExistComponent(swModel, partName, AssemblyTitle, swAssemblyDoc, swApp, attributes,"1");

            return 1;
        }

        /// <summary>
        /// Opens the assembly silently, then inserts four components in a fixed order: an existing
        /// part, a new part, a new assembly, and another existing part. It returns 0 only when the
        /// final save fails, and Main then exits without printing "success".
        /// </summary>
        private static int openPart(string assemPath, ISldWorks swApp, Dictionary<string, string> attributes)
        {
            int errors = 0;
            int warnings = 0;

            // Makes the SolidWorks window visible before the assembly is opened.
            swApp.Visible = true;

            // The errors and warnings values filled in by OpenDoc6 are not examined. Everything
            // after this line assumes the path is an assembly.
            ModelDoc2 swModel = (ModelDoc2)swApp.OpenDoc6(assemPath, (int)swDocumentTypes_e.swDocASSEMBLY,
                (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);

            // 强制获取Assembly接口（确保正确类型）
            AssemblyDoc swAssemblyDoc = (AssemblyDoc)swModel;


            // The title is captured once and reused, so every insertion re-activates this same
            // assembly by title.
            String AssemblyTitle = swModel.GetTitle();

            insertExistComponent(swModel, "123.SLDPRT", AssemblyTitle, swAssemblyDoc, swApp, attributes,"0");

            insertNewPartComponent(swModel, "测试零部件", AssemblyTitle, swAssemblyDoc, swApp, attributes);

            insertNewAssemComponent(swModel, "测试装配体", AssemblyTitle, swAssemblyDoc, swApp, attributes);

            insertExistComponent(swModel, "后连接件-1111.SLDPRT", AssemblyTitle, swAssemblyDoc, swApp, attributes,"0");

            // 保存装配体文件
            if (swModel.Save2(true) != 0)
            {
                // Save2(true) saves silently and returns 0 on success, so any nonzero code is
                // reported as a failure.
                Console.WriteLine("保存失败: " + assemPath);
                return 0;
            }


            return 1;
        }

        /// <summary>
        /// Hands the work to SolidWorksMacro.PackAndGo. The output folder is the input file's own
        /// directory, so files stay where they are. Example: "D:\p\a.SLDASM" uses the folder
        /// "D:\p".
        /// </summary>
        private static void renameFiles(string path, ISldWorks swApp, Dictionary<string, string> attributes) {
            SolidWorksMacro macro = new SolidWorksMacro();
            macro.PackAndGo(swApp, path, System.IO.Path.GetDirectoryName(path), true, attributes, "", "", false);

            return;
        }

        /// <summary>
        /// Main's "-readaddress" option reaches this method, which calls
        /// SolidWorksMacro.renameFiles. The "-rename" option uses the local renameFiles above,
        /// which goes through PackAndGo instead.
        /// </summary>
        private static void renameAddress(string path, ISldWorks swApp, Dictionary<string, string> attributes)
        {
            SolidWorksMacro macro = new SolidWorksMacro();

            macro.renameFiles(path, swApp, attributes);
        }

        /// <summary>
        /// Maps the file extension to a SolidWorks document type, opens the file, and exports a
        /// STEP file next to it. Example: "D:\m\a.sldprt" produces "D:\m\a.STEP". SaveAs3 chooses
        /// the export format from the ".STEP" extension.
        /// </summary>
        private static int transformSmallStep(string transfermPath,ISldWorks swApp) {
            string outputPath = null;

            int errors = 0;
            int warnings = 0;

            int docType = 0;
            string ext = System.IO.Path.GetExtension(transfermPath).ToLower();
            // 根据文件后缀确定文档类型
            switch (ext)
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
                    // Main does not catch this exception, so an unsupported path stops the
                    // remaining files in the loop.
                    throw new ArgumentException("Unsupported file type");
            }

            ModelDoc2 swModel = (ModelDoc2)swApp.OpenDoc6(transfermPath, docType, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);

            // Activates the opened file so it is the active document for the export.
            swApp.ActivateDoc(transfermPath);

            // 构建要导出的文件路径
            outputPath = System.IO.Path.ChangeExtension(transfermPath, ".STEP");

            swModel.SaveAs3(outputPath, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent);

            // 关闭文档
            swApp.CloseDoc(transfermPath);
            // Closing all documents means the next file in Main's loop starts with nothing open.
            swApp.CloseAllDocuments(true);
            return 1;
        }

        /// <summary>
        /// Exports in two stages. The input is opened as an assembly and saved as a part beside it,
        /// then that part is reopened and exported to STEP. Example: "D:\m\box.SLDASM" produces
        /// "D:\m\box.SLDPRT" and then "D:\m\box.STEP".
        /// </summary>
        private static int transformStep(string transfermPath, ISldWorks swApp) {
            string outputPath = null;
            string stepPath = null;
            int errors = 0;
            int warnings = 0;
            // 构建要导出的文件路径
            outputPath = System.IO.Path.ChangeExtension(transfermPath, ".SLDPRT");

            ModelDoc2 swModel = (ModelDoc2)swApp.OpenDoc6(transfermPath, (int)swDocumentTypes_e.swDocASSEMBLY, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);
            // This preference is set on the application, not on the document, before the assembly
            // is saved as a part.
            swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swFeatureTreeNumFeaturesShownPerLevel, 3);
            swApp.ActivateDoc(transfermPath);
            swModel.SaveAs3(outputPath, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent);
            swModel.Save2(true);
            // Closes the source by its original path before the derived part file is opened.
            swApp.CloseDoc(transfermPath);

            // The derived file is opened with the part document type, matching the ".SLDPRT"
            // extension given to SaveAs3 above.
            ModelDoc2 swNewModel = (ModelDoc2)swApp.OpenDoc6(outputPath, (int)swDocumentTypes_e.swDocPART, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);

            swApp.ActivateDoc(outputPath);
            // 构建要导出的文件路径
            stepPath = System.IO.Path.ChangeExtension(transfermPath, ".STEP");

            // The STEP name comes from the original input path. It shares its base name and folder
            // with the part file.
            swNewModel.SaveAs3(stepPath, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent);
            swApp.CloseDoc(outputPath);
            //关闭所有文档
            swApp.CloseAllDocuments(true);


            return 1;
        }

        /// <summary>
        /// Opens a drawing silently, saves it, builds PDF export options that list every sheet, and
        /// writes a ".pdf" file beside the drawing. Example: "D:\d\x.SLDDRW" produces "D:\d\x.pdf".
        /// </summary>
        private static int transformPdf(string transfermPath, ISldWorks swApp) {
            ExportPdfData exportData = default;
            ModelDocExtension extension = default;
            DrawingDoc swDrawing = default;
            Sheet swSheet;
            string PDFpath = null;
            //错误信息及警告信息
            int errors = 0;
            int warnings = 0;
            
            string[] sheetNames;


            //定义-参数（转换后路径）
            PDFpath = System.IO.Path.ChangeExtension(transfermPath, ".pdf");

            //可视化窗口
            swApp.Visible = true;

            ModelDoc2 swModel = (ModelDoc2)swApp.OpenDoc6(transfermPath, (int)swDocumentTypes_e.swDocDRAWING,
                (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);
            // The drawing is saved before export, so its file on disk matches what goes into the
            // PDF.
            swModel.Save();
            //创建PDF文件
            extension = (ModelDocExtension)swModel.Extension;


            // Returns the application's PDF export-options object, which is filled with sheets
            // below and passed to SaveAs.
            exportData = (ExportPdfData)swApp.GetExportFileData((int)swExportDataFileType_e.swExportPdfData);

            //全图纸导出所有图纸
            swDrawing = (DrawingDoc)swModel;

            // The sheet names come back as a COM array and are cast to string[]. Their order sets
            // the page order.
            sheetNames = (string[])swDrawing.GetSheetNames();

            int sheetCount = sheetNames.Length;

            int i = 0;
            // The array needs one slot per sheet. DispatchWrapper makes each element marshal as
            // IDispatch, which SetSheets expects.
            DispatchWrapper[] sheets = new DispatchWrapper[sheetCount];
            for (i = 0; i < sheetCount; i++)
            {

                // GetCurrentSheet only returns the active sheet, so each sheet is activated in
                // turn. When the loop ends, the last sheet is the active one.
                swDrawing.ActivateSheet(sheetNames[i]);
                swSheet = (Sheet)swDrawing.GetCurrentSheet();
                sheets[i] = new DispatchWrapper(swSheet);
            }

            // Passing every sheet with the "specified sheets" mode exports the whole drawing.
            exportData.SetSheets((int)swExportDataSheets_e.swExportData_ExportSpecifiedSheets, sheets);

            // The ".pdf" extension, together with the export data, makes this SaveAs produce a
            // PDF.
            extension.SaveAs(PDFpath, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent, exportData, ref errors, ref warnings);

            //关闭该draw文档
            swApp.QuitDoc(transfermPath);
            return 1;
        }

        /// <summary>
        /// Expects an option in args[0], a path in args[1] and, for some options, key=value pairs
        /// after that. Every outcome is reported as console text only. "success" is printed only
        /// when a branch runs to the end.
        /// </summary>
        private static void Main(string[] args)
        {
            ISldWorks swApp = ConnectToSW();

            if (swApp == null)
            {
                Console.WriteLine("SolidworksNotStart");
                return;
            }

            // This check runs before any option is read, so every branch below can index args[1]
            // safely.
            if (args.Length < 2)
            {
                Console.WriteLine("请提供转换类型参数 (-pdf 或 -ostep 或 -part 或 -rename 或 -updateattr 或 update) 和至少一个文件路径。");
                return;
            }


            string transferType = args[0];



            if (transferType == "-newAssem")
            {
                // 确保参数数量正确
                if (args.Length < 3)
                {
                    Console.WriteLine("请提供至少一个属性名和值对，例如: -updateattr 版本=C 状态=已发布");
                    return;
                }

                string partPath = args[1];
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                // Each pair must split into exactly two parts. "版本=C" gives key "版本" and value
                // "C", and "k=" is accepted with an empty value. "a=b=c" or "a" stops the whole
                // run. A repeated key makes Dictionary.Add throw, and nothing catches it.
                for (int i = 2; i < args.Length; i++)
                {
                    var parts = args[i].Split('=');
                    if (parts.Length == 2)
                    {
                        attributes.Add(parts[0], parts[1]);
                    }
                    else
                    {
                        Console.WriteLine($"无效的属性格式: {args[i]}，请使用属性=值的格式。");
                        return;
                    }
                }

                // A 0 result from newAssem ends the run without printing "success".
                if (newAssem(partPath, swApp, attributes) == 0)
                {
                    return;
                }
            }
            else if (transferType == "-newPart")
            {
                // 确保参数数量正确
                if (args.Length < 3)
                {
                    Console.WriteLine("请提供至少一个属性名和值对，例如: -updateattr 版本=C 状态=已发布");
                    return;
                }

                string partPath = args[1];
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                for (int i = 2; i < args.Length; i++)
                {
                    var parts = args[i].Split('=');
                    if (parts.Length == 2)
                    {
                        attributes.Add(parts[0], parts[1]);
                    }
                    else
                    {
                        Console.WriteLine($"无效的属性格式: {args[i]}，请使用属性=值的格式。");
                        return;
                    }
                }

                if (newPart(partPath, swApp, attributes) == 0)
                {
                    return;
                }
            }
            else if (transferType == "-part")
            {
                // 确保参数数量正确
                if (args.Length < 3)
                {
                    Console.WriteLine("请提供至少一个属性名和值对，例如: -updateattr 版本=C 状态=已发布");
                    return;
                }

                string partPath = args[1];
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                for (int i = 2; i < args.Length; i++)
                {
                    var parts = args[i].Split('=');
                    if (parts.Length == 2)
                    {
                        attributes.Add(parts[0], parts[1]);
                    }
                    else
                    {
                        Console.WriteLine($"无效的属性格式: {args[i]}，请使用属性=值的格式。");
                        return;
                    }
                }

                if (openPart(partPath, swApp, attributes) == 0)
                {
                    return;
                }
            }
            else if (transferType == "-updateattr")
            {
                // 确保参数数量正确
                if (args.Length < 3)
                {
                    Console.WriteLine("请提供至少一个属性名和值对，例如: -updateattr 版本=C 状态=已发布");
                    return;
                }

                string partPath = args[1];
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                for (int i = 2; i < args.Length; i++)
                {
                    var parts = args[i].Split('=');
                    if (parts.Length == 2)
                    {
                        attributes.Add(parts[0], parts[1]);
                    }
                    else
                    {
                        Console.WriteLine($"无效的属性格式: {args[i]}，请使用属性=值的格式。");
                        return;
                    }
                }


                // A 0 result from WriteAttr ends the run without printing "success".
                if (WriteAttr(partPath, attributes, swApp) == 0)
                {
                    return;
                }
            }
            else if (transferType == "-readattr")
            {
                if (args.Length < 2)
                {
                    Console.WriteLine("请提供至少一个打开的文件路径");
                    return;
                }

                string partPath = args[1];

                ReadAttr(partPath, swApp);
            }
            else if (transferType == "-readaddress")
            {
                string path = args[1];


                Dictionary<string, string> attributes = new Dictionary<string, string>();
                for (int i = 2; i < args.Length; i++)
                {
                    var parts = args[i].Split('=');
                    if (parts.Length == 2)
                    {
                        // Unlike the other options, a repeated key here keeps its first value
                        // instead of throwing.
                        if (!attributes.ContainsKey(parts[0]))
                        {
                            attributes.Add(parts[0], parts[1]);
                        }
                    }
                    else
                    {
                        Console.WriteLine($"无效的属性格式: {args[i]}，请使用原始名称(带后缀)=要改的名称的格式。");
                        return;
                    }
                }


                renameAddress(path, swApp, attributes);
            }
            else if (transferType == "-rename")
            {



                string path = args[1];


                Dictionary<string, string> attributes = new Dictionary<string, string>();
                for (int i = 2; i < args.Length; i++)
                {
                    var parts = args[i].Split('=');
                    if (parts.Length == 2)
                    {
                        // Add is used here, so a repeated original name throws.
                        attributes.Add(parts[0], parts[1]);
                    }
                    else
                    {
                        Console.WriteLine($"无效的属性格式: {args[i]}，请使用原始名称(带后缀)=要改的名称的格式。");
                        return;
                    }
                }


                renameFiles(path, swApp, attributes);
            }
            else
            {

                // Every remaining argument is treated as a file path and processed one after
                // another in the same session.
                string[] filePaths = args.Skip(1).ToArray();

                Console.WriteLine("接收到的文件路径如下:");
                foreach (string path in filePaths)
                {
                    // Strips CR and LF characters, such as those left by Windows line endings.
                    // "D:\a.slddrw\r" becomes "D:\a.slddrw". Spaces are left unchanged.
                    string fileName = path.Replace("\r", "").Replace("\n", "");

                    Console.WriteLine(fileName);

                    if (transferType == "-pdf")
                    {
                        transformPdf(fileName, swApp);
                    }
                    else if (transferType == "-ostep")
                    {
                        transformStep(fileName, swApp);
                    }
                    else if (transferType == "-step")
                    {
                        transformSmallStep(fileName, swApp);
                    }
                    else
                    {
                        // An unknown option is only detected inside the loop, so the first path is
                        // echoed before this message appears.
                        Console.WriteLine("未知的转换类型: " + transferType + "，请使用 -pdf 或 -ostep。");
                        return;
                    }
                }
            }


            Console.WriteLine("success");
            return;
        }

        /// <summary>
        /// Polls GetSwAppFromProcess in a tight loop with no delay until the new process registers
        /// itself or the timeout passes. With the default of 10 seconds, the loop throws
        /// TimeoutException after that time, and the launched process keeps running.
        /// </summary>
        private static ISldWorks StartSwApp(string appPath, int timeoutSec = 10)
        {
            TimeSpan timeout = TimeSpan.FromSeconds(timeoutSec);
            DateTime startTime = DateTime.Now;

            Process proc = Process.Start(appPath);

            ISldWorks app = null;
            while (app == null)
            {
                if (DateTime.Now - startTime > timeout)
                    throw new TimeoutException();

                app = GetSwAppFromProcess(proc.Id);
            }

            return app;
        }

        private static ISldWorks GetSwAppFromProcess(int processId)
        {
            // The Running Object Table entry is matched by this display name. Example: process
            // 1234 gives "SolidWorks_PID_1234".
            string swProcId = "SolidWorks_PID_" + processId.ToString();

            IBindCtx bc = null;
            IRunningObjectTable runningTable = null;
            IEnumMoniker monikerTable = null;

            try
            {
                // The HRESULT is not checked. The finally block only releases objects that were
                // actually obtained.
                CreateBindCtx(0, out bc);

                bc.GetRunningObjectTable(out runningTable);

                runningTable.EnumRunning(out monikerTable);

                IMoniker[] monikers = new IMoniker[1];

                // Next returns 0 (S_OK) while it fetches one moniker at a time. Any other code
                // ends the enumeration.
                while (monikerTable.Next(1, monikers, IntPtr.Zero) == 0)
                {
                    var moniker = monikers.First();
                    string displayName = null;

                    if (moniker != null)
                    {
                        try
                        {
                            // Entries owned by other security contexts can throw here. displayName
                            // then stays null and that entry does not match.
                            moniker.GetDisplayName(bc, null, out displayName);
                        }
                        catch (UnauthorizedAccessException) { }
                    }

                    if (string.Equals(swProcId, displayName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        Object app;
                        runningTable.GetObject(moniker, out app);
                        // The "as" cast yields null when the registered object is not an
                        // ISldWorks, so polling continues.
                        return app as ISldWorks;
                    }
                }
            }
            finally
            {
                // The enumerator, the table and the bind context are released here. The returned
                // application object is not released.
                if (monikerTable != null)
                    Marshal.ReleaseComObject(monikerTable);

                if (runningTable != null)
                    Marshal.ReleaseComObject(runningTable);

                if (bc != null)
                    Marshal.ReleaseComObject(bc);
            }

            // Returned when no entry matches yet, which makes StartSwApp keep polling.
            return null;
        }
    }
}
