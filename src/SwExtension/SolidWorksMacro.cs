/*
 * Automates SOLIDWORKS file handling for an assembly. PackAndGo opens an assembly silently, copies
 * it and its referenced documents into one flat target folder with optional prefix, suffix and
 * name replacements, then closes every open document. renameFiles extends the document search path
 * with folders of given files. The event methods hook rename notifications of assy, which must be
 * assigned before AttachSWEvents is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.IO;
using System.Timers;
using WindowUtils;
public partial class SolidWorksMacro
{
    public AssemblyDoc assy;
    public SldWorks swApp;


    /// <summary>
    /// replaceList works in two modes. With change true, a save-to name whose file name without
    /// extension equals a key is replaced whole by the value, so the value becomes the complete new
    /// path. With change false, each key is replaced as a substring, e.g. key "A" with value "B"
    /// turns C:\out\A-1.SLDPRT into C:\out\B-1.SLDPRT.
    /// </summary>
    public void PackAndGo(ISldWorks swApp, string sourceAsmFile, string targetAsmFolder, bool includeDwg, Dictionary<string, string> replaceList, string AddPrefix = "", string AddSuffix = "", bool change = false)
    {
        ModelDocExtension modelDocExtension = null;
        PackAndGo packAndGo = null;
        int errors = 0;
        int warnings = 0;
        int i = 0;
        int numberOfDocs = 0;

        modelDocExtension = swApp.OpenDoc6(sourceAsmFile, (int)swDocumentTypes_e.swDocASSEMBLY, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings).Extension;
        packAndGo = modelDocExtension.GetPackAndGo();

        numberOfDocs = packAndGo.GetDocumentNamesCount();

        packAndGo.IncludeDrawings = includeDwg; //是否包含工程图
        packAndGo.IncludeSimulationResults = true;
        packAndGo.IncludeToolboxComponents = true;

        object myFilenames;
        object[] names = new object[numberOfDocs - 1];
        packAndGo.GetDocumentNames(out myFilenames); //Get the document name
        names = (object[])myFilenames;

        if (!(names == null))
        {
            for (i = 0; i <= names.GetUpperBound(0); i++)
            {
                Console.WriteLine("    The path and filename is: " + (names[i]));

            }
        }

        object mysaveNames;
        object[] saveTonames;
        packAndGo.GetDocumentSaveToNames(out myFilenames, out mysaveNames);
        saveTonames = (object[])myFilenames;

        if (!(saveTonames == null))
        {
            for (i = 0; i <= saveTonames.GetUpperBound(0); i++)
            {
            }
        }

        //设置保存目录
        packAndGo.SetSaveToName(true, targetAsmFolder); //全部设置到指定目录

        packAndGo.FlattenToSingleFolder = true;
        // 添加一个前缀或后缀
        packAndGo.AddPrefix = AddPrefix;
        packAndGo.AddSuffix = AddSuffix;

        // 替换路径和名字
        object testNames;
        object testsaveNames;
        string[] testarraysaveNames = new string[numberOfDocs - 1];

        // Save-to names are read after the target folder is set, so replacements act on paths
        // already inside targetAsmFolder.
        packAndGo.GetDocumentSaveToNames(out testNames, out testsaveNames);
        testarraysaveNames = (string[])testNames;

        for (i = 0; i <= testarraysaveNames.Count() - 1; i++)
        {
            // Entries are applied one after another to the same string, so a later key can match
            // text produced by an earlier replacement.
            foreach (KeyValuePair<string, string> entry in replaceList)
            {
                if (change)
                {
                    if (entry.Key == System.IO.Path.GetFileNameWithoutExtension(testarraysaveNames[i]))
                    {
                        Console.WriteLine(entry.Key + entry.Value);
                        testarraysaveNames[i] = entry.Value;
                    }
                }
                else
                {

                    Console.WriteLine("  替换前  My path and filename is: " + testarraysaveNames[i]);
                    testarraysaveNames[i] = testarraysaveNames[i].Replace(entry.Key, entry.Value);
                    Console.WriteLine("  替换后  My path and filename is: " + testarraysaveNames[i]);
                }

            }

        }

        // Edits to the array take effect only once written back here, before SavePackAndGo copies
        // the files.
        packAndGo.SetDocumentSaveToNames(testarraysaveNames);

        // Save the files and assembly
        modelDocExtension.SavePackAndGo(packAndGo);
        // The true argument closes documents with unsaved changes as well.
        swApp.CloseAllDocuments(true);
    }

    /// <summary>
    /// Merges the folders of the dictionary values into the semicolon-separated document search
    /// path, dropping duplicates by exact, case-sensitive string comparison. For example, existing
    /// "C:\a;C:\b" plus a value "C:\b\x.sldprt" leaves the list unchanged. The search-up and
    /// search-down toggles are then switched off.
    /// </summary>
    public void renameFiles(string path, ISldWorks swApp, Dictionary<string, string> attributes)
    {
        string oldValuePath = swApp.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swFileLocationsDocuments);

        Console.WriteLine(oldValuePath + "2123s");

        List<string> valueslist = new List<string>();

        // 遍历字典，获取值所在目录并添加到列表中
        foreach (KeyValuePair<string, string> entry in attributes)
        {
            string directoryPath = Path.GetDirectoryName(entry.Value);
            valueslist.Add(directoryPath);
        }

        // RemoveEmptyEntries keeps an empty setting or a trailing semicolon from adding a blank
        // entry.
        HashSet<string> SetPath = new HashSet<string>(oldValuePath.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

        Console.WriteLine("456");
        foreach (string item in valueslist)
        {
            SetPath.Add(item);
        }

        string newValuePath = string.Join(";", SetPath);

        Console.WriteLine(newValuePath + "123");

        swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swFileLocationsDocuments, newValuePath);
        swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swSearchUp, false);
        swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swSearchDown, false);
    }

    public void AttachEventHandlers()
    {
        AttachSWEvents();
    }

    public void AttachSWEvents()
    {
        assy.RenameItemNotify += assy_RenameItemNotify;
        assy.RenamedDocumentNotify += assy_RenamedDocumentNotify;
    }

    public int assy_RenameItemNotify(int entType, string oldName, string newName)
    {
        return 0;
    }

    // The RenamedDocumentNotify event
    public int assy_RenamedDocumentNotify(ref object swObj)
    {
        RenamedDocumentReferences renameItem = null;
        int i = 0;
        int itemCount = 0;

        // swObj arrives boxed as the event's rename object and is configured before Search runs.
        renameItem = (RenamedDocumentReferences)swObj;

        // If References param is not filled, include references
        renameItem.UpdateWhereUsedReferences = true;

        // If Whereused param is not filled, include file locations
        renameItem.IncludeFileLocations = true;

        itemCount = ((object[])renameItem.GetSearchPath()).Length - 1;
        for (i = 0; i <= itemCount; i++)
        {
        }

        // Search runs after both flags are set so they apply to the collected references, and
        // ReferencesArray is read afterwards.
        renameItem.Search();
        itemCount = ((object[])renameItem.ReferencesArray()).Length - 1;
        for (i = 0; i <= itemCount; i++)
        {
        }

        // Set to skip this renamed document
        renameItem.CompletionAction = (int)swSkipThisRenamedReference_e.swSkipThisRenamedReference;

        return 0;
    }
}
