// Stand-in for a running SolidWorks: `SLDWORKS.exe <program.exe> args...` runs the program in this process.
// Mono has no running-object table, so Marshal.GetActiveObject("SldWorks.Application") is answered with a new SldWorks.
using HarmonyLib;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.sldworks
{
    static class Start
    {
        static int Main(string[] args)
        {
            new Harmony("SLDWORKS").Patch(typeof(Marshal).GetMethod("GetActiveObject"), new HarmonyMethod(typeof(Start), nameof(GetActiveObject)));
            return AppDomain.CurrentDomain.ExecuteAssembly(args[0], args.Skip(1).ToArray());
        }

        static bool GetActiveObject(string progID, ref object __result)
        {
            if (progID != "SldWorks.Application")
                return true;
            __result = new SldWorks();
            return false;
        }
    }
}
