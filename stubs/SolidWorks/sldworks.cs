// Stand-in for SolidWorks' API (SolidWorks.Interop.sldworks): SolidWorks is a CAD host program and is not rebuilt.
// Only the members this project calls. Documents are plain text files, one entry a line:
// "property name=value", "component <full path>" (assemblies), "sheet <name>" (drawings).
// PDF export writes the exported sheets' names (stand-in for the renderer); STEP export writes an ISO-10303-21 text
// naming the document and its components (stand-in for the translator).
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.sldworks
{
    public interface ISldWorks
    {
        bool Visible { get; set; }
        ModelDoc2 OpenDoc6(string name, int type, int options, string configuration, ref int errors, ref int warnings);
        object ActivateDoc(string name);
        object ActivateDoc3(string name, bool useUserPreferences, int option, ref int errors);
        void CloseDoc(string name);
        void QuitDoc(string name);
        bool CloseAllDocuments(bool includeUnsaved);
        object NewPart();
        object NewAssembly();
        object GetExportFileData(int fileType);
        bool SetUserPreferenceIntegerValue(int preference, int value);
        string GetUserPreferenceStringValue(int preference);
        bool SetUserPreferenceStringValue(int preference, string value);
        void SetUserPreferenceToggle(int preference, bool on);
    }

    public class SldWorks : ISldWorks
    {
        readonly List<ModelDoc2> docs = new List<ModelDoc2>();
        readonly Dictionary<int, int> integers = new Dictionary<int, int>();
        readonly Dictionary<int, string> strings = new Dictionary<int, string>();
        readonly Dictionary<int, bool> toggles = new Dictionary<int, bool>();
        int newDocs;

        public bool Visible { get; set; }

        // 0 when the add-in file is there, -1 otherwise
        public int LoadAddIn(string fileName)
        {
            return File.Exists(fileName) ? 0 : -1;
        }

        /// <summary>
        /// The options and configuration are ignored, and errors and warnings are left as passed. A
        /// missing file just gives null, whereas SolidWorks reports the reason through errors.
        /// </summary>
        public ModelDoc2 OpenDoc6(string name, int type, int options, string configuration, ref int errors, ref int warnings)
        {
            string path = Path.GetFullPath(name);
            ModelDoc2 doc = docs.Find(d => d.PathName == path);
            if (doc == null && File.Exists(path))
                doc = Add(type, path, Path.GetFileName(path));
            return doc;
        }

        ModelDoc2 Add(int type, string path, string title)
        {
            ModelDoc2 doc = type == (int)swDocumentTypes_e.swDocPART ? new PartDoc()
                : type == (int)swDocumentTypes_e.swDocASSEMBLY ? (ModelDoc2)new AssemblyDoc() : new DrawingDoc();
            doc.App = this;
            doc.PathName = path;
            doc.Title = title;
            doc.Lines = path == null ? new List<string>() : File.ReadAllLines(path).ToList();
            docs.Add(doc);
            return doc;
        }

        ModelDoc2 Find(string name)
        {
            return docs.Find(d => d.Title == name || d.PathName == Path.GetFullPath(name));
        }

        public object ActivateDoc(string name)
        {
            return Find(name);
        }

        /// <summary>
        /// Only looks the document up: nothing is activated and errors is not set, unlike
        /// SolidWorks, which activates the document.
        /// </summary>
        public object ActivateDoc3(string name, bool useUserPreferences, int option, ref int errors)
        {
            return Find(name);
        }

        public void CloseDoc(string name)
        {
            docs.Remove(Find(name));
        }

        public void QuitDoc(string name)
        {
            CloseDoc(name);
        }

        /// <summary>
        /// Closes every document whatever includeUnsaved says, unlike SolidWorks, where false keeps
        /// modified documents open.
        /// </summary>
        public bool CloseAllDocuments(bool includeUnsaved)
        {
            docs.Clear();
            return true;
        }

        public object NewPart()
        {
            return Add((int)swDocumentTypes_e.swDocPART, null, "Part" + ++newDocs);
        }

        public object NewAssembly()
        {
            return Add((int)swDocumentTypes_e.swDocASSEMBLY, null, "Assem" + ++newDocs);
        }

        public object GetExportFileData(int fileType)
        {
            return fileType == (int)swExportDataFileType_e.swExportPdfData ? new ExportPdfData() : null;
        }

        public bool SetUserPreferenceIntegerValue(int preference, int value)
        {
            integers[preference] = value;
            return true;
        }

        public string GetUserPreferenceStringValue(int preference)
        {
            string value;
            return strings.TryGetValue(preference, out value) ? value : "";
        }

        public bool SetUserPreferenceStringValue(int preference, string value)
        {
            strings[preference] = value;
            return true;
        }

        public void SetUserPreferenceToggle(int preference, bool on)
        {
            toggles[preference] = on;
        }
    }

    public class ModelDoc2
    {
        internal SldWorks App;
        internal string PathName;
        internal string Title;
        internal List<string> Lines;

        public ModelDocExtension Extension
        {
            get { return new ModelDocExtension(this); }
        }

        internal IEnumerable<string> Entries(string kind)
        {
            return Lines.Where(l => l.StartsWith(kind + " ")).Select(l => l.Substring(kind.Length + 1));
        }

        // A document's lines, its components renamed as given
        internal static IEnumerable<string> Renamed(IEnumerable<string> lines, Func<string, string> rename)
        {
            return lines.Select(l => l.StartsWith("component ") ? "component " + rename(l.Substring(10)) : l);
        }

        public string GetTitle()
        {
            return Title;
        }

        public bool SetTitle2(string title)
        {
            Title = title;
            return true;
        }

        // A save that can't be made is answered with an error code, not thrown; a read-only file is refused, as on Windows
        static int Write(string path, IEnumerable<string> lines)
        {
            try
            {
                if (File.Exists(path) && new FileInfo(path).IsReadOnly)
                    return 1;
                File.WriteAllLines(path, lines);
                return 0;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return 1;
            }
        }

        public void Save()
        {
            Write(PathName, Lines);
        }

        /// <summary>
        /// silent is ignored and any failure gives 1, unlike SolidWorks, which returns
        /// swFileSaveError_e codes.
        /// </summary>
        public int Save2(bool silent)
        {
            return Write(PathName, Lines);
        }

        public bool SaveAs(string name)
        {
            return SaveAs3(name, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent) == 0;
        }

        // .STEP is exported; another extension saves the document there, as that type: the document
        // moves to the new file only when it had none or keeps its type
        public int SaveAs3(string name, int version, int options)
        {
            string path = Path.GetFullPath(name);
            string ext = Path.GetExtension(path).ToUpper();
            if (ext == ".STEP" || ext == ".STP")
            {
                int n = 0;
                return Write(path, new[] { "ISO-10303-21;", "HEADER;", "FILE_NAME('" + Path.GetFileName(path) + "');", "ENDSEC;", "DATA;" }
                    .Concat(new[] { PathName ?? Title }.Concat(Entries("component"))
                        .Select(c => "#" + ++n + "=PRODUCT('" + Path.GetFileNameWithoutExtension(c) + "','','',());"))
                    .Concat(new[] { "ENDSEC;", "END-ISO-10303-21;" }));
            }
            if (Write(path, Lines) != 0)
                return 1;
            if (PathName == null || ext == Path.GetExtension(PathName).ToUpper())
            {
                PathName = path;
                Title = Path.GetFileName(path);
            }
            return 0;
        }
    }

    public class PartDoc : ModelDoc2
    {
    }

    public class DrawingDoc : ModelDoc2
    {
        string currentSheet;

        public object GetSheetNames()
        {
            return Entries("sheet").ToArray();
        }

        public bool ActivateSheet(string name)
        {
            if (!Entries("sheet").Contains(name))
                return false;
            currentSheet = name;
            return true;
        }

        public object GetCurrentSheet()
        {
            return new Sheet { Name = currentSheet ?? Entries("sheet").First() };
        }
    }

    public class Sheet
    {
        internal string Name;
    }

    public class Component2
    {
    }

    public delegate int DAssemblyDocEvents_RenameItemNotifyEventHandler(int entType, string oldName, string newName);
    public delegate int DAssemblyDocEvents_RenamedDocumentNotifyEventHandler(ref object swObj);

    public class AssemblyDoc : ModelDoc2
    {
        public event DAssemblyDocEvents_RenameItemNotifyEventHandler RenameItemNotify;
        public event DAssemblyDocEvents_RenamedDocumentNotifyEventHandler RenamedDocumentNotify;

        /// <summary>
        /// Only a component line is appended; the position and configuration arguments are ignored,
        /// unlike SolidWorks, which places the component in the assembly.
        /// </summary>
        public Component2 AddComponent5(string name, int configOption, string newConfigName, bool useConfigForPartReferences, string existingConfigName, double x, double y, double z)
        {
            string path = Path.GetFullPath(name);
            if (!File.Exists(path))
                return null;
            Lines.Add("component " + path);
            return new Component2();
        }

        public bool AddComponent(string name, double x, double y, double z)
        {
            return AddComponent5(name, 0, "", false, "", x, y, z) != null;
        }

        // Stand-in for a user renaming a component's document in SolidWorks: raises the rename notifications,
        // renames the file and, unless the notified references say skip, points the documents using it at the new name
        public void RenameDocument(string name, string newName)
        {
            string path = Path.GetFullPath(name);
            string newPath = Path.Combine(Path.GetDirectoryName(path), newName);
            RenameItemNotify?.Invoke(0, Path.GetFileName(path), newName);
            var references = new RenamedDocumentReferences(this, path);
            object swObj = references;
            RenamedDocumentNotify?.Invoke(ref swObj);
            File.Move(path, newPath);
            if (!references.UpdateWhereUsedReferences || references.CompletionAction == (int)swSkipThisRenamedReference_e.swSkipThisRenamedReference)
                return;
            Func<string, string> rename = c => c == path ? newPath : c;
            foreach (string file in references.References)
                File.WriteAllLines(file, Renamed(File.ReadAllLines(file), rename).ToList());
            Lines = Renamed(Lines, rename).ToList();
        }
    }

    public class RenamedDocumentReferences
    {
        readonly AssemblyDoc assembly;
        readonly string renamed;
        internal string[] References = new string[0];

        internal RenamedDocumentReferences(AssemblyDoc assembly, string renamed)
        {
            this.assembly = assembly;
            this.renamed = renamed;
        }

        public bool UpdateWhereUsedReferences { get; set; }
        public bool IncludeFileLocations { get; set; }
        public int CompletionAction { get; set; }

        // The assembly's folder, and the document search paths when file locations are included
        public object GetSearchPath()
        {
            var paths = new List<string> { Path.GetDirectoryName(assembly.PathName) };
            if (IncludeFileLocations)
                paths.AddRange(assembly.App.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swFileLocationsDocuments)
                    .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            return paths.Distinct().ToArray();
        }

        // Finds the documents in the search paths that use the renamed one
        public bool Search()
        {
            References = ((string[])GetSearchPath()).Where(Directory.Exists).SelectMany(Directory.GetFiles)
                .Where(f => File.ReadLines(f).Contains("component " + renamed)).ToArray();
            return true;
        }

        public object ReferencesArray()
        {
            return References;
        }
    }

    public class ModelDocExtension
    {
        readonly ModelDoc2 doc;

        internal ModelDocExtension(ModelDoc2 doc)
        {
            this.doc = doc;
        }

        /// <summary>
        /// configuration is ignored, so every name gives the file-level properties, unlike
        /// SolidWorks, where a configuration name gives that configuration's own properties.
        /// </summary>
        public CustomPropertyManager get_CustomPropertyManager(string configuration)
        {
            return new CustomPropertyManager(doc);
        }

        public PackAndGo GetPackAndGo()
        {
            return new PackAndGo(doc);
        }

        public object SavePackAndGo(PackAndGo packAndGo)
        {
            return packAndGo.Save();
        }

        // Exports the sheets that the export data names, one name a line
        public bool SaveAs(string name, int version, int options, object exportData, ref int errors, ref int warnings)
        {
            File.WriteAllLines(Path.GetFullPath(name), ((ExportPdfData)exportData).Sheets);
            return true;
        }
    }

    public class ExportPdfData
    {
        internal string[] Sheets = new string[0];

        /// <summary>
        /// which is ignored, so the given sheets are always the ones exported, as with
        /// swExportData_ExportSpecifiedSheets; the all-sheets and current-sheet modes of SolidWorks
        /// are not imitated.
        /// </summary>
        public bool SetSheets(int which, object sheets)
        {
            Sheets = ((DispatchWrapper[])sheets).Select(w => ((Sheet)w.WrappedObject).Name).ToArray();
            return true;
        }
    }

    public class CustomPropertyManager
    {
        readonly ModelDoc2 doc;

        internal CustomPropertyManager(ModelDoc2 doc)
        {
            this.doc = doc;
        }

        /// <summary>
        /// type and option are ignored: the value always replaces an existing one, even under an
        /// option that in SolidWorks would keep it, and 0 is always returned.
        /// </summary>
        public int Add3(string name, int type, string value, int option)
        {
            int i = doc.Lines.FindIndex(l => l.StartsWith("property " + name + "="));
            if (i < 0)
                doc.Lines.Add("property " + name + "=" + value);
            else
                doc.Lines[i] = "property " + name + "=" + value;
            return 0;
        }

        // null when the document has no custom property
        public object GetNames()
        {
            string[] names = doc.Entries("property").Select(p => p.Substring(0, p.IndexOf('='))).ToArray();
            return names.Length == 0 ? null : names;
        }

        /// <summary>
        /// useCached is ignored and resolvedValue is just the raw text, unlike SolidWorks, which
        /// puts the evaluated value of a link or expression there.
        /// </summary>
        public bool Get4(string name, bool useCached, out string value, out string resolvedValue)
        {
            value = resolvedValue = doc.Entries("property").Where(p => p.StartsWith(name + "=")).Select(p => p.Substring(name.Length + 1)).FirstOrDefault();
            return value != null;
        }
    }

    public class PackAndGo
    {
        readonly ModelDoc2 doc;
        string folder;
        string[] saveToNames;

        internal PackAndGo(ModelDoc2 doc)
        {
            this.doc = doc;
        }

        public bool IncludeDrawings { get; set; }
        /// <summary>
        /// IncludeSimulationResults and IncludeToolboxComponents are stored but never read, so here
        /// they change nothing.
        /// </summary>
        public bool IncludeSimulationResults { get; set; }
        public bool IncludeToolboxComponents { get; set; }
        public bool FlattenToSingleFolder { get; set; }
        public string AddPrefix { get; set; } = "";
        public string AddSuffix { get; set; } = "";

        // The document, the documents it uses and, with drawings included, a drawing X.SLDDRW beside a document X
        string[] Names()
        {
            var names = new List<string>();
            Collect(doc.PathName, names);
            if (IncludeDrawings)
                names.AddRange(names.Select(n => Path.ChangeExtension(n, ".SLDDRW")).Where(File.Exists).Except(names).Distinct().ToList());
            return names.ToArray();
        }

        static void Collect(string path, List<string> names)
        {
            if (names.Contains(path) || !File.Exists(path))
                return;
            names.Add(path);
            foreach (string line in File.ReadAllLines(path).Where(l => l.StartsWith("component ")))
                Collect(line.Substring(10), names);
        }

        public int GetDocumentNamesCount()
        {
            return Names().Length;
        }

        public bool GetDocumentNames(out object names)
        {
            names = Names();
            return true;
        }

        public bool GetDocumentSaveToNames(out object names, out object statuses)
        {
            string top = Path.GetDirectoryName(doc.PathName) + Path.DirectorySeparatorChar;
            names = saveToNames ?? Names().Select(n => folder == null ? n : Path.Combine(folder,
                FlattenToSingleFolder || !n.StartsWith(top) ? "" : Path.GetDirectoryName(n.Substring(top.Length)),
                AddPrefix + Path.GetFileNameWithoutExtension(n) + AddSuffix + Path.GetExtension(n))).ToArray();
            // Every status is 0, whatever the names.
            statuses = new int[((string[])names).Length];
            return true;
        }

        public bool SetSaveToName(bool allDocuments, string name)
        {
            folder = name;
            return true;
        }

        public bool SetDocumentSaveToNames(object names)
        {
            saveToNames = (string[])names;
            return true;
        }

        // Copies each document to its save-to name, the copies pointing at the new names
        internal object Save()
        {
            object saveTo, statuses;
            GetDocumentSaveToNames(out saveTo, out statuses);
            var map = Names().Zip((string[])saveTo, (n, s) => new KeyValuePair<string, string>(n, Path.GetFullPath(s))).ToDictionary(p => p.Key, p => p.Value);
            Func<string, string> rename = c => map.ContainsKey(c) ? map[c] : c;
            foreach (var p in map.Select(p => new { p.Value, Lines = File.ReadAllLines(p.Key) }).ToList())
            {
                Directory.CreateDirectory(Path.GetDirectoryName(p.Value));
                File.WriteAllLines(p.Value, ModelDoc2.Renamed(p.Lines, rename));
            }
            return statuses;
        }
    }
}
