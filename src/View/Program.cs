/*
 * Entry point that, before the form runs, loads freeimage.dll from the x64 or x86 folder under the
 * startup directory, choosing the folder by process bitness. It then stores the arguments and runs
 * Form1. Any exception that reaches it is shown in a message box and sets exit code 1. The library
 * is freed once the message loop has ended. The helpers find options by exact token match.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace View
{
    static class Program
    {
        static string[] args = new string[] { };
        internal static string[] Args {
            get {
                // Returns a clone so callers cannot alter the stored array. It starts as an empty
                // array until Main assigns it.
                return args.Clone() as string[];
            }
            private set {
                args = value;
            }
        }

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32", SetLastError = true)]
        internal static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            IntPtr hdllModule = IntPtr.Zero;
            try {
                int addrSize = IntPtr.Size * 8;
                string fiPath = "";
                // There is no default case, so on any other size fiPath stays "", File.Exists is
                // false and nothing is loaded.
                switch (addrSize) {
                    case 64:
                        fiPath = Application.StartupPath + "\\x64\\freeimage.dll";
                        break;
                    case 32:
                        fiPath = Application.StartupPath + "\\x86\\freeimage.dll";
                        break;
                }
                if (System.IO.File.Exists(fiPath)) {
                    // Loading by full path puts this copy in the process, so a later load of
                    // freeimage.dll by name can resolve to it. A failed load returns IntPtr.Zero,
                    // and the finally block then skips freeing.
                    hdllModule = LoadLibrary(fiPath);
                }

                Program.Args = args;
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
                Environment.ExitCode = 1;
            }
            finally {
                if (hdllModule != IntPtr.Zero) {
                    FreeLibrary(hdllModule);
                }
            }
        }

        /// <summary>
        /// Returns the token after the first exact, case-sensitive match. For example, {"-s","2"}
        /// with "-s" gives "2", while {"x","-s"} gives null because "-s" is the last token.
        /// </summary>
        internal static string GetOption(string[] args, string optionName)
        {
            if (args == null)
                throw new ArgumentNullException("args");
            if (string.IsNullOrEmpty(optionName))
                throw new ArgumentException("Argumet is null or empty.", "optionName");

            string value = null;
            for (int i = 0; i < args.Length; i++) {
                if (args[i] == optionName) {
                    if (i + 1 >= args.Length) {
                        break;
                    }
                    value = args[i + 1];
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// True if any element equals optionName exactly; no value after it is required.
        /// </summary>
        internal static bool IsOptionDefined(string[] args, string optionName)
        {
            if (args == null)
                throw new ArgumentNullException("args");
            if (string.IsNullOrEmpty(optionName))
                throw new ArgumentException("Argumet is null or empty.", "optionName");

            bool defined = false;
            for (int i = 0; i < args.Length; i++) {
                if (args[i] == optionName) {
                    defined = true;
                    break;
                }
            }
            return defined;
        }
    }
}
