using System.IO;

namespace MelroRia.probe
{
    // Test data: a template's config class, as General finds it by name ("MelroRia.probe.Configuration"),
    // that leaves a file behind for each call, so a test sees that General's AppDomain called it.
    public class Configuration
    {
        private readonly string dirPath;

        public Configuration()
        {
        }

        public Configuration(string source_name, string reg_path, string dir_path)
        {
            dirPath = dir_path;
        }

        public bool InstallSource(string template_reg_path, string template_dir_path)
        {
            // The registry path is written as the file's content, so a test can check which path
            // was passed.
            File.WriteAllText(template_dir_path + @"\installed", template_reg_path);
            return true;
        }

        public bool PreConfigureSource()
        {
            File.WriteAllText(dirPath + @"\preconfigured", "");
            return true;
        }

        public bool PreDeleteSource()
        {
            // This file is written beside the source folder rather than inside it, so it remains
            // after the folder is deleted.
            File.WriteAllText(dirPath + ".predeleted", "");
            return true;
        }
    }
}
