using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.CSharp;
using Microsoft.VisualBasic;

using DotNetProcessing.Common;

namespace DotNetProcessing.Parsing
{
    /// <summary>
    /// Wraps a sketch, a class body in one of PopulateSyntax's syntaxes, in a public class deriving
    /// from Canvas with a Main that shows it, and compiles it with the language's CodeDom provider.
    /// </summary>
    public class Parser
    {
        public string apppath;

        string source;
        string syntax;
        string className;
        string code;
        int headerLines;
        CodeDomProvider provider;

        public Parser(string source, string syntax, string nameExport)
        {
            this.source = source;
            this.syntax = syntax;
            this.className = nameExport == "" ? "Sketch" : nameExport;
        }

        /// <summary>
        /// Compiles the sketch into apppath + "DotNetProcessing.Canvas.exe". Throws
        /// DNPParseException with each error and its line in the sketch text.
        /// </summary>
        public void Parse()
        {
            string header, footer, body = source;
            if (syntax == "vb")
            {
                header = "Imports System\r\nImports DotNetProcessing.Common\r\nPublic Class " + className + "\r\nInherits Canvas\r\n";
                footer = "\r\nPublic Shared Sub Main()\r\nCanvas.Run(New " + className + "())\r\nEnd Sub\r\nEnd Class\r\n";
                provider = new VBCodeProvider();
            }
            else if (syntax == "jsharp")
            {
                // Created by reflection: the J# provider is only present where J# is installed.
                header = "import DotNetProcessing.Common.*;\r\npublic class " + className + " extends Canvas {\r\n";
                footer = "\r\npublic static void main(String[] args) { Canvas.Run(new " + className + "()); }\r\n}\r\n";
                provider = (CodeDomProvider)Activator.CreateInstance(Assembly.LoadWithPartialName("VJSharpCodeProvider").GetType("Microsoft.VJSharp.VJSharpCodeProvider"));
            }
            else
            {
                if (syntax == "jcsharp") body = EmulateJava(body);
                header = "using System;\r\nusing System.Collections;\r\nusing DotNetProcessing.Common;\r\npublic class " + className + " : Canvas {\r\n";
                footer = "\r\npublic static void Main() { Canvas.Run(new " + className + "()); }\r\n}\r\n";
                provider = new CSharpCodeProvider();
            }
            headerLines = header.Split('\n').Length - 1;
            code = header + body + footer;
            Compile(apppath + "DotNetProcessing.Canvas.exe", true);
        }

        /// <summary>
        /// Compiles the source of the last Parse into folder: 0 name.exe, 1 name.dll and a page
        /// name.html that embeds it, 2 name.dll, a UserControl; DotNetProcessing.Common.dll goes
        /// beside it.
        /// </summary>
        public void Export(int tipo, string folder, string name)
        {
            string output = folder + Path.DirectorySeparatorChar + name;
            Directory.CreateDirectory(folder);
            Compile(output + (tipo == 0 ? ".exe" : ".dll"), tipo == 0);
            File.Copy(apppath + "DotNetProcessing.Common.dll", folder + Path.DirectorySeparatorChar + "DotNetProcessing.Common.dll", true);
            if (tipo != 1) return;

            Match size = Regex.Match(source, @"size\s*\(\s*(\d+)\s*,\s*(\d+)\s*\)");
            string width = size.Success ? size.Groups[1].Value : "100";
            string height = size.Success ? size.Groups[2].Value : "100";
            File.WriteAllText(output + ".html", "<html>\r\n<body>\r\n<object classid=\"" + name + ".dll#" + name + "\" width=\"" + width + "\" height=\"" + height + "\"></object>\r\n</body>\r\n</html>\r\n");
        }

        void Compile(string output, bool executable)
        {
            CompilerParameters parameters = new CompilerParameters(new string[] { "System.dll", "System.Drawing.dll", "System.Windows.Forms.dll", apppath + "DotNetProcessing.Common.dll" }, output);
            parameters.GenerateExecutable = executable;
            CompilerResults results = provider.CompileAssemblyFromSource(parameters, code);

            string message = "";
            foreach (CompilerError error in results.Errors)
                if (!error.IsWarning) message += "Line " + (error.Line - headerLines) + ": " + error.ErrorText + "\r\n";
            if (message != "") throw new DNPParseException(message);
        }

        /// <summary>
        /// Rewrites the Java-like sketch text to C#, outside string and character literals,
        /// keeping its lines where they are.
        /// </summary>
        static string EmulateJava(string text)
        {
            string[] parts = Regex.Split(text, @"(""(?:\\.|[^""\\])*""|'(?:\\.|[^'\\])*')");
            for (int i = 0; i < parts.Length; i += 2)
            {
                string s = parts[i];
                s = Regex.Replace(s, @"\bboolean\b", "bool");
                s = Regex.Replace(s, @"(?<![\w.])(\d+\.\d+|\.\d+)(?![\w.])", "$1f");
                s = Regex.Replace(s, @"\bfinal\b[ \t]*", "");
                s = Regex.Replace(s, @"(\bextends\s+[\w.]+\s+)implements\b", "$1,");
                s = Regex.Replace(s, @"\b(extends|implements)\b", ":");
                s = Regex.Replace(s, @"\binstanceof\b", "is");
                s = Regex.Replace(s, @"\.length\b(?!\s*\()", ".Length");
                parts[i] = s;
            }
            return string.Join("", parts);
        }
    }
}
