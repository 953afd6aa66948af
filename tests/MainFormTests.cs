/*
 * Drives the editor window as a user would, finding controls by name and menu items by position,
 * after pointing its private program-folder field at the test output folder. Building clicks a
 * menu item and reads the output box, which shows "Build...Ok" or errors numbered from the
 * sketch's first line. Other tests run a sketch that saves its own frame, load every example,
 * answer modal dialogs from a timer and send F6 to list failing examples.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

using DotNetProcessing.Environment;

// The tests share the canvas program in the output folder, the working folder and the display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DotNetProcessing.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Ends in exactly one separator whatever BaseDirectory gives, so file names can be
        /// appended directly.
        /// </summary>
        public static readonly string AppPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        /// <summary>
        /// GetField returns null if MainForm has no private instance field of this name, and every
        /// Open would then fail at SetValue.
        /// </summary>
        static readonly FieldInfo AppPathField = typeof(MainForm).GetField("apppath", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// The form, shown, as the program starts from its output folder: here the tests' own.
        /// </summary>
        static MainForm Open()
        {
            MainForm form = new MainForm();
            AppPathField.SetValue(form, AppPath);
            form.Show();
            return form;
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        static string Build(MainForm form, string syntax, string sketch)
        {
            Find<ComboBox>(form, "uiSyntaxComboBox").SelectedItem = syntax;
            Find<TextBox>(form, "uiInputText").Text = sketch;
            // Clicks the second item of the second top-level menu; PerformClick raises Click
            // synchronously, so the output box holds the result when it is read.
            form.Menu.MenuItems[1].MenuItems[1].PerformClick();
            return Find<TextBox>(form, "uiOutputText").Text;
        }

        /// <summary>
        /// The Java Emulation sketch uses final, a 0.5 literal, boolean, extends with implements,
        /// instanceof and .length, none valid C# as written, and puts boolean 0.5 inside a string,
        /// where it has to stay untouched.
        /// </summary>
        [Theory]
        [InlineData("C#", "int n;\r\nvoid setup() { size(50, 40); n = width; }")]
        [InlineData("VB.NET", "Dim n As Integer\r\nSub setup()\r\n    size(50, 40)\r\n    n = width\r\nEnd Sub")]
        [InlineData("Java Emulation", "final float half = 0.5;\r\nboolean on = true;\r\nString s = \"boolean 0.5\";\r\nclass Dot extends Object implements IDisposable { public void Dispose() {} }\r\nvoid setup() { int[] a = new int[3]; if (on && this instanceof Canvas) rect(0, 0, a.length * half, 1); }")]
        public void BuildWritesTheCanvasProgram(string syntax, string sketch)
        {
            // Deleted first so the Exists check proves this build wrote the file; File.Delete does
            // nothing when it is absent.
            File.Delete(AppPath + "DotNetProcessing.Canvas.exe");
            using (MainForm form = Open())
                Assert.Equal("Build...Ok", Build(form, syntax, sketch));
            Assert.True(File.Exists(AppPath + "DotNetProcessing.Canvas.exe"));
        }

        [Theory]
        [InlineData("C#", "void setup()\r\n{\r\n    undefinedCall();\r\n}")]
        [InlineData("VB.NET", "Sub setup()\r\n\r\n    undefinedCall()\r\nEnd Sub")]
        [InlineData("Java Emulation", "final\r\nint a = 1;\r\nint b = undefinedCall();")]
        public void BuildErrorGivesItsLineInTheSketch(string syntax, string sketch)
        {
            using (MainForm form = Open())
            {
                string output = Build(form, syntax, sketch);
                Assert.StartsWith("Line 3: ", output);
                Assert.Contains("undefinedCall", output);
            }
        }

        [Fact]
        public void RunShowsTheFramesThatDrawPaints()
        {
            string png = Path.Combine(Path.GetTempPath(), "dnp-frame.png");
            File.Delete(png);
            // draw saves its window as a PNG and closes it on the first frame. (5, 5) lies outside
            // both shapes and stays blue; (12, 28) is inside the rect spanning 10 to 30; (45, 20)
            // is the ellipse's centre; noStroke leaves no outline there.
            string sketch = "void setup() { size(60, 40); }\r\n"
                + "void draw()\r\n{\r\n"
                + "    background(0, 0, 255);\r\n    noStroke();\r\n"
                + "    fill(255, 0, 0);\r\n    rect(10, 10, 20, 20);\r\n"
                + "    fill(0, 255, 0);\r\n    ellipse(45, 20, 10, 10);\r\n"
                + "    System.Drawing.Bitmap frame = new System.Drawing.Bitmap(width, height);\r\n"
                + "    DrawToBitmap(frame, new System.Drawing.Rectangle(0, 0, width, height));\r\n"
                + "    frame.Save(@\"" + png + "\");\r\n"
                + "    FindForm().Close();\r\n}";

            using (MainForm form = Open())
            {
                Find<ComboBox>(form, "uiSyntaxComboBox").SelectedItem = "C#";
                Find<TextBox>(form, "uiInputText").Text = sketch;
                Find<Button>(form, "uiBuildRunButton").PerformClick();
            }

            using (Bitmap frame = new Bitmap(png))
            {
                Assert.Equal(new Size(60, 40), frame.Size);
                Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), frame.GetPixel(5, 5).ToArgb());
                Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), frame.GetPixel(12, 28).ToArgb());
                Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), frame.GetPixel(45, 20).ToArgb());
            }
        }

        /// <summary>
        /// Runs job on the form opened with folder as the working folder.
        /// </summary>
        static void InFolder(string folder, Action<MainForm> job)
        {
            string working = System.Environment.CurrentDirectory;
            System.Environment.CurrentDirectory = folder;
            try
            {
                using (MainForm form = Open())
                    job(form);
            }
            finally
            {
                // Restored even when job throws, since the tests share this process's working
                // folder.
                System.Environment.CurrentDirectory = working;
            }
        }

        [Fact]
        public void ExamplesMenuLoadsEachSketchWithItsSyntaxAndItBuilds()
        {
            // With the temp folder as working folder, the expected menu and Lines.cs.pde text can
            // only come from the examples under AppPath.
            InFolder(Path.GetTempPath(), form =>
            {
                // The sixth item of the first top-level menu leads to the examples; its first
                // entry is the all folder, whose subfolder Mouse comes ahead of the sketch files.
                MenuItem all = form.Menu.MenuItems[0].MenuItems[5].MenuItems[0];
                Assert.Equal(new[] { "Mouse", "Bounce.pde", "Grid.vb.pde", "Lines.cs.pde" }, all.MenuItems.Cast<MenuItem>().Select(m => m.Text));

                MenuItem[] sketches = { all.MenuItems[0].MenuItems[0], all.MenuItems[1], all.MenuItems[2], all.MenuItems[3] };
                string[] syntaxes = { "Java Emulation", "Java Emulation", "VB.NET", "C#" };
                for (int i = 0; i < sketches.Length; i++)
                {
                    sketches[i].PerformClick();
                    Assert.Equal(syntaxes[i], Find<ComboBox>(form, "uiSyntaxComboBox").Text);
                    form.Menu.MenuItems[1].MenuItems[1].PerformClick();
                    Assert.Equal("Build...Ok", Find<TextBox>(form, "uiOutputText").Text);
                }
                Assert.Equal(File.ReadAllText(AppPath + "examples/all/Lines.cs.pde"), Find<TextBox>(form, "uiInputText").Text);
            });
        }

        /// <summary>
        /// Gives the modal dialogs that show next these answers, one each, in order.
        /// </summary>
        static void Answer(params DialogResult[] answers)
        {
            // A Windows Forms timer ticks on the UI thread and keeps ticking inside a modal
            // dialog's message loop, so it can answer a dialog that a click on this thread is
            // still waiting on.
            Queue<DialogResult> left = new Queue<DialogResult>(answers);
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (dialog == null) return;
                dialog.DialogResult = left.Dequeue();
                if (left.Count == 0) timer.Dispose();
            };
            timer.Start();
        }

        [Fact]
        public void SaveAfterNewAsksForANameAndACancelledSaveAsKeepsTheSketch()
        {
            string opened = AppPath + "examples/all/Lines.cs.pde";
            string text = File.ReadAllText(opened);
            using (MainForm form = Open())
            {
                // Opens Lines.cs.pde from the examples, then clicks New; the check below shows
                // that the cancelled Save after it left the example file as it was.
                form.Menu.MenuItems[0].MenuItems[5].MenuItems[0].MenuItems[3].PerformClick();
                form.Menu.MenuItems[0].MenuItems[0].PerformClick();
                Find<TextBox>(form, "uiInputText").Text = "void setup() { }";

                Answer(DialogResult.Cancel);
                form.Menu.MenuItems[0].MenuItems[2].PerformClick();
                Assert.Equal(text, File.ReadAllText(opened));

                // Yes answers the first dialog that closing brings and Cancel the second; after
                // that the form stays open with the new text.
                Answer(DialogResult.Yes, DialogResult.Cancel);
                form.Close();
                Assert.True(form.Visible);
                Assert.Equal("void setup() { }", Find<TextBox>(form, "uiInputText").Text);
            }
        }

        [Fact]
        public void F6ListsEveryExampleAndTheOnesThatFail()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dnp-check");
            string working = Path.Combine(folder, "working");
            Directory.CreateDirectory(working);
            Directory.CreateDirectory(Path.Combine(folder, "examples/all/sub"));
            // A good sketch one folder down and a bad one missing a semicolon, so the check must
            // walk subfolders and tell them apart; boolean compiles only after the Java rewrite.
            File.WriteAllText(Path.Combine(folder, "examples/all/sub/Good.pde"), "boolean on;\r\nvoid setup() { size(10, 10); }");
            File.WriteAllText(Path.Combine(folder, "examples/all/Bad.pde"), "void setup() { size(10, 10) }");
            File.Copy(AppPath + "DotNetProcessing.Common.dll", Path.Combine(folder, "DotNetProcessing.Common.dll"), true);

            InFolder(working, form =>
            {
                // The program's folder is folder, the working folder another.
                AppPathField.SetValue(form, folder + Path.DirectorySeparatorChar);
                // OnKeyUp is protected, so reflection calls it on the text box to raise KeyUp with
                // F6 as a key press would.
                typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Find<TextBox>(form, "uiInputText"), new object[] { new KeyEventArgs(Keys.F6) });
            });

            // Both lists land in the working folder, not the program folder; all.txt is sorted
            // because its order is not checked.
            Assert.Equal(new[] { "Bad.pde", "Good.pde" }, File.ReadAllLines(Path.Combine(working, "all.txt")).OrderBy(n => n));
            Assert.Equal(new[] { "Bad.pde" }, File.ReadAllLines(Path.Combine(working, "notworking.txt")));
        }
    }
}
