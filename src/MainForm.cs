/*
 * Hosts an editor window for sketch source: the user types or opens code in the upper text box and
 * picks a syntax, and Build hands the text and a syntax key to Parsing.Parser, showing either
 * "Build...Ok" or the DNPParseException message in the read-only lower box. Run executes
 * DotNetProcessing.Canvas.exe from the startup folder inside a temporary AppDomain. Export
 * rebuilds with a chosen sketch name, then asks that same parser to write output into a new
 * folder. On load the form probes for the J# provider, fills the syntax list and its parallel key
 * array from the result, and builds the Examples menu from the examples folder tree. The
 * fileChanged flag, set by every text change, drives the save prompt shared by New, Open, example
 * loading and closing.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using DotNetProcessing.Common;
using DotNetProcessing.Parsing;
using System.Text.RegularExpressions;

namespace DotNetProcessing.Environment 
{
    public class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Parser from the most recent Build or example check; Export uses the one just created by
        /// its own Build call.
        /// </summary>
        private Parsing.Parser p;
        private string folder;

        /// <summary>
        /// Maps each Examples menu caption to the full path of its .pde file; RecursiveDump makes
        /// the captions unique so they can serve as keys.
        /// </summary>
        Hashtable examplePaths = new Hashtable();

        DirectoryInfo examplesFolder;
        /// <summary>
        /// Set once in MainForm_Load and read by PopulateSyntax and the Set*Syntax methods, which
        /// all assume the combo box layout it implies.
        /// </summary>
        bool JSharpPresent = false;
        /// <summary>
        /// Raised by every TextChanged, including assignments to the editor text in code, so
        /// loaders must clear it after setting the text.
        /// </summary>
        bool fileChanged = false;
        
        /// <summary>
        /// Empty means the text was never saved or opened, which makes Save fall through to Save
        /// As.
        /// </summary>
        string fileName = "";
        /// <summary>
        /// Non-empty only while Export runs; Build passes it to the parser, so ordinary builds give
        /// it an empty name.
        /// </summary>
        string nameExport = "";

        /// <summary>
        /// Parallel to the combo box items, so the selected index picks the parser's syntax key.
        /// With J# it holds jsharp, csharp, vb, jcsharp; without J# it holds csharp, vb, jcsharp
        /// and a null fourth slot that no item reaches.
        /// </summary>
        string[] syntax;

        private System.Windows.Forms.Panel uiTopPanel;
        private System.Windows.Forms.Panel uiBottomPanel;
        private System.Windows.Forms.TextBox uiOutputText;
        private System.Windows.Forms.MainMenu uiMainMenu;
        private System.Windows.Forms.MenuItem uiFileMenuItem;
        private System.Windows.Forms.MenuItem uiSketchMenuItem;
        private System.Windows.Forms.MenuItem uiBuildRunMenuItem;
        private System.Windows.Forms.MenuItem uiBuildMenuItem;
        private System.Windows.Forms.MenuItem uiRunMenuItem;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox uiInputText;
        private System.Windows.Forms.ToolBar uiToolBar;
        private System.Windows.Forms.MenuItem uiExportMenuItem;
        private System.Windows.Forms.MenuItem uiExeMenuItem;
        private System.Windows.Forms.MenuItem uiWebMenuItem;
        private System.Windows.Forms.MenuItem uiControlMenuItem;
        private System.Windows.Forms.FolderBrowserDialog uiFolderBrowserDialog;
        private System.Windows.Forms.ComboBox uiSyntaxComboBox;
        private System.Windows.Forms.MenuItem uiExamplesMenuItem;
        private System.Windows.Forms.Label uiJSharpAlertLabel;
        private System.Windows.Forms.Label uiSyntaxLabel;
        private System.Windows.Forms.MenuItem uiNewMenuItem;
        private System.Windows.Forms.MenuItem uiOpenMenuItem;
        private System.Windows.Forms.MenuItem uiSaveMenuItem;
        private System.Windows.Forms.MenuItem uiSaveAsMenuItem;
        private System.Windows.Forms.OpenFileDialog uiOpenFileDialog;
        private System.Windows.Forms.SaveFileDialog uiSaveFileDialog;
        private System.Windows.Forms.Button uiBuildRunButton;
        private System.Windows.Forms.Button uiBuildButton;
        private System.Windows.Forms.Button uiRunButton;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Startup folder with a trailing separator, so names can be appended directly, as in
        /// apppath + "examples".
        /// </summary>
        private string apppath = System.Windows.Forms.Application.StartupPath + Path.DirectorySeparatorChar;


        public MainForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Designer-tracked components are disposed only on an explicit Dispose, not during
            // finalization.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Forms Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.uiTopPanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.uiInputText = new System.Windows.Forms.TextBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.uiRunButton = new System.Windows.Forms.Button();
            this.uiBuildButton = new System.Windows.Forms.Button();
            this.uiBuildRunButton = new System.Windows.Forms.Button();
            this.uiSyntaxLabel = new System.Windows.Forms.Label();
            this.uiJSharpAlertLabel = new System.Windows.Forms.Label();
            this.uiSyntaxComboBox = new System.Windows.Forms.ComboBox();
            this.uiToolBar = new System.Windows.Forms.ToolBar();
            this.uiBottomPanel = new System.Windows.Forms.Panel();
            this.uiOutputText = new System.Windows.Forms.TextBox();
            this.uiMainMenu = new System.Windows.Forms.MainMenu();
            this.uiFileMenuItem = new System.Windows.Forms.MenuItem();
            this.uiNewMenuItem = new System.Windows.Forms.MenuItem();
            this.uiOpenMenuItem = new System.Windows.Forms.MenuItem();
            this.uiSaveMenuItem = new System.Windows.Forms.MenuItem();
            this.uiSaveAsMenuItem = new System.Windows.Forms.MenuItem();
            this.uiExportMenuItem = new System.Windows.Forms.MenuItem();
            this.uiExeMenuItem = new System.Windows.Forms.MenuItem();
            this.uiWebMenuItem = new System.Windows.Forms.MenuItem();
            this.uiControlMenuItem = new System.Windows.Forms.MenuItem();
            this.uiExamplesMenuItem = new System.Windows.Forms.MenuItem();
            this.uiSketchMenuItem = new System.Windows.Forms.MenuItem();
            this.uiBuildRunMenuItem = new System.Windows.Forms.MenuItem();
            this.uiBuildMenuItem = new System.Windows.Forms.MenuItem();
            this.uiRunMenuItem = new System.Windows.Forms.MenuItem();
            this.uiFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.uiOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.uiSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.uiTopPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.uiBottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // uiTopPanel
            // 
            this.uiTopPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.uiTopPanel.Controls.Add(this.panel1);
            this.uiTopPanel.Controls.Add(this.panel2);
            this.uiTopPanel.Location = new System.Drawing.Point(0, 0);
            this.uiTopPanel.Name = "uiTopPanel";
            this.uiTopPanel.Size = new System.Drawing.Size(792, 467);
            this.uiTopPanel.TabIndex = 10;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.uiInputText);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 24);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(792, 443);
            this.panel1.TabIndex = 4;
            // 
            // uiInputText
            // 
            this.uiInputText.AcceptsTab = true;
            this.uiInputText.BackColor = System.Drawing.Color.White;
            this.uiInputText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiInputText.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.uiInputText.ForeColor = System.Drawing.Color.Black;
            this.uiInputText.Location = new System.Drawing.Point(0, 0);
            this.uiInputText.Multiline = true;
            this.uiInputText.Name = "uiInputText";
            this.uiInputText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.uiInputText.Size = new System.Drawing.Size(792, 443);
            this.uiInputText.TabIndex = 2;
            this.uiInputText.Text = "";
            this.uiInputText.TextChanged += new System.EventHandler(this.uiInputText_TextChanged);
            this.uiInputText.KeyUp += new System.Windows.Forms.KeyEventHandler(this.uiInputText_KeyUp);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.uiRunButton);
            this.panel2.Controls.Add(this.uiBuildButton);
            this.panel2.Controls.Add(this.uiBuildRunButton);
            this.panel2.Controls.Add(this.uiSyntaxLabel);
            this.panel2.Controls.Add(this.uiJSharpAlertLabel);
            this.panel2.Controls.Add(this.uiSyntaxComboBox);
            this.panel2.Controls.Add(this.uiToolBar);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(792, 24);
            this.panel2.TabIndex = 3;
            // 
            // uiRunButton
            // 
            this.uiRunButton.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.uiRunButton.Location = new System.Drawing.Point(160, 3);
            this.uiRunButton.Name = "uiRunButton";
            this.uiRunButton.Size = new System.Drawing.Size(48, 20);
            this.uiRunButton.TabIndex = 21;
            this.uiRunButton.Text = "Run";
            this.uiRunButton.Click += new System.EventHandler(this.uiRunMenuItem_Click);
            // 
            // uiBuildButton
            // 
            this.uiBuildButton.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.uiBuildButton.Location = new System.Drawing.Point(105, 3);
            this.uiBuildButton.Name = "uiBuildButton";
            this.uiBuildButton.Size = new System.Drawing.Size(48, 20);
            this.uiBuildButton.TabIndex = 20;
            this.uiBuildButton.Text = "Build";
            this.uiBuildButton.Click += new System.EventHandler(this.uiBuildMenuItem_Click);
            // 
            // uiBuildRunButton
            // 
            this.uiBuildRunButton.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.uiBuildRunButton.Location = new System.Drawing.Point(3, 3);
            this.uiBuildRunButton.Name = "uiBuildRunButton";
            this.uiBuildRunButton.Size = new System.Drawing.Size(96, 20);
            this.uiBuildRunButton.TabIndex = 19;
            this.uiBuildRunButton.Text = "Build and Run";
            this.uiBuildRunButton.Click += new System.EventHandler(this.uiBuildRunMenuItem_Click);
            // 
            // uiSyntaxLabel
            // 
            this.uiSyntaxLabel.Location = new System.Drawing.Point(360, 8);
            this.uiSyntaxLabel.Name = "uiSyntaxLabel";
            this.uiSyntaxLabel.Size = new System.Drawing.Size(42, 23);
            this.uiSyntaxLabel.TabIndex = 18;
            this.uiSyntaxLabel.Text = "Syntax:";
            // 
            // uiJSharpAlertLabel
            // 
            this.uiJSharpAlertLabel.ForeColor = System.Drawing.Color.Red;
            this.uiJSharpAlertLabel.Location = new System.Drawing.Point(536, 8);
            this.uiJSharpAlertLabel.Name = "uiJSharpAlertLabel";
            this.uiJSharpAlertLabel.Size = new System.Drawing.Size(200, 23);
            this.uiJSharpAlertLabel.TabIndex = 17;
            this.uiJSharpAlertLabel.Text = "J# not available, using Java Emulation";
            this.uiJSharpAlertLabel.Visible = false;
            // 
            // uiSyntaxComboBox
            // 
            this.uiSyntaxComboBox.DisplayMember = "0";
            this.uiSyntaxComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.uiSyntaxComboBox.Location = new System.Drawing.Point(408, 3);
            this.uiSyntaxComboBox.Name = "uiSyntaxComboBox";
            this.uiSyntaxComboBox.Size = new System.Drawing.Size(121, 21);
            this.uiSyntaxComboBox.TabIndex = 16;
            // 
            // uiToolBar
            // 
            this.uiToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.uiToolBar.AutoSize = false;
            this.uiToolBar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uiToolBar.ButtonSize = new System.Drawing.Size(32, 32);
            this.uiToolBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiToolBar.DropDownArrows = true;
            this.uiToolBar.Location = new System.Drawing.Point(0, 0);
            this.uiToolBar.Name = "uiToolBar";
            this.uiToolBar.ShowToolTips = true;
            this.uiToolBar.Size = new System.Drawing.Size(792, 48);
            this.uiToolBar.TabIndex = 15;
            this.uiToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.uiToolBar_ButtonClick);
            // 
            // uiBottomPanel
            // 
            this.uiBottomPanel.Controls.Add(this.uiOutputText);
            this.uiBottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.uiBottomPanel.Location = new System.Drawing.Point(0, 465);
            this.uiBottomPanel.Name = "uiBottomPanel";
            this.uiBottomPanel.Size = new System.Drawing.Size(792, 80);
            this.uiBottomPanel.TabIndex = 11;
            // 
            // uiOutputText
            // 
            this.uiOutputText.BackColor = System.Drawing.Color.White;
            this.uiOutputText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiOutputText.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.uiOutputText.ForeColor = System.Drawing.Color.Black;
            this.uiOutputText.Location = new System.Drawing.Point(0, 0);
            this.uiOutputText.Multiline = true;
            this.uiOutputText.Name = "uiOutputText";
            this.uiOutputText.ReadOnly = true;
            this.uiOutputText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.uiOutputText.Size = new System.Drawing.Size(792, 80);
            this.uiOutputText.TabIndex = 9;
            this.uiOutputText.TabStop = false;
            this.uiOutputText.Text = "";
            // 
            // uiMainMenu
            // 
            this.uiMainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                        this.uiFileMenuItem,
                                                                                        this.uiSketchMenuItem});
            // 
            // uiFileMenuItem
            // 
            this.uiFileMenuItem.Index = 0;
            this.uiFileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                       this.uiNewMenuItem,
                                                                                       this.uiOpenMenuItem,
                                                                                       this.uiSaveMenuItem,
                                                                                       this.uiSaveAsMenuItem,
                                                                                       this.uiExportMenuItem,
                                                                                       this.uiExamplesMenuItem});
            this.uiFileMenuItem.Text = "File";
            // 
            // uiNewMenuItem
            // 
            this.uiNewMenuItem.Index = 0;
            this.uiNewMenuItem.Text = "New";
            this.uiNewMenuItem.Click += new System.EventHandler(this.uiNewMenuItem_Click);
            // 
            // uiOpenMenuItem
            // 
            this.uiOpenMenuItem.Index = 1;
            this.uiOpenMenuItem.Text = "Open";
            this.uiOpenMenuItem.Click += new System.EventHandler(this.uiOpenMenuItem_Click);
            // 
            // uiSaveMenuItem
            // 
            this.uiSaveMenuItem.Index = 2;
            this.uiSaveMenuItem.Text = "Save";
            this.uiSaveMenuItem.Click += new System.EventHandler(this.uiSaveMenuItem_Click);
            // 
            // uiSaveAsMenuItem
            // 
            this.uiSaveAsMenuItem.Index = 3;
            this.uiSaveAsMenuItem.Text = "Save as";
            this.uiSaveAsMenuItem.Click += new System.EventHandler(this.uiSaveAsMenuItem_Click);
            // 
            // uiExportMenuItem
            // 
            this.uiExportMenuItem.Index = 4;
            this.uiExportMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                              this.uiExeMenuItem,
                                                                                              this.uiWebMenuItem,
                                                                                              this.uiControlMenuItem});
            this.uiExportMenuItem.Text = "Export";
            // 
            // uiExeMenuItem
            // 
            this.uiExeMenuItem.Index = 0;
            this.uiExeMenuItem.Text = "to Executable";
            this.uiExeMenuItem.Click += new System.EventHandler(this.uiExeMenuItem_Click);
            // 
            // uiWebMenuItem
            // 
            this.uiWebMenuItem.Index = 1;
            this.uiWebMenuItem.Text = "to Web";
            this.uiWebMenuItem.Click += new System.EventHandler(this.uiWebMenuItem_Click);
            // 
            // uiControlMenuItem
            // 
            this.uiControlMenuItem.Index = 2;
            this.uiControlMenuItem.Text = "to .NET User Control";
            this.uiControlMenuItem.Click += new System.EventHandler(this.uiControlMenuItem_Click);
            // 
            // uiExamplesMenuItem
            // 
            this.uiExamplesMenuItem.Index = 5;
            this.uiExamplesMenuItem.Text = "Examples";
            // 
            // uiSketchMenuItem
            // 
            this.uiSketchMenuItem.Index = 1;
            this.uiSketchMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                      this.uiBuildRunMenuItem,
                                                                                      this.uiBuildMenuItem,
                                                                                      this.uiRunMenuItem});
            this.uiSketchMenuItem.Text = "Sketch";
            // 
            // uiBuildRunMenuItem
            // 
            this.uiBuildRunMenuItem.Index = 0;
            this.uiBuildRunMenuItem.Text = "Build and Run";
            this.uiBuildRunMenuItem.Click += new System.EventHandler(this.uiBuildRunMenuItem_Click);
            // 
            // uiBuildMenuItem
            // 
            this.uiBuildMenuItem.Index = 1;
            this.uiBuildMenuItem.Text = "Build";
            this.uiBuildMenuItem.Click += new System.EventHandler(this.uiBuildMenuItem_Click);
            // 
            // uiRunMenuItem
            // 
            this.uiRunMenuItem.Index = 2;
            this.uiRunMenuItem.Text = "Run";
            this.uiRunMenuItem.Click += new System.EventHandler(this.uiRunMenuItem_Click);
            // 
            // uiFolderBrowserDialog
            // 
            this.uiFolderBrowserDialog.Description = "Select Destination Folder:";
            // 
            // uiSaveFileDialog
            // 
            this.uiSaveFileDialog.DefaultExt = "pde";
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(792, 545);
            this.Controls.Add(this.uiBottomPanel);
            this.Controls.Add(this.uiTopPanel);
            this.Menu = this.uiMainMenu;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Processing.NET";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.uiTopPanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.uiBottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// WinForms and its common dialogs need a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main() 
        {
            Application.Run(new MainForm());
        }


        #region Build and Run
        private void BuildRun()
        {
            // Run happens only when parsing succeeded; a parse error leaves its message in the
            // output box.
            if (Build()) Run();
        }

        private bool Build()
        {
            // The output is cleared before parsing so it reflects only this build.
            uiOutputText.Text = "";

            // The syntax key is the syntax entry at the combo box's selected index; with J#
            // present and C# selected, index 1 gives "csharp".
            p = new Parsing.Parser(this.uiInputText.Text, syntax[uiSyntaxComboBox.SelectedIndex], nameExport);
            p.apppath = apppath;
            try
            {
                p.Parse();
            }
            catch (DNPParseException ex)
            {
                // Only DNPParseException is caught and reported; any other exception leaves Build
                // and reaches the caller.
                uiOutputText.Text = ex.Message;
                return false;
            }
            uiOutputText.Text = "Build...Ok";
            return true;
        }

        private void Run()
        {
            // Without the canvas executable in the startup folder, Run returns with no message. It
            // does not check whether the last Build succeeded.
            if (!File.Exists(apppath+"DotNetProcessing.Canvas.exe")) return;

            //Create a new AppDomain for this application.
            AppDomain domain = AppDomain.CreateDomain("MyNewApplicationDomain");
            try
            {
                // ExecuteAssembly runs the executable's entry point and returns only when it
                // finishes, so the calling handler, and the disabled buttons, wait until then.
                domain.ExecuteAssembly(apppath+"DotNetProcessing.Canvas.exe");
            }
            finally
            {
                // Unloading in finally discards the domain and the assemblies it loaded even when
                // the sketch throws, so each Run starts in a fresh domain.
                AppDomain.Unload(domain);
            }
        }

        #endregion

        private void uiBuildRunMenuItem_Click(object sender, System.EventArgs e)
        {
            // The buttons stay disabled while the work runs synchronously on the UI thread.
            DisableButtons();
            BuildRun();
            EnableButtons();
        }

        private void uiBuildMenuItem_Click(object sender, System.EventArgs e)
        {
            DisableButtons();
            Build();
            EnableButtons();
        }

        private void uiRunMenuItem_Click(object sender, System.EventArgs e)
        {
            DisableButtons();
            Run();
            EnableButtons();
        }

        #region Sketch
        private void uiToolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            // Dispatch is by the clicked button's position in the toolbar: 0 builds and runs, 2
            // builds, 3 runs, and position 1 or any other does nothing. Unlike the menu handlers,
            // these paths do not disable the buttons.
            switch (uiToolBar.Buttons.IndexOf(e.Button))
            {
                case 0:
                    BuildRun();
                    break;
                case 2:
                    Build();
                    break;
                case 3:
                    Run();
                    break;
            }
        }


        #endregion

        #region Export
        private void Export(int tipo)
        {
            // The extension is stripped twice, so a file named sketch.cs.pde proposes "sketch";
            // with no file name, both calls give an empty string.
            nameExport = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(fileName));
            nameExport = InputBox.ShowInputBox("Enter Sketch Name:", "", nameExport);

            // An empty answer ends the export before any dialog or build.
            if (nameExport == "") return;

            if (this.uiFolderBrowserDialog.ShowDialog() != DialogResult.OK) { nameExport = ""; return; }

            // The build runs with nameExport already set, so the parser used by p.Export below was
            // created with the chosen name.
            if (!this.Build()) { nameExport = ""; return; }

            folder = this.uiFolderBrowserDialog.SelectedPath + Path.DirectorySeparatorChar + nameExport;
            // An existing target folder is deleted with all its contents only after the user
            // answers Yes; No leaves it in place and abandons the export.
            if (Directory.Exists(folder))
            {
                if (System.Windows.Forms.MessageBox.Show(this, "Directory already exists:\r\n" + folder + "\r\n\r\nOverwrite?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    Directory.Delete(folder, true);
                else
                {
                    nameExport = "";
                    return;
                }
            }

            // tipo comes from the menu handlers: 0 for executable, 1 for web, 2 for user control.
            p.Export(tipo, folder, nameExport);
            // nameExport is cleared, here and on each return above, so later plain builds pass an
            // empty name to the parser again.
            nameExport = "";
            MessageBox.Show("Done!");
        }
        private void uiExeMenuItem_Click(object sender, System.EventArgs e)
        {
            Export(0);
        }

        private void uiWebMenuItem_Click(object sender, System.EventArgs e)
        {
            Export(1);
        }

        private void uiControlMenuItem_Click(object sender, System.EventArgs e)
        {
            Export(2);
        }

        #endregion

        #region Examples


        /// <summary>
        /// Order matters: J# detection comes before PopulateSyntax, which reads JSharpPresent, and
        /// the list is filled before SetJavaSyntax sets an index.
        /// </summary>
        private void MainForm_Load(object sender, System.EventArgs e)
        {
            JSharpPresent = CheckForJSharp();
            if (!JSharpPresent) this.uiJSharpAlertLabel.Visible = true;

            PopulateSyntax();
            SetJavaSyntax();

            this.uiOpenFileDialog.InitialDirectory = apppath+"examples";
            examplesFolder = new DirectoryInfo(apppath+"examples");
            // The Examples menu is built once here, from the folder tree as it stands at startup.
            RecursiveDump(examplesFolder, this.uiExamplesMenuItem);

            
        }

        protected void example_Click(object sender, System.EventArgs e)
        {
            DialogResult dr;

            if (fileChanged)
            {
                dr = System.Windows.Forms.MessageBox.Show(this, "Save changes ?", "caption", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                if (dr == DialogResult.Yes)
                    uiSaveMenuItem_Click(this, null);
                // A Save As that is cancelled leaves fileChanged set, and counts as Cancel.
                if (dr == DialogResult.Cancel || dr == DialogResult.Yes && fileChanged)
                    return;
            }


            // MenuItem.ToString() ends with "Text: " and the item's caption, so the caption is
            // captured from there and used as the key into examplePaths built by RecursiveDump.
            Regex r = new Regex(@"Text: (?<filename>.*)", RegexOptions.IgnoreCase);
            // For a tail of "Text: circle.pde" the group yields "circle.pde", including any "b"
            // suffix that RecursiveDump added, which matches the examplePaths key.
            string filename = r.Match(sender.ToString()).Groups["filename"].Value;
            string fn = (string)examplePaths[filename];

            StreamReader sr = File.OpenText(fn);
            this.uiInputText.Text = sr.ReadToEnd();
            sr.Close();

            // The syntax is chosen by substring, so x.vb.pde, or its suffixed form x.vb.pdeb,
            // selects VB.NET; any other name falls back to the Java choice.
            if (filename.IndexOf(".vb.pde") != -1)
                this.SetVBSyntax();
            else if (filename.IndexOf(".cs.pde") != -1)
                this.SetCSSyntax();
            else
                this.SetJavaSyntax();

            // Cleared after the text assignment, whose TextChanged event set it again.
            this.fileChanged = false;
            // fileName points at the example itself, so a later Save writes back into the examples
            // folder.
            this.fileName = fn;
        }


        /// <summary>
        /// Builds one menu level. Visible subdirectories come first, alphabetically, each as a
        /// submenu filled by recursion, followed by this folder's .pde files as clickable items.
        /// Because the recursion finishes before this folder's files are added, files in
        /// earlier-sorted subfolders claim the plain names first.
        /// </summary>
        private void RecursiveDump(DirectoryInfo theDir, MenuItem mi)
        {
            FileInfo[] theFiles = theDir.GetFiles("*.pde");
            string suffix; 
            bool added;



            DirectoryInfo[] subDirectories = theDir.GetDirectories();
            SortDirectories(subDirectories);

            for (int i = 0; i < subDirectories.Length; i++)
            {
                // Hidden subdirectories, and everything below them, are left out of the menu.
                if ((subDirectories[i].Attributes&FileAttributes.Hidden)==FileAttributes.Hidden) continue;

                MenuItem m1 = new MenuItem(subDirectories[i].Name);
                mi.MenuItems.Add(m1);
                RecursiveDump(subDirectories[i], m1);
            }

            SortFiles(theFiles);

            for (int i = 0; i < theFiles.Length; i++)
            {
                added = false;
                suffix = "";
                // Hashtable.Add throws on a duplicate key, so a name already used anywhere in the
                // tree gets "b" appended until it is unique: a second circle.pde becomes
                // circle.pdeb, a third circle.pdebb. The menu caption carries the same suffix, so
                // caption and key stay equal.
                while (!added)
                {
                    added = true;
                    try 
                    {
                        examplePaths.Add(theFiles[i].Name + suffix, theDir.FullName + Path.DirectorySeparatorChar + theFiles[i].Name); 
                        MenuItem m2 = new MenuItem(theFiles[i].Name + suffix, new EventHandler(this.example_Click));
                        mi.MenuItems.Add(m2);
                    }
                    catch {suffix = suffix + "b";added=false;}
                }
            }

        }




        /// <summary>
        /// Sorts the array in place by Name, through an ArrayList and DirectoryNameComparer; the
        /// caller's array is overwritten with the sorted order.
        /// </summary>
        private void SortDirectories(DirectoryInfo[] subDirectories)
        {
            //Let's use ArrayList.Sort to sort in alpfabetical order
            ArrayList a = new ArrayList();
            //Copy into an ArrayList
            foreach (DirectoryInfo di in subDirectories)
                a.Add(di);
            //We need to create our own IComparer for sorting
            IComparer myComparer = new DirectoryNameComparer();
            //This does the actual sorting
            a.Sort(myComparer);

            //Copy the sorted items back into the array
            int i;
            for (i = 0; i < a.Count; i++)
                subDirectories[i] = (DirectoryInfo)a[i];
        }


        /// <summary>
        /// The same in-place sort for files, by Name with FileNameComparer.
        /// </summary>
        private void SortFiles(FileInfo[] files)
        {
            //Let's use ArrayList.Sort to sort in alpfabetical order
            ArrayList a = new ArrayList();
            //Copy into an ArrayList
            foreach (FileInfo di in files)
                a.Add(di);
            //We need to create our own IComparer for sorting
            IComparer myComparer = new FileNameComparer();
            //This does the actual sorting
            a.Sort(myComparer);

            //Copy the sorted items back into the array
            int i;
            for (i = 0; i < a.Count; i++)
                files[i] = (FileInfo)a[i];
        }


        //Here is our Sorting class
        public class DirectoryNameComparer : IComparer
        {
            int IComparer.Compare(Object x, Object y)
            {
                // String.Compare with no options is culture-sensitive and case-sensitive, so the
                // order follows the current culture's rules.
                return String.Compare(((DirectoryInfo)x).Name,
                    ((DirectoryInfo)y).Name);
            }

        }

        public class FileNameComparer : IComparer
        {
            int IComparer.Compare(Object x, Object y)
            {
                return String.Compare(((FileInfo)x).Name,
                    ((FileInfo)y).Name);
            }
        }
        #endregion

        private void uiInputText_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // F5 builds and runs without disabling the buttons.
            if (e.KeyCode == Keys.F5) BuildRun();
            // F6 parses every sketch under examples/all and writes the result lists.
            if (e.KeyCode == Keys.F6) CheckExamples();
        }


        /// <summary>
        /// Items and keys are added in the same order, so combo index i maps to syntax[i]; J# takes
        /// slot 0 only when present, which shifts the others up by one.
        /// </summary>
        private void PopulateSyntax()
        {
            int i=0;
            syntax = new string[4];
            if (JSharpPresent)
            {
                this.uiSyntaxComboBox.Items.Add("J#");
                syntax[i] = "jsharp";
                i++;
            }
            this.uiSyntaxComboBox.Items.Add("C#");
            syntax[i] = "csharp";
            i++;
            this.uiSyntaxComboBox.Items.Add("VB.NET");
            syntax[i] = "vb";
            i++;
            this.uiSyntaxComboBox.Items.Add("Java Emulation");
            syntax[i] = "jcsharp";
        }

        private bool CheckForJSharp()
        {
            // LoadWithPartialName returns null when no assembly of that name is found, which is
            // read as J# being absent.
            Assembly a = Assembly.LoadWithPartialName("VJSharpCodeProvider");
            if (a == null) return false;
            return true; 

        }

        /// <summary>
        /// Selects the Java option: J# at index 0 when present, otherwise Java Emulation, which
        /// then sits at index 2.
        /// </summary>
        private void SetJavaSyntax()
        {
            if (JSharpPresent) 
                this.uiSyntaxComboBox.SelectedIndex = 0;
            else
                this.uiSyntaxComboBox.SelectedIndex = 2;
        }

        /// <summary>
        /// C# is at index 1 with J# present and at index 0 without.
        /// </summary>
        private void SetCSSyntax()
        {
            if (JSharpPresent) 
                this.uiSyntaxComboBox.SelectedIndex = 1;
            else
                this.uiSyntaxComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// VB.NET sits one place after C# in either layout.
        /// </summary>
        private void SetVBSyntax()
        {
            if (JSharpPresent)
                this.uiSyntaxComboBox.SelectedIndex = 2;
            else
                this.uiSyntaxComboBox.SelectedIndex = 1;
        }
 
 
        /// <summary>
        /// Parses every sketch under the program's examples/all with the syntax selected right now.
        /// Every file name goes to all.txt and each one that fails to parse goes to notworking.txt;
        /// both files are created in the working directory.
        /// </summary>
        private void CheckExamples()
        {
            notWorkingWriter = new StreamWriter("notworking.txt");
            allWriter = new StreamWriter("all.txt");
            examplesFolder = new DirectoryInfo(apppath + "examples" + Path.DirectorySeparatorChar + "all");
            RecursiveCheck(examplesFolder);
            notWorkingWriter.Close();
            allWriter.Close();
            this.uiOutputText.Text = "";
        }

        /// <summary>
        /// Shared by CheckExamples and RecursiveCheck; the writers are open only for the length of
        /// one CheckExamples call.
        /// </summary>
        StreamWriter notWorkingWriter;
        StreamWriter allWriter;
        StreamReader sr;
        string s;
        /// <summary>
        /// Walks visible subdirectories first, unsorted, then parses each .pde file here with a
        /// fresh parser and an empty export name, recording failures without stopping the walk.
        /// </summary>
        private void RecursiveCheck(DirectoryInfo theDir)
        {
            DirectoryInfo[] subDirectories = theDir.GetDirectories();

            for (int i = 0; i < subDirectories.Length; i++)
            {
                if ((subDirectories[i].Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) continue;
                RecursiveCheck(subDirectories[i]);
            }

            foreach (FileInfo theFile in theDir.GetFiles("*.pde"))
            {
                sr = File.OpenText(theDir.FullName + Path.DirectorySeparatorChar + theFile.Name);
                s = sr.ReadToEnd();
                sr.Close();
                this.uiOutputText.Text = theFile.Name;
                // Lets the form repaint so the current file name shows during the long synchronous
                // walk.
                Application.DoEvents();
                p = new Parsing.Parser(s, syntax[this.uiSyntaxComboBox.SelectedIndex], "");
                p.apppath = apppath;
                allWriter.WriteLine(theFile.Name);
                try
                {
                    p.Parse();
                }
                catch (DNPParseException ex)
                {
                    // Only DNPParseException is caught; the file name goes to notworking.txt and
                    // the walk continues.
                    this.uiOutputText.Text = ex.Message;
                    notWorkingWriter.WriteLine(theFile.Name);
                }

            }
        }

        private void uiNewMenuItem_Click(object sender, System.EventArgs e)
        {
            DialogResult dr;

            if (fileChanged)
            {
                dr = System.Windows.Forms.MessageBox.Show(this, "Save changes ?", "caption", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                if (dr == DialogResult.Yes)
                    uiSaveMenuItem_Click(this, null);
                // A Save As that is cancelled leaves fileChanged set, and counts as Cancel.
                if (dr == DialogResult.Cancel || dr == DialogResult.Yes && fileChanged)
                    return;
            }

            // The text is cleared before fileChanged is reset, since the assignment raises
            // TextChanged.
            this.uiInputText.Text = "";
            this.fileName = "";
            this.fileChanged = false;
        }

        private void uiOpenMenuItem_Click(object sender, System.EventArgs e)
        {
            DialogResult dr;

            if (fileChanged)
            {
                dr = System.Windows.Forms.MessageBox.Show(this, "Save changes ?", "caption", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                if (dr == DialogResult.Yes)
                    uiSaveMenuItem_Click(this, null);
                // A Save As that is cancelled leaves fileChanged set, and counts as Cancel.
                if (dr == DialogResult.Cancel || dr == DialogResult.Yes && fileChanged)
                    return;
            }

            // Cancelling the dialog keeps the current text; by then any Yes answer has already
            // saved it.
            if (this.uiOpenFileDialog.ShowDialog() != DialogResult.OK) return;

            StreamReader sr = File.OpenText(this.uiOpenFileDialog.FileName);
            string st = sr.ReadToEnd();
            sr.Close();

            this.uiInputText.Text = st;
            this.fileName = this.uiOpenFileDialog.FileName;
            // Reset after the text assignment, whose TextChanged event set it again.
            this.fileChanged = false;

            // The same name-based syntax choice as for examples: .vb.pde gives VB.NET, .cs.pde
            // gives C#, anything else the Java option.
            if (fileName.IndexOf(".vb.pde") != -1)
                this.SetVBSyntax();
            else if (fileName.IndexOf(".cs.pde") != -1)
                this.SetCSSyntax();
            else
                this.SetJavaSyntax();
        }

        private void uiSaveMenuItem_Click(object sender, System.EventArgs e)
        {
            // An unsaved sketch goes through Save As, which leaves fileChanged set if its dialog
            // is cancelled; the save prompts depend on that.
            if (fileName=="")
                this.uiSaveAsMenuItem_Click(this, null);
            else
            {
                // A StreamWriter opened on a path creates the file or overwrites it.
                StreamWriter sw = new StreamWriter(this.fileName);
                sw.Write(this.uiInputText.Text);
                sw.Close();
                this.fileChanged = false;
            }
        }


        private void uiSaveAsMenuItem_Click(object sender, System.EventArgs e)
        {
            // Cancel returns before anything changes, so fileName and fileChanged keep their old
            // values.
            if (this.uiSaveFileDialog.ShowDialog() != DialogResult.OK) return;

            StreamWriter sw = new StreamWriter(this.uiSaveFileDialog.FileName);
            sw.Write(this.uiInputText.Text);
            sw.Close();
            // Later plain saves go to this path.
            this.fileName = this.uiSaveFileDialog.FileName;
            this.fileChanged = false;
        }

        private void uiInputText_TextChanged(object sender, System.EventArgs e)
        {
            // Any change, typed or set in code, marks the sketch as unsaved.
            this.fileChanged = true;
        }

        /// <summary>
        /// Setting Cancel keeps the form open, as does Yes when its Save As is cancelled. Choosing No
        /// closes it without saving.
        /// </summary>
        private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DialogResult dr;

            if (fileChanged)
            {
                dr = System.Windows.Forms.MessageBox.Show(this, "Save changes ?", "caption", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                if (dr == DialogResult.Yes)
                    uiSaveMenuItem_Click(this, null);
                // A Save As that is cancelled leaves fileChanged set, and counts as Cancel.
                if (dr == DialogResult.Cancel || dr == DialogResult.Yes && fileChanged)
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Only the three panel buttons are affected; the menu items and the F5 and F6 keys stay
        /// active.
        /// </summary>
        private void DisableButtons()
        {
            this.uiBuildRunButton.Enabled = false;
            this.uiBuildButton.Enabled = false;
            this.uiRunButton.Enabled = false;
        }

        private void EnableButtons()
        {
            this.uiBuildRunButton.Enabled = true;
            this.uiBuildButton.Enabled = true;
            this.uiRunButton.Enabled = true;
        }

    }
}
