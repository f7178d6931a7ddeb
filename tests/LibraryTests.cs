using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using WindowUtils;
using Xunit;

namespace WelleRio.Sample.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void BomHierarchyInsertsEveryPart()
        {
            string folder = ProgramTests.NewFolder();
            var swApp = new SldWorks();
            var assembly = (AssemblyDoc)swApp.NewAssembly();
            var root = new BomCreator.BomNode(Path.Combine(folder, "frame"), "A");
            root.Children.Add(new BomCreator.BomNode(Path.Combine(folder, "bolt"), "B"));
            root.Children.Add(new BomCreator.BomNode(Path.Combine(folder, "nut"), "C"));
            BomCreator.CreateBomHierarchy(root, assembly, swApp);
            ((ModelDoc2)assembly).SaveAs(Path.Combine(folder, "top.SLDASM"));
            // The part file holds only the property line, so the node's second argument, C,
            // becomes BOM_CustomProperty of nut.SLDPRT.
            Assert.Equal(new[] { "property BOM_CustomProperty=C" }, File.ReadAllLines(Path.Combine(folder, "nut.SLDPRT")));
            // The saved assembly must hold three lines for a root node with two children.
            Assert.Equal(3, File.ReadAllLines(Path.Combine(folder, "top.SLDASM")).Length);
        }

        [Fact]
        public void RenameNotificationsReachTheMacro()
        {
            string folder = ProgramTests.NewFolder();
            string bolt = Path.Combine(folder, "bolt.SLDPRT");
            string top = Path.Combine(folder, "top.SLDASM");
            File.WriteAllText(bolt, "");
            File.WriteAllText(top, "component " + bolt + "\n");
            int errors = 0;
            int warnings = 0;
            var macro = new SolidWorksMacro { assy = (AssemblyDoc)new SldWorks().OpenDoc6(top, (int)swDocumentTypes_e.swDocASSEMBLY, 0, "", ref errors, ref warnings) };
            macro.AttachEventHandlers();
            RenamedDocumentReferences references = null;
            // This handler is subscribed after AttachEventHandlers, so it runs after the macro's
            // handler and sees the references as the macro left them.
            macro.assy.RenamedDocumentNotify += (ref object swObj) => { references = (RenamedDocumentReferences)swObj; return 0; };

            macro.assy.RenameDocument(bolt, "bolt-M8.SLDPRT");

            // The macro asked for where-used references with file locations, the search found
            // top.SLDASM, and the macro still chose to skip. So the file is renamed, yet top keeps
            // pointing at bolt.SLDPRT.
            Assert.True(references.UpdateWhereUsedReferences && references.IncludeFileLocations);
            Assert.Equal(new object[] { top }, (object[])references.ReferencesArray());
            Assert.Equal((int)swSkipThisRenamedReference_e.swSkipThisRenamedReference, references.CompletionAction);
            Assert.True(File.Exists(Path.Combine(folder, "bolt-M8.SLDPRT")));
            Assert.Equal(new[] { "component " + bolt }, File.ReadAllLines(top));
        }

        [Fact]
        public void WindowCloserClosesTheWindowWithTheTitle()
        {
            var closed = new ManualResetEvent(false);
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            // The form gets its own thread and message loop because the test thread blocks in
            // WaitOne; FormClosed sets the event.
            new Thread(() =>
            {
                var form = new Form { Text = "另存为" };
                form.FormClosed += (sender, e) => closed.Set();
                Application.Run(form);
            }).Start();
            WindowCloser.StartListening("另存为", 100);
            // Waits at most ten seconds. Listening is stopped and Console restored before the
            // asserts, so a failure does not leave them changed.
            bool wasClosed = closed.WaitOne(10000);
            WindowCloser.StopListening();
            Console.SetOut(console);
            Assert.True(wasClosed);
            Assert.Contains("Closed window: 另存为", output.ToString());
        }
    }
}
