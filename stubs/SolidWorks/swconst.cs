// Stand-in for SolidWorks' API constants (SolidWorks.Interop.swconst): only the members this project names.
namespace SolidWorks.Interop.swconst
{
    public enum swDocumentTypes_e { swDocPART = 1, swDocASSEMBLY = 2, swDocDRAWING = 3 }
    public enum swOpenDocOptions_e { swOpenDocOptions_Silent = 1 }
    public enum swSaveAsVersion_e { swSaveAsCurrentVersion = 0 }
    public enum swSaveAsOptions_e { swSaveAsOptions_Silent = 1 }
    public enum swExportDataFileType_e { swExportPdfData = 1 }
    public enum swExportDataSheets_e { swExportData_ExportSpecifiedSheets = 2 }
    public enum swUserPreferenceIntegerValue_e { swFeatureTreeNumFeaturesShownPerLevel = 1 }
    public enum swUserPreferenceStringValue_e { swFileLocationsDocuments = 1 }
    public enum swUserPreferenceToggle_e { swSearchUp = 1, swSearchDown = 2 }
    public enum swSkipThisRenamedReference_e { swSkipThisRenamedReference = 1 }
    public enum swCustomInfoType_e { swCustomInfoText = 30 }
    public enum swCustomPropertyAddOption_e { swCustomPropertyReplaceValue = 2 }
}
