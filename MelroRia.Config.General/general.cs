/*
 * Static helpers that manage data sources created from installed templates, using a registry
 * layout under HKEY_LOCAL_MACHINE and matching directories under the install path. Templates live
 * under Templates\Sources, each with a Type value. Creating a source copies a template's key and
 * directory to Sources\<name>, runs the DLL's PreConfigureSource in a throwaway AppDomain, then
 * links the highest-priority unused sink. Deleting or uninstalling first stops the Windows service
 * so loaded DLLs are released, runs PreDeleteSource the same way, removes directory and key, and
 * restarts the service if it had been running. Sinks are registered under a global Sinks key with
 * a Priority value and referenced by name under each source's Sinks subkey.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.ServiceProcess;
 
using System.Globalization;
using System.Security.Policy;
using System.Reflection;


namespace MelroRia.Config
{
    public class General
    {
        // *** Static things
        static String ServiceName = "MelroRia Server";
        /// <summary>
        /// Upper bound for WaitForStatus in StopService and StartService; a timeout there is
        /// swallowed and the code carries on.
        /// </summary>
        static TimeSpan ServiceStopTimeout = TimeSpan.FromSeconds(30);


        // Protected class for storing sinks and their priority
        protected class SinkElement : IComparable
        {
            public String Name;
            public int Priority;

            /// <summary>
            /// Sorts in descending priority: for priorities 5 and 2, comparing the 5 element with
            /// the 2 element gives 2 - 5 = -3, so the 5 comes first. Comparing with null or any
            /// other type throws.
            /// </summary>
            public int CompareTo(Object obj)
            {
                if (obj is SinkElement)
                {
                    SinkElement tmp = (SinkElement)obj;
                    return tmp.Priority - this.Priority;
                }

                throw new ArgumentException("Object is not a SinkElement");
            }


        }


        // *** PATH Definer
        public static string GetRootRegistryPath()
        {
            // All registry path builders below start from this key, and the paths are opened under
            // HKEY_LOCAL_MACHINE.
            return "SOFTWARE\\TorteTix\\MelroRia";
        }

        public static string GetSourcesRootRegPath()
        {
            return GetRootRegistryPath() + @"\Sources";
        }

        public static string GetSourceRegPath(string source_name)
        {
            // Per-source key; it holds the Type value copied from its template and, beneath it,
            // the Sinks subkey.
            return GetSourcesRootRegPath() + @"\" + source_name;

        }

        public static string GetSourcesSinksRegPath(string source_name)
        {
            return GetSourcesRootRegPath() + @"\" + source_name + @"\Sinks";
        }

        public static string GetSourcesTemplatesRegPath()
        {
            return GetRootRegistryPath() + @"\Templates\Sources";
        }

        public static string GetSinksRootRegPath()
        {
            return GetRootRegistryPath() + @"\Sinks";
        }

        public static string GetSourceTemplatesDirectory()
        {
            // Directory paths come from the Install Path registry value, so they become
            // root-relative paths such as \Templates\Sources when that value is missing or empty.
            return General.GetInstallPath() + @"\Templates\Sources";
        }

        public static string GetSourcesDirectory()
        {
            return GetInstallPath() + @"\Sources";
        }

        public static string GetSourceDirectory(string source_name)
        {
            return GetSourcesDirectory() + @"\" + source_name;
        }

        // **********************
        // Template-specific naming definers
        public static string MakeConfigDLLName(string template_name)
        {
            // File name of a template's configuration DLL; the template name keeps its case here,
            // while MakeConfigClassName lowercases it.
            return "MelroRia." + template_name + ".Config.dll";
        }

        public static string MakeConfigClassName(string template_name)
        {
            return "MelroRia." + template_name.ToLower() + ".Configuration";
        }

        // ****************************************
        // Queries of registry
        public static string[] GetSourceNames()
        {
            // Returns the subkey names under Sources, or null when that key does not exist;
            // callers check for null.
            string[] retVal = null;
            string fullKey = GetSourcesRootRegPath();
            RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(fullKey);
            if (rootKey != null)
            {
                retVal = rootKey.GetSubKeyNames();
            }
            return retVal;
        }

        public static string[] GetSinkNames()
        {

            string[] retVal = null;
            string fullKey = GetSinksRootRegPath();
            RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(fullKey);
            if (rootKey != null)
            {
                retVal = rootKey.GetSubKeyNames();
            }
            return retVal;
        }




        /// <summary>
        /// Returns each template's Type value rather than its subkey name, with Unknown for a
        /// subkey lacking it; null when the templates key is missing.
        /// </summary>
        public static string[] GetInstalledSourceTemplates()
        {
            string[] retVal = null;
            string fullKey = GetSourcesTemplatesRegPath();
            RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(fullKey);
            if (rootKey != null)
            {
                string[] regKeys = rootKey.GetSubKeyNames();
                if (regKeys != null)
                {
                    retVal = new string[regKeys.Length];
                    for (int i = 0; i < regKeys.Length; i++)
                    {
                        string regKey = fullKey + "\\" + regKeys[i];
                        retVal[i] = General.GetRegistryValue(regKey, "Type", "Unknown");
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads the Type value copied from the template when the source was instantiated; Unknown
        /// when the source or the value is missing.
        /// </summary>
        public static string GetSourceTemplate(string source_name)
        {
            string regKey = GetSourcesRootRegPath() + @"\" + source_name;
            string retVal = General.GetRegistryValue(regKey, "Type", "Unknown");
            return retVal;
        }


        /// <summary>
        /// Sink names attached to one source, taken from the subkey names of its Sinks key; null if
        /// that key is absent.
        /// </summary>
        public static string[] GetSinksOfSource(string source_name)
        {
            string[] retVal = null;
            string fullKey = GetSourcesSinksRegPath(source_name);
            RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(fullKey);
            if (rootKey != null)
            {
                retVal = rootKey.GetSubKeyNames();
            }
            return retVal;
        }

        /// <summary>
        /// Collects the sinks of every source into one array that is never null and may be empty; a
        /// sink attached to two sources appears twice.
        /// </summary>
        public static string[] GetAllUsedSinks()
        {
            ArrayList retVal = new ArrayList();

            string[] sources_names = GetSourceNames();

            if (sources_names != null)
            {
                for (int i = 0; i < sources_names.Length; i++)
                {
                    string[] sinks_names = GetSinksOfSource(sources_names[i]);
                    if (sinks_names != null)
                    {
                        for (int j = 0; j < sinks_names.Length; j++)
                        {
                            retVal.Add(sinks_names[j]);
                        }
                    }
                }
            }

            string[] ret_string = new string[retVal.Count];
            retVal.CopyTo(ret_string);

            return ret_string;
        }

        /// <summary>
        /// Returns registered sinks that no source uses, comparing names case-insensitively; for
        /// example, global sinks A and B with a source using sink a gives just B. Returns an empty
        /// array, not null, when no sinks are registered.
        /// </summary>
        public static string[] GetAllUnusedSinks()
        {
            ArrayList retVal = new ArrayList();

            string[] used_sinks = GetAllUsedSinks();
            string[] all_sinks = GetSinkNames();
            if (used_sinks != null && all_sinks != null)
            {
                for (int i = 0; i < all_sinks.Length; i++)
                {
                    bool found = false;
                    for (int j = 0; j < used_sinks.Length; j++)
                    {
                        if (used_sinks[j].ToLower() == all_sinks[i].ToLower())
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        retVal.Add(all_sinks[i]);
                    }
                }
            }

            string[] ret_string = new string[retVal.Count];
            retVal.CopyTo(ret_string);                   

            return ret_string;
        }

        /// <summary>
        /// Priority value of a registered sink, or 0 when the sink key or value is missing; a
        /// non-integer value makes the int cast throw.
        /// </summary>
        public static int GetSinkPriority(string sink_name)
        {
              
            string regKey = GetSinksRootRegPath() + @"\" + sink_name;
            return General.GetRegistryValue(regKey, "Priority", 0);
        }

        /// <summary>
        /// Drops sinks whose priority is 0 and sorts the rest highest first via SinkElement; for
        /// example, A=3, B=0, C=7 gives C, A. The input must not be null.
        /// </summary>
        public static string[] SortSinksOnPriority(string[] sink_list)
        {
            ArrayList retVal = new ArrayList();

            for (int i = 0; i < sink_list.Length; i++)
            {
                int priority = GetSinkPriority(sink_list[i]);
                if (priority != 0)
                {
                    SinkElement new_element = new SinkElement();
                    new_element.Name = sink_list[i];
                    new_element.Priority = priority;
                    retVal.Add(new_element);
                }
            }

            retVal.Sort();

            string[] ret_string = new string[retVal.Count];
            for (int j = 0; j < retVal.Count; j++)
                ret_string[j] = ((SinkElement)retVal[j]).Name;

            return ret_string;
        }

        /// <summary>
        /// Finds the template whose Type value matches template_name case-insensitively. It returns
        /// that template's parent key (opened read-only and left open), its subkey name, and its
        /// directory, which is named after the subkey rather than the Type. Returns false with all
        /// outputs null when nothing matches or the key is missing.
        /// </summary>
        public static bool GetSourcePathsFromTemplate(string template_name, out RegistryKey reg_parent_key, out string reg_key, out string dir_path)
        {
            bool bRetVal = false;
            reg_parent_key = null;
            reg_key = null;
            dir_path = null;

            string fullKey = GetSourcesTemplatesRegPath();
            RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(fullKey);
            if (rootKey != null)
            {
                string[] regKeys = rootKey.GetSubKeyNames();

                for (int i = 0; i < regKeys.Length; i++)
                {
                    string regKey = fullKey + "\\" + regKeys[i];
                    string templ_name = General.GetRegistryValue(regKey, "Type", "Unknown");
                    if (templ_name.ToLower() == template_name.ToLower())
                    {
                        // Found the wanted template
                        reg_parent_key = rootKey;
                        reg_key = regKeys[i];
                        dir_path = General.GetSourceTemplatesDirectory() + @"\" + regKeys[i];
                        bRetVal = true;
                        break;
                    }
                }
            }
            return bRetVal;
        }

        // ****************************************************
        // ************ Registry access operations  *************
        public static string GetInstallPath()
        {
            // An absent value yields an empty string; one trailing backslash is removed so callers
            // can append paths that begin with a separator, e.g. C:\Prog\ becomes C:\Prog.
            string retVal = General.GetRegistryValue(General.GetRootRegistryPath(), "Install Path", "");
            if (retVal.Length > 0)
            {
                if (retVal[retVal.Length - 1] == '\\')
                {
                    retVal = retVal.Remove(retVal.Length - 1);
                }
            }
            return retVal;
        }
        public static void SetInstallPath(string installPath)
        {
            // Writes to the root key, creating it when missing.
            General.SetRegistryValue(General.GetRootRegistryPath(), "Install Path", installPath);
        }

        /// <summary>
        /// Opens the key read-only and falls back to defaultValue when the key or value is missing;
        /// the string cast throws if the stored value has another type.
        /// </summary>
        public static string GetRegistryValue(string subKey, string valueName, string defaultValue)
        {
            RegistryKey myKey = Registry.LocalMachine.OpenSubKey(subKey);
            if (myKey != null)
            {
                string value = (string)myKey.GetValue(valueName, defaultValue);
                myKey.Close();
                return value;
            }
            return defaultValue;
        }
        /// <summary>
        /// Same lookup for integer values; a DWORD value comes back boxed as int and passes the
        /// cast.
        /// </summary>
        public static int GetRegistryValue(string subKey, string valueName, int defaultValue)
        {
            RegistryKey myKey = Registry.LocalMachine.OpenSubKey(subKey);
            if (myKey != null)
            {
                int value = (int)myKey.GetValue(valueName, defaultValue);
                myKey.Close();
                return value;
            }
            return defaultValue;
        }

        public static void SetRegistryValue(string subKey, string valueName, Object value)
        {
            // CreateSubKey opens the key if it exists, and otherwise creates it along with any
            // missing parents.
            RegistryKey myKey = Registry.LocalMachine.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            myKey.SetValue(valueName, value);
            myKey.Close();
        }

        /// <summary>
        /// Returns true only when both files carry the same file version; commas become dots so a
        /// version written as 1,2,3,4 parses. A file without version info makes this throw.
        /// </summary>
        public static bool CompareFileVersions(string source, string destination)
        {

            bool proceed = true;
            string ver_str1 = FileVersionInfo.GetVersionInfo(source).FileVersion;
            System.Version ver1 = new Version(ver_str1.Replace(',', '.'));
            string ver_str2 = FileVersionInfo.GetVersionInfo(destination).FileVersion;
            System.Version ver2 = new Version(ver_str2.Replace(',', '.'));
            if (!ver1.Equals(ver2))
            {
                proceed = false;
            }
            return proceed;
        }

        /// <summary>
        /// Copies source over destination when the destination is missing or its file version
        /// differs, and skips the copy when the versions match; returns true either way.
        /// </summary>
        public static bool CopyModule(string source, string destination)
        {

            bool proceed = true;
            if (File.Exists(destination) == false)
            {
                proceed = true;
            }
            else
            {
                if (CompareFileVersions(source, destination) == true)
                {
                    proceed = false;
                }
            }
            if (proceed == true)
            {
                File.Copy(source, destination, true);
            }

            return true;
        }

        /// <summary>
        /// Copies the whole key tree to the new name, then deletes the original; false means the
        /// delete failed and both trees now exist. Errors while copying are not caught.
        /// </summary>
        public static bool RenameSubKey(RegistryKey srcParentKey, string srcKeyName, RegistryKey newParentKey, string newKeyName)
        {

            // copy sub key to new location
            CopyKey(srcParentKey, srcKeyName, newParentKey, newKeyName);
            // delete the source
            try
            {
                srcParentKey.DeleteSubKeyTree(srcKeyName);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Creates or opens the destination key and recursively copies values and subkeys into it,
        /// merging with anything already there; returns true unless an exception escapes.
        /// </summary>
        public static bool CopyKey(RegistryKey srcParentKey, string srcKeyName, RegistryKey destParentKey, string destKeyName)
        {
            RegistryKey dstKey = null, srcKey = null;
            dstKey = destParentKey.CreateSubKey(destKeyName);
            srcKey = srcParentKey.OpenSubKey(srcKeyName);
            RecurseCopyKey(srcKey, dstKey);

            return true;
        }
        private static void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            // Copy the current key's properties
            foreach (string valueName in sourceKey.GetValueNames())
            {
                Object objValue = sourceKey.GetValue(valueName);
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                // Passing the value kind keeps types intact, so a DWORD such as Priority is still
                // read back as int by GetRegistryValue.
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            // Copy all child subkeys
            foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName);
                RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName);
                RecurseCopyKey(sourceSubKey, destSubKey);
            }
        }

        /// <summary>
        /// Recursively copies every file and subdirectory of src into dst, creating dst and
        /// overwriting existing files.
        /// </summary>
        public static void CopyDirectory(string src, string dst)
        {
            if (!dst.EndsWith(Path.DirectorySeparatorChar.ToString()))
                dst += Path.DirectorySeparatorChar;
            if (!Directory.Exists(dst))
                Directory.CreateDirectory(dst);
            String[] fileEntries = Directory.GetFileSystemEntries(src);
            foreach (String file in fileEntries)
            {
                if (Directory.Exists(file))
                {
                    // Skips the subdirectory that is dst itself, so copying a folder into one of
                    // its own children does not recurse forever; e.g. src C:\a with dst C:\a\b\
                    // skips entry C:\a\b.
                    if (file + Path.DirectorySeparatorChar != dst)
                    {
                        CopyDirectory(file, dst + Path.GetFileName(file));
                    }
                }
                else
                {
                    File.Copy(file, dst + Path.GetFileName(file), true);
                }
            }
        }

        /// <summary>
        /// Runs the source's PreConfigureSource method in a temporary AppDomain so the
        /// configuration DLL can be unloaded afterwards; the DLL path is built from the source's
        /// Type value and directory.
        /// </summary>
        public static void PreconfigureSource(string source_name)
        {
            AppDomain new_domain = AppDomain.CreateDomain("PreconfigureSource");
            string source_template = GetSourceTemplate(source_name);
            string dll_name = GetSourceDirectory(source_name) + @"\" + MakeConfigDLLName(source_template);
            try
            {
                // Passing three arguments selects the ConfigDLLProxy constructor that hands the
                // source name, registry path and directory to the configuration class.
                ConfigDLLProxy dll_proxy = (ConfigDLLProxy)new_domain.CreateInstanceAndUnwrap
                    ("MelroRia.Config.General", "MelroRia.Config.ConfigDLLProxy", true,
                        BindingFlags.Instance | BindingFlags.Public, null,
                        new Object[3] { dll_name, source_template, source_name }, 
                        System.Globalization.CultureInfo.CurrentCulture, null);

                dll_proxy.CallFunction("PreConfigureSource", null);

            }

            catch{}

            // Any failure inside the try, such as a missing DLL, class or method, is swallowed;
            // the domain is unloaded here whether or not the call succeeded, releasing the DLL
            // file.
            AppDomain.Unload(new_domain);
        }

        /// <summary>
        /// Same pattern as PreconfigureSource, calling PreDeleteSource before DeleteSource removes
        /// the source's directory and key.
        /// </summary>
        public static void PreDeleteSource(string source_name)
        {
            AppDomain new_domain = AppDomain.CreateDomain("PreDeleteSource");

            string source_template = GetSourceTemplate(source_name);
            string dll_name = GetSourceDirectory(source_name) + @"\" + MakeConfigDLLName(source_template);

            try
            {
                ConfigDLLProxy dll_proxy = (ConfigDLLProxy)new_domain.CreateInstanceAndUnwrap
                    ("MelroRia.Config.General", "MelroRia.Config.ConfigDLLProxy", true,
                        BindingFlags.Instance | BindingFlags.Public, null,
                        new Object[3] { dll_name, source_template, source_name },
                        System.Globalization.CultureInfo.CurrentCulture, null);

                dll_proxy.CallFunction("PreDeleteSource", null);
            }
            catch { }

            AppDomain.Unload(new_domain);
        }

        /// <summary>
        /// Same pattern, calling the DLL's ConfigureSource; failures are swallowed and the domain
        /// is unloaded afterwards.
        /// </summary>
        public static void ConfigureSource(string source_name)
        {
            AppDomain new_domain = AppDomain.CreateDomain("ConfigureSource");
            string source_template = GetSourceTemplate(source_name);
            string dll_name = GetSourceDirectory(source_name) + @"\" + MakeConfigDLLName(source_template);
            try
            {
                ConfigDLLProxy dll_proxy = (ConfigDLLProxy)new_domain.CreateInstanceAndUnwrap
                    ("MelroRia.Config.General", "MelroRia.Config.ConfigDLLProxy", true,
                        BindingFlags.Instance | BindingFlags.Public, null,
                        new Object[3] { dll_name, source_template, source_name },
                        System.Globalization.CultureInfo.CurrentCulture, null);

                dll_proxy.CallFunction("ConfigureSource", null);
            }
            catch { }
            AppDomain.Unload(new_domain);
        }

        /// <summary>
        /// Registers a template by creating a key named after template_name. The template's own
        /// DLL, loaded from the templates directory, then fills that key and directory through its
        /// InstallSource method.
        /// </summary>
        public static void InstallSource(string template_name)
        {
            AppDomain new_domain = AppDomain.CreateDomain("InstallSource");

            string regTemplateDst = GetSourcesTemplatesRegPath() + "\\" + template_name;
            string regDirTemplateDst = GetSourceTemplatesDirectory() + "\\" + template_name;

            // Create registration key of source
            Registry.LocalMachine.CreateSubKey(regTemplateDst);

            string dllName = GetSourceTemplatesDirectory() + @"\" + template_name + @"\" +
                                General.MakeConfigDLLName(template_name);

            try
            {
                // Two arguments select the constructor without a source name, since no source
                // instance exists yet.
                ConfigDLLProxy dll_proxy = (ConfigDLLProxy)new_domain.CreateInstanceAndUnwrap
                    ("MelroRia.Config.General", "MelroRia.Config.ConfigDLLProxy", true,
                    BindingFlags.Instance | BindingFlags.Public, null,
                    new Object[2] { dllName, template_name },
                    System.Globalization.CultureInfo.CurrentCulture, null);

                dll_proxy.CallFunction("InstallSource", new Object[2] { regTemplateDst, regDirTemplateDst });
            }
            catch { }

            AppDomain.Unload(new_domain);
        }


        /// <summary>
        /// Stops the service once and deletes every source whose Type matches template_name
        /// case-insensitively. It then removes the template directory and key, and restarts the
        /// service if it had been running.
        /// </summary>
        public static void UninstallSource(string template_name)
        {

            // Stop the server in order the source to be deleted
            bool bRestart = General.IsServiceRunning();
            if (bRestart)
            {
                General.StopService();
            }

            // First of all delete all instances of this source
            string[] source_names = GetSourceNames();

            // DeleteSource finds the service already stopped here, so it neither stops nor
            // restarts it per source; the only restart is at the end.
            if (source_names != null)
            {
                for (int i = 0; i < source_names.Length; i++)
                {
                    string templ_name = GetSourceTemplate(source_names[i]);
                    if (templ_name.ToLower() == template_name.ToLower())
                    {
                        DeleteSource(source_names[i]);
                    }
                }

            }

            // The subkey and directory are named after template_name, matching the names
            // InstallSource created.
            string regKey = GetSourcesTemplatesRegPath() + "\\" + template_name;
            string directory = GetSourceTemplatesDirectory() + "\\" + template_name;


            try
            {
                // The directory is deleted first; if that throws, the registry key is left in
                // place because both share one try.
                Directory.Delete(directory, true);
                Registry.LocalMachine.DeleteSubKeyTree(regKey);
            }
            catch { }

            // Restart the server if it was running before
            if (bRestart)
            {
                General.StartService();
            }
        }

        /// <summary>
        /// Attaches the single highest-priority sink not used by any source; sinks with priority 0
        /// are never chosen, and nothing is added when none remain.
        /// </summary>
        public static void AddDefaultSinksToSource(string source_name)
        {
            string[] sinks = General.GetAllUnusedSinks();
            if (sinks != null)
            {
                // Sort the sinks on priority
                string[] sorted_sinks = General.SortSinksOnPriority(sinks);
                if (sorted_sinks != null && sorted_sinks.Length > 0)
                {
                    // Add the sink with greatest priority
                    General.AddSink(sorted_sinks[0], source_name);
                }
            }
        }

        /// <summary>
        /// Creates a source from a template by copying the template key to Sources\source_name and
        /// its directory into the sources directory. It then preconfigures the source and adds a
        /// default sink. Returns 1 on success, or 0 when no template matches.
        /// </summary>
        public static int InstantiateSourceFromTemplate(string template_name, string source_name)
        {
            int bRetVal = 0;
            Microsoft.Win32.RegistryKey reg_template_src_parent;
            string reg_template_src;
            string dir_template_src;

            // Retrieve the full of the template
            if (General.GetSourcePathsFromTemplate(template_name, out reg_template_src_parent, out reg_template_src, out dir_template_src))
            {
                RegistryKey source_root_parent = Registry.LocalMachine.OpenSubKey(General.GetSourcesRootRegPath(), RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (source_root_parent == null)
                {
                    // The registry doesn't 'like' paths longer than 256 chars
                    // if there are major sub-directories created after that path
                    // registry returns NULL for that reason
                    // So create the path and open it again
                    Registry.LocalMachine.CreateSubKey(General.GetSourcesRootRegPath());
                    source_root_parent = Registry.LocalMachine.OpenSubKey(General.GetSourcesRootRegPath(), RegistryKeyPermissionCheck.ReadWriteSubTree);
                }

                // The copied key carries the template's Type value, which GetSourceTemplate later
                // reads to locate the configuration DLL.
                if (CopyKey(reg_template_src_parent, reg_template_src, source_root_parent, source_name))
                {
                    string destinationPath = General.GetSourcesDirectory() + @"\" + source_name;
                    // Key and directory must both exist before preconfiguration, because
                    // PreconfigureSource builds the DLL path from them.
                    CopyDirectory(dir_template_src, destinationPath);
                    ///////////////////////////////
                    /////////////////////
                    // Preconfigure the source in a new AppDomain to make sure
                    // that the DLL can be unloaded after configuration is done
                    General.PreconfigureSource(source_name);
                    /////////////////////
                    ///////////////////////////////

                    // Add the default sink to the source
                    General.AddDefaultSinksToSource(source_name);
                    bRetVal = 1;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Returns 1 when both the directory and the registry key were removed, or 0 if either
        /// removal threw; the service is restarted either way if it had been running.
        /// </summary>
        public static int DeleteSource(string source_name)
        {
            // Stop the server in order the config dll to be
            // unloaded before directory deletion
            bool bRestart = General.IsServiceRunning();
            if (bRestart)
            {
                General.StopService();
            }
            // Notify the source in a new AppDomain to make sure
            // that the DLL can be unloaded afterwards and
            // the directory can be deleted
            General.PreDeleteSource(source_name);
            int bRetVal = 1;
            
            try 
            {
                // A locked or missing directory throws and is recorded as 0, but the registry key
                // is still removed afterwards.
                Directory.Delete(GetSourcesDirectory() + @"\" + source_name, true);
            }
            catch
            {
                bRetVal = 0;
            }

            // Opened writable because DeleteSubKeyTree needs write access; a missing Sources key
            // makes the next call throw, which is also caught.
            RegistryKey source_parent = Registry.LocalMachine.OpenSubKey(General.GetSourcesRootRegPath(), RegistryKeyPermissionCheck.ReadWriteSubTree);
            try
            {
                source_parent.DeleteSubKeyTree(source_name);
            }
            catch
            { bRetVal = 0; }

            // Restart the server if it was running before
            if (bRestart)
            {
                General.StartService();
            }
            return bRetVal;
        }

        /// <summary>
        /// Renames the registry key first, then the directory; the result reflects only the
        /// registry step, and a failing directory move throws after the key has already been
        /// renamed.
        /// </summary>
        public static bool RenameSource(string old_name, string new_name)
        {
            RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(General.GetSourcesRootRegPath(), RegistryKeyPermissionCheck.ReadWriteSubTree);
            bool bRetVal = General.RenameSubKey(rootKey, old_name, rootKey, new_name);
            Directory.Move(GetSourcesDirectory() + @"\" + old_name, GetSourcesDirectory() + @"\" + new_name);
            return bRetVal;
        }

        /// <summary>
        /// Attaches a sink by creating a subkey named after it under the source's Sinks key;
        /// returns 0 without changes when the source key does not exist, and 1 otherwise.
        /// </summary>
        public static int AddSink(string sink_name, string source_name)
        {
            int bRetVal = 0;

            // First check if the source really exists
            string regSource = General.GetSourcesRootRegPath() + @"\" + source_name;
            RegistryKey sourceKey = Registry.LocalMachine.OpenSubKey(regSource, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (sourceKey != null)
            {
                string regSink = General.GetSourcesSinksRegPath(source_name);
                RegistryKey sinkKey = Registry.LocalMachine.OpenSubKey(regSink, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (sinkKey == null)
                {
                    // The registry doesn't 'like' paths longer than 256 chars
                    // if there are major sub-directories created after that path
                    // registry returns NULL for that reason
                    // So create the path and open it again                    
                    Registry.LocalMachine.CreateSubKey(regSink);
                    sinkKey = Registry.LocalMachine.OpenSubKey(regSink, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                // CreateSubKey opens an existing key, so adding the same sink twice leaves one
                // entry.
                Registry.LocalMachine.CreateSubKey(regSink + @"\" + sink_name);

                bRetVal = 1;
            }
            return bRetVal;
        }

        /// <summary>
        /// Removes the sink's subkey from the source; a missing Sinks key or sink is ignored, and
        /// the result is always 1.
        /// </summary>
        public static int DeleteSink(string sink_name, string source_name)
        {
            string regKey = General.GetSourcesSinksRegPath(source_name);
            RegistryKey sinkKeyHandle = Registry.LocalMachine.OpenSubKey(regKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            try
            {
                if (sinkKeyHandle != null)
                {
                    sinkKeyHandle.DeleteSubKeyTree(sink_name);
                }
            }
            catch
            {
            }
            return 1;
        }

        /// <summary>
        /// Any status other than Stopped, including pending states, counts as running; if reading
        /// the status throws, e.g. because the service is not installed, the result is false.
        /// </summary>
        public static bool IsServiceRunning()
        {
            ServiceController sc = new ServiceController(ServiceName);
            bool bRetVal;

            try
            {
                bRetVal = sc.Status != ServiceControllerStatus.Stopped;
            }
            catch
            {
                bRetVal = false;
            }
            sc.Dispose();

            return bRetVal;
        }


        /// <summary>
        /// When the service is not already stopped, shows a non-modal notice, requests a stop and
        /// waits up to ServiceStopTimeout; stop errors and timeouts are swallowed.
        /// </summary>
        public static void StopService()
        {
            ServiceController sc = new ServiceController(ServiceName);
            if (sc.Status != ServiceControllerStatus.Stopped)
            {
                NonModalMessage nonModalMessage = new NonModalMessage();

                nonModalMessage.SetMessageText("Stopping MelroRia server...");

                nonModalMessage.Show();

                try
                {
                    sc.Stop();
                    // the DLLs are released and the server can be started again once it has stopped
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, ServiceStopTimeout);
                }
                catch
                {
                }
                nonModalMessage.Hide();
            }
            sc.Dispose();
        }

        /// <summary>
        /// If the service is still stopping, waits up to ServiceStopTimeout for it to stop; it is
        /// started only from the Stopped state, so a service still pending after the wait is left
        /// alone.
        /// </summary>
        public static void StartService()
        {
            ServiceController sc = new ServiceController(ServiceName);
            if (sc.Status == ServiceControllerStatus.StopPending)
            {
                try
                {
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, ServiceStopTimeout);
                }
                catch { }
            }
            if (sc.Status == ServiceControllerStatus.Stopped)
            {
                NonModalMessage nonModalMessage = new NonModalMessage();

                nonModalMessage.SetMessageText("Starting MelroRia server...");

                nonModalMessage.Show();

                try
                {
                    // Start is not waited on, and a failure to start is swallowed.
                    sc.Start();
                }
                catch { }
                nonModalMessage.Hide();
            }
            sc.Dispose();
        }
    }
}
