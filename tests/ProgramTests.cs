using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace WelleRio.Sample.Tests
{
    // Each job as a user runs it: mono SLDWORKS.exe SolidWorksSimpleCsharpDemo.exe args..., in a folder of its own
    public class ProgramTests
    {
        internal static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        static string Run(string folder, params string[] args)
        {
            // Both executables are taken from the test's base directory, so they must sit next to
            // the test assembly. The job's args follow unchanged.
            return Mono(folder, new[] { "SLDWORKS.exe", "SolidWorksSimpleCsharpDemo.exe" }.Select(exe => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe)).Concat(args));
        }

        static string Mono(string folder, IEnumerable<string> args)
        {
            // Each argument is wrapped in double quotes, so a path or value with spaces stays one
            // argument.
            var start = new ProcessStartInfo("mono", string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            // LANG set to C.UTF-8 makes mono write UTF-8, which matches StandardOutputEncoding, so
            // text such as 保存失败 arrives intact.
            start.EnvironmentVariables["LANG"] = "C.UTF-8";
            using (Process process = Process.Start(start))
            {
                // Output and error are joined, so a test can find an exception's text, as
                // StepExportsPartsAndAssemblies does with System.ArgumentException.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void StartChecksItsArguments()
        {
            string folder = NewFolder();
            // Each of these runs stops at an argument check. The last check shows that no file was
            // created for the pair 版本, which has no '='.
            Assert.Contains("请提供转换类型参数", Run(folder, "-pdf"));
            Assert.Contains("未知的转换类型: -xyz", Run(folder, "-xyz", "a"));
            Assert.Contains("请提供至少一个属性名和值对", Run(folder, "-updateattr", "p.SLDPRT"));
            Assert.Contains("无效的属性格式: 版本", Run(folder, "-newPart", "p.SLDPRT", "版本"));
            Assert.False(File.Exists(Path.Combine(folder, "p.SLDPRT")));
            // without SolidWorks running
            Assert.Equal("SolidworksNotStart\n", Mono(folder, new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SolidWorksSimpleCsharpDemo.exe"), "-pdf", "d.SLDDRW" }));
        }

        [Fact]
        public void StartLoadsTheAddInTheRegistryNames()
        {
            // The trailing slash matters: the expected add-in path is installDir directly followed
            // by lib, and it is written as a verbatim string so the doubled backslashes are
            // literal.
            string installDir = NewFolder() + "/";
            string regPath = @"SOFTWARE\BRANENIX\BraneNix-DesignFusion";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regPath))
                key.SetValue("installDir", installDir);
            try
            {
                string output = Run(installDir, "-pdf");
                Assert.Contains("installDir: " + installDir, output);
                Assert.Contains("pdmAddinPath1: " + installDir + @"lib\\SolidWorks_ADDIN\\PLMDesignFusion.dll", output);
            }
            finally
            {
                // The key is deleted in finally, so a failing assert leaves no value behind for
                // later runs.
                Registry.CurrentUser.DeleteSubKeyTree(regPath);
            }
        }

        [Fact]
        public void PdfExportsEverySheet()
        {
            string folder = NewFolder();
            File.WriteAllLines(Path.Combine(folder, "d.SLDDRW"), new[] { "sheet Sheet1", "sheet Sheet2" });
            Assert.Contains("success", Run(folder, "-pdf", "d.SLDDRW"));
            Assert.Equal(new[] { "Sheet1", "Sheet2" }, File.ReadAllLines(Path.Combine(folder, "d.pdf")));
        }

        [Fact]
        public void StepExportsPartsAndAssemblies()
        {
            string folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "bolt.SLDPRT"), "");
            File.WriteAllText(Path.Combine(folder, "top.SLDASM"), "component " + Path.Combine(folder, "bolt.SLDPRT") + "\n");
            Assert.Contains("success", Run(folder, "-step", "bolt.SLDPRT", "top.SLDASM"));
            Assert.Contains("PRODUCT('bolt'", File.ReadAllText(Path.Combine(folder, "bolt.STEP")));
            // top.STEP must name bolt too, because an assembly's export lists its components as
            // products.
            Assert.Contains("PRODUCT('bolt'", File.ReadAllText(Path.Combine(folder, "top.STEP")));
            // An unknown extension reaches openDoc's ArgumentException, whose text shows up in the
            // process output.
            Assert.Contains("System.ArgumentException: Unsupported file type", Run(folder, "-step", "a.txt"));
        }

        [Fact]
        public void OstepSavesTheAssemblyAsAPartAndExportsIt()
        {
            string folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "bolt.SLDPRT"), "");
            File.WriteAllText(Path.Combine(folder, "top.SLDASM"), "component " + Path.Combine(folder, "bolt.SLDPRT") + "\n");
            Assert.Contains("success", Run(folder, "-ostep", "top.SLDASM"));
            // top.SLDPRT shows that the assembly was first saved as a part, and the STEP file
            // names 'top' after it.
            Assert.True(File.Exists(Path.Combine(folder, "top.SLDPRT")));
            Assert.Contains("PRODUCT('top'", File.ReadAllText(Path.Combine(folder, "top.STEP")));
        }

        [Fact]
        public void CustomPropertiesAreWrittenAndRead()
        {
            string folder = NewFolder();
            Run(folder, "-newPart", "p.SLDPRT", "版本=C", "状态=已发布");
            Assert.Contains("版本=C\n状态=已发布\n", Run(folder, "-readattr", "p.SLDPRT"));
            Run(folder, "-updateattr", "p.SLDPRT", "版本=D", "材料=钢");
            // The properties come back in file order: 版本 is replaced in place while the new 材料
            // goes last, giving 版本=D, 状态=已发布, 材料=钢.
            Assert.Contains("版本=D\n状态=已发布\n材料=钢\n", Run(folder, "-readattr", "p.SLDPRT"));
            Run(folder, "-newAssem", "a.SLDASM", "版本=A");
            Assert.Equal(new[] { "property 版本=A" }, File.ReadAllLines(Path.Combine(folder, "a.SLDASM")));
            // saves that fail are not reported as success
            Assert.Equal("保存失败: nodir/n.SLDPRT\n", Run(folder, "-newPart", "nodir/n.SLDPRT", "版本=C"));
            // A read-only p.SLDPRT makes Save2 fail. The next read still shows 版本=D, so the failed
            // update changed nothing on disk.
            File.SetAttributes(Path.Combine(folder, "p.SLDPRT"), FileAttributes.ReadOnly);
            Assert.Equal("保存失败: p.SLDPRT\n", Run(folder, "-updateattr", "p.SLDPRT", "版本=E"));
            Assert.Contains("版本=D\n", Run(folder, "-readattr", "p.SLDPRT"));
        }

        [Fact]
        public void PartInsertsIntoTheGivenAssembly()
        {
            string folder = NewFolder();
            foreach (string name in new[] { "top.SLDASM", "123.SLDPRT", "后连接件-1111.SLDPRT" })
                File.WriteAllText(Path.Combine(folder, name), "");
            Assert.Contains("success", Run(folder, "-part", "top.SLDASM", "版本=C"));
            // top.SLDASM must end up listing, in this order and each by full path, the two parts
            // already in the folder and the documents 测试零部件 and 测试装配体.
            Assert.Equal(new[] { "123.SLDPRT", "测试零部件.SLDPRT", "测试装配体.SLDASM", "后连接件-1111.SLDPRT" }.Select(n => "component " + Path.Combine(folder, n)),
                File.ReadAllLines(Path.Combine(folder, "top.SLDASM")));
            // With the assembly read-only, the same job must report the failed save instead of
            // success.
            File.SetAttributes(Path.Combine(folder, "top.SLDASM"), FileAttributes.ReadOnly);
            Assert.Equal("保存失败: top.SLDASM\n", Run(folder, "-part", "top.SLDASM", "版本=C"));
        }

        [Fact]
        public void RenamePacksIntoTheAssemblysFolder()
        {
            string folder = NewFolder();
            string sub = Directory.CreateDirectory(Path.Combine(folder, "sub")).FullName;
            File.WriteAllText(Path.Combine(sub, "bolt.SLDPRT"), "");
            File.WriteAllText(Path.Combine(sub, "bolt.SLDDRW"), "sheet Sheet1\n");
            File.WriteAllText(Path.Combine(folder, "top.SLDASM"), "component " + Path.Combine(sub, "bolt.SLDPRT") + "\n");
            // Each rename is given as old=new. bolt.SLDPRT lives in sub, yet the checks expect
            // bolt-M8.SLDPRT and bolt.SLDDRW in the assembly's folder, and frame.SLDASM pointing
            // at the renamed part there.
            Assert.Contains("success", Run(folder, "-rename", "top.SLDASM", "bolt.SLDPRT=bolt-M8.SLDPRT", "top.SLDASM=frame.SLDASM"));
            Assert.True(File.Exists(Path.Combine(folder, "bolt-M8.SLDPRT")));
            Assert.True(File.Exists(Path.Combine(folder, "bolt.SLDDRW")));
            Assert.Equal(new[] { "component " + Path.Combine(folder, "bolt-M8.SLDPRT") }, File.ReadAllLines(Path.Combine(folder, "frame.SLDASM")));
        }

        [Fact]
        public void ReadaddressAddsTheFoldersToTheSearchPaths()
        {
            string folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "top.SLDASM"), "");
            // The check is on the printed search-path text, so a different separator or order of
            // the folders would fail it.
            Assert.Contains("/x/lib;/y123", Run(folder, "-readaddress", "top.SLDASM", "a.SLDPRT=/x/lib/a.SLDPRT", "b.SLDPRT=/y/b.SLDPRT"));
        }
    }
}
