/*
 * Compiles one sketch that sizes itself 70 by 30 and closes its window on its first frame, exports
 * it in each of the three kinds, and checks each result as it would be used: run, embedded in a
 * page or loaded as a control.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

using DotNetProcessing.Parsing;

namespace DotNetProcessing.Tests
{
    /// <summary>
    /// Export as MainForm joins it: a Parse with the export name set, then Export into a folder.
    /// </summary>
    public class ParserTests
    {
        static string Export(int tipo, string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "dnp-export", name);
            Parser p = new Parser("void setup() { size(70, 30); }\r\nvoid draw() { FindForm().Close(); }", "csharp", name);
            // Compile references the Common library under apppath and Export copies it from there.
            p.apppath = MainFormTests.AppPath;
            p.Parse();
            p.Export(tipo, folder, name);
            Assert.True(File.Exists(Path.Combine(folder, "DotNetProcessing.Common.dll")));
            return folder + Path.DirectorySeparatorChar + name;
        }

        [Fact]
        public void ExportToExecutableRunsByItself()
        {
            Process exe = Process.Start("mono", "\"" + Export(0, "ExportedExe") + ".exe\"");
            // WaitForExit returns false after 60 seconds, so a window that never closes fails here
            // instead of hanging.
            Assert.True(exe.WaitForExit(60000));
            Assert.Equal(0, exe.ExitCode);
        }

        [Fact]
        public void ExportToWebWritesAPageOfTheSketchSize()
        {
            string output = Export(1, "ExportedWeb");
            Assert.True(File.Exists(output + ".dll"));
            Assert.Contains("<object classid=\"ExportedWeb.dll#ExportedWeb\" width=\"70\" height=\"30\">", File.ReadAllText(output + ".html"));
        }

        [Fact]
        public void ExportToUserControlLoadsInAForm()
        {
            // The type has the export name and no namespace, as the generated class header
            // declares it.
            Type type = Assembly.LoadFrom(Export(2, "ExportedControl") + ".dll").GetType("ExportedControl");
            using (Form form = new Form())
            {
                UserControl sketch = (UserControl)Activator.CreateInstance(type);
                form.Controls.Add(sketch);
                form.Show();
                // Showing the form loads the control, which runs setup and so size, making it 70
                // by 30.
                Assert.Equal(new System.Drawing.Size(70, 30), sketch.Size);
            }
        }
    }
}
