/*
 * Drives the static General class from the command line. Main picks the Usage entry whose first
 * word is the command and checks the argument count. It then runs that one job, and List prints
 * the install path, templates, sources with their sinks, and sinks with priorities, as General's
 * queries report them. The put-template and add-sink-key jobs write the template folder, DLL copy
 * and registry keys directly, so the General calls can be tried on their own. A bad command or too
 * few arguments prints the usage and returns 1; any other run ends with the listing and returns 0.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace MelroRia.Config.Example
{
    // Plays the part of MelroRia's configuration program: one command word a job,
    // then prints what General's queries return.
    class Program
    {
        /// <summary>
        /// Each entry's first word is the command Main matches, and its count of '&lt;' marks is
        /// the number of arguments Main requires, so editing an entry changes both checks.
        /// </summary>
        static readonly string[] Usage =
        {
            "install-path <folder>              set MelroRia's install path",
            "put-template <template>            put a template in place as its installer would",
            "add-sink-key <sink> <priority>     register a sink as its installer would",
            "install <template>                 General.InstallSource",
            "create <template> <source>         General.InstantiateSourceFromTemplate",
            "configure <source>                 General.ConfigureSource (the dialog opens)",
            "rename <source> <new name>         General.RenameSource",
            "add-sink <sink> <source>           General.AddSink",
            "delete-sink <sink> <source>        General.DeleteSink",
            "delete <source>                    General.DeleteSource",
            "uninstall <template>               General.UninstallSource",
            "copy-module <file> <destination>   General.CopyModule",
            "list                               print the configuration",
        };

        /// <summary>
        /// Dialogs, such as the one the configure job opens, need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // With no arguments the command is empty, which matches no Usage entry, so the usage
            // is printed.
            string command = args.Length > 0 ? args[0] : "";
            string usage = Array.Find(Usage, u => u.Split(' ')[0] == command);
            // The arguments after the command must number at least the placeholders: splitting the
            // rename entry on '<' gives 3 parts, so 2 arguments are needed; extra arguments are
            // ignored.
            if (usage == null || args.Length - 1 < usage.Split('<').Length - 1)
            {
                Console.WriteLine("usage: ConfigExample <command>, one of:");
                foreach (string line in Usage)
                    Console.WriteLine("  " + line);
                return 1;
            }

            switch (command)
            {
                case "install-path":
                    // The path is stored in full, so a relative folder is resolved against the
                    // current directory first.
                    General.SetInstallPath(Path.GetFullPath(args[1]));
                    break;
                case "put-template":
                    // The template's folder is named after the template, under the templates
                    // directory; CreateDirectory does nothing if the folder already exists.
                    string folder = General.GetSourceTemplatesDirectory() + @"\" + args[1];
                    Directory.CreateDirectory(folder);
                    string dll = General.MakeConfigDLLName(args[1]);
                    // The DLL named by MakeConfigDLLName must sit beside this program, and true
                    // overwrites a copy left by an earlier run.
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), folder + @"\" + dll, true);
                    // The key is named after the template, and its Type value holds that same
                    // name.
                    Registry.LocalMachine.CreateSubKey(General.GetSourcesTemplatesRegPath() + @"\" + args[1]).SetValue("Type", args[1]);
                    break;
                case "add-sink-key":
                    // CreateSubKey runs before int.Parse, so a non-numeric priority throws after
                    // the key exists and leaves it with no Priority value.
                    Registry.LocalMachine.CreateSubKey(General.GetSinksRootRegPath() + @"\" + args[1]).SetValue("Priority", int.Parse(args[2]));
                    break;
                case "install":
                    General.InstallSource(args[1]);
                    break;
                case "create":
                    Console.WriteLine("InstantiateSourceFromTemplate: " + General.InstantiateSourceFromTemplate(args[1], args[2]));
                    break;
                case "configure":
                    General.ConfigureSource(args[1]);
                    break;
                case "rename":
                    General.RenameSource(args[1], args[2]);
                    break;
                case "add-sink":
                    Console.WriteLine("AddSink: " + General.AddSink(args[1], args[2]));
                    break;
                case "delete-sink":
                    General.DeleteSink(args[1], args[2]);
                    break;
                case "delete":
                    General.DeleteSource(args[1]);
                    break;
                case "uninstall":
                    General.UninstallSource(args[1]);
                    break;
                case "copy-module":
                    General.CopyModule(args[1], args[2]);
                    // The version is read after the copy, so it shows what CopyModule left at the
                    // destination.
                    Console.WriteLine(args[2] + " now has file version " + System.Diagnostics.FileVersionInfo.GetVersionInfo(args[2]).FileVersion);
                    break;
            }
            // The listing runs after every job, so each command shows its effect.
            List();
            return 0;
        }

        /// <summary>
        /// GetSourceNames and GetSinkNames are replaced by empty arrays when null; Join copes with
        /// null from the other queries.
        /// </summary>
        static void List()
        {
            Console.WriteLine("install path: " + General.GetInstallPath());
            Console.WriteLine("templates: " + Join(General.GetInstalledSourceTemplates()));
            foreach (string source in General.GetSourceNames() ?? new string[0])
                Console.WriteLine("source " + source + ": template " + General.GetSourceTemplate(source) +
                    ", sinks " + Join(General.GetSinksOfSource(source)));
            string[] sinks = General.GetSinkNames() ?? new string[0];
            Console.WriteLine("sinks: " + Join(Array.ConvertAll(sinks, s => s + " (priority " + General.GetSinkPriority(s) + ")")));
            Console.WriteLine("used sinks: " + Join(General.GetAllUsedSinks()));
            // Unused sinks pass through SortSinksOnPriority before they are printed.
            Console.WriteLine("unused sinks by priority: " + Join(General.SortSinksOnPriority(General.GetAllUnusedSinks())));
        }

        static string Join(string[] names)
        {
            // Null and empty lists both print as (none).
            return names == null || names.Length == 0 ? "(none)" : string.Join(", ", names);
        }
    }
}
