/*
 * Exercises General's template and source jobs on the registry tree and install folder that
 * Machine resets for each test. PutTemplate puts a real config assembly in place under the
 * template's name: either the probe test class or nortemex's. General then loads and calls it as
 * the configuration program would. The probe class writes a marker file for each call it gets
 * (installed, preconfigured, .predeleted). The tests read those markers beside the registry and
 * folders to prove which calls General made and with what paths.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using MelroRia.Config;
using Xunit;

namespace MelroRia.Tests
{
    // General's jobs as MelroRia's configuration program (the example) calls them.
    public class GeneralJobTests : Machine
    {
        static readonly string ProbeDll = typeof(MelroRia.probe.Configuration).Assembly.Location;
        static readonly string NortemexDll = typeof(MelroRia.nortemex.Configuration).Assembly.Location;

        [Fact]
        public void InstallSourceCallsTheTemplatesDll()
        {
            PutTemplate("probe", ProbeDll);
            General.InstallSource("probe");
            string marker = Path.Combine(InstallPath, "Templates", "Sources", "probe", "installed");
            // The probe's InstallSource writes the registry path it was given into the marker, so
            // this equality shows General passed the template's own key under the sources
            // templates path.
            Assert.Equal(General.GetSourcesTemplatesRegPath() + @"\probe", File.ReadAllText(marker));
        }

        [Fact]
        public void CreateSourceCopiesTemplateAndAddsTheUnusedSinkOfHighestPriority()
        {
            PutTemplate("probe", ProbeDll);
            // Each new source takes the unused sink of highest priority. "one" gets high (7) and
            // "two" gets low (3). "off" (0) is never handed out, so "three" gets null rather than
            // an empty array.
            AddSinkKey("low", 3);
            AddSinkKey("high", 7);
            AddSinkKey("off", 0);

            // A return of 1 means the source was made. The copied config DLL and the probe's
            // preconfigured marker show General copied the template's DLL into the source folder
            // and called PreConfigureSource with that folder.
            Assert.Equal(1, General.InstantiateSourceFromTemplate("probe", "one"));
            Assert.Equal("probe", General.GetSourceTemplate("one"));
            Assert.True(File.Exists(Path.Combine(SourceFolder("one"), General.MakeConfigDLLName("probe"))));
            Assert.True(File.Exists(Path.Combine(SourceFolder("one"), "preconfigured")));
            Assert.Equal(new[] { "high" }, General.GetSinksOfSource("one"));

            General.InstantiateSourceFromTemplate("probe", "two");
            Assert.Equal(new[] { "low" }, General.GetSinksOfSource("two"));
            General.InstantiateSourceFromTemplate("probe", "three");
            Assert.Null(General.GetSinksOfSource("three"));

            Assert.Equal(0, General.InstantiateSourceFromTemplate("missing", "four"));
            Assert.False(SourceKeyExists("four"));
        }

        [Fact]
        public void ConfigureShowsTheTrialRegistrationOfNortemex()
        {
            PutTemplate("nortemex", NortemexDll);
            General.InstantiateSourceFromTemplate("nortemex", "sat");

            // as ConfigureSource's AppDomain and nortemex's ConfigureSource build the dialog
            ConfigDLLProxy proxy = new ConfigDLLProxy(Path.Combine(SourceFolder("sat"), General.MakeConfigDLLName("nortemex")), "nortemex", "sat");
            // GetClassObject returns nortemex's configuration object, and the dialog gets its
            // methods through GetMethod by name. A method of another name would reach the dialog
            // as null.
            object config = proxy.GetClassObject();
            System.Type me = config.GetType();
            using (SourceConfigDlg dlg = new SourceConfigDlg("sat", config, me.GetMethod("SaveConfiguration"), me.GetMethod("LoadConfiguration"),
                me.GetMethod("IsTrialVersion"), me.GetMethod("GetRegistrationInfo"), me.GetMethod("RegisterKeyDialog")))
            {
                Label text = Field<Label>(dlg, "RegInfoText");
                Button register = Field<Button>(dlg, "RegisterButton");
                Assert.Equal("\nThis trial version will expire after 0 day(s).", text.Text);
                Assert.True(register.Enabled);
                Assert.Equal("Source Configuration - sat", dlg.Text);

                // without the licence module Register does nothing and the source stays a trial
                typeof(SourceConfigDlg).GetMethod("RegisterButton_Click", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(dlg, new object[] { register, System.EventArgs.Empty });
                Assert.Equal("\nThis trial version will expire after 0 day(s).", text.Text);
            }
        }

        [Fact]
        public void RenameMovesKeyAndFolder()
        {
            PutTemplate("probe", ProbeDll);
            General.InstantiateSourceFromTemplate("probe", "old");
            Assert.True(General.RenameSource("old", "new"));
            Assert.False(SourceKeyExists("old"));
            Assert.Equal("probe", General.GetSourceTemplate("new"));
            Assert.False(Directory.Exists(SourceFolder("old")));
            Assert.True(Directory.Exists(SourceFolder("new")));
        }

        [Fact]
        public void DeleteTellsTheDllThenRemovesKeyAndFolder()
        {
            PutTemplate("probe", ProbeDll);
            General.InstantiateSourceFromTemplate("probe", "one");
            Assert.Equal(1, General.DeleteSource("one"));
            // The probe writes .predeleted beside the folder path rather than inside it. That is
            // why the marker outlives the folder's removal and proves PreDeleteSource ran.
            Assert.True(File.Exists(SourceFolder("one") + ".predeleted"));
            Assert.False(SourceKeyExists("one"));
            Assert.False(Directory.Exists(SourceFolder("one")));
        }

        [Fact]
        public void UninstallRemovesTheTemplatesSourcesFirst()
        {
            PutTemplate("probe", ProbeDll);
            PutTemplate("nortemex", NortemexDll);
            General.InstantiateSourceFromTemplate("probe", "one");
            General.InstantiateSourceFromTemplate("probe", "two");
            General.InstantiateSourceFromTemplate("nortemex", "keep");

            // Uninstalling probe also deletes each source made from it by the same route as
            // DeleteSource, as one's marker shows. It then removes the template's key and folder.
            // keep, made from nortemex, is untouched.
            General.UninstallSource("probe");

            Assert.Equal(new[] { "nortemex" }, General.GetInstalledSourceTemplates());
            Assert.False(Directory.Exists(Path.Combine(InstallPath, "Templates", "Sources", "probe")));
            Assert.Equal(new[] { "keep" }, General.GetSourceNames());
            Assert.True(File.Exists(SourceFolder("one") + ".predeleted"));
            Assert.False(Directory.Exists(SourceFolder("two")));
        }

        [Fact]
        public void AddAndDeleteSinksOfASource()
        {
            // A source key holding only a Type value is enough for AddSink. For a source with no
            // key it returns 0 and writes nothing, so GetSinksOfSource stays null.
            Registry.LocalMachine.CreateSubKey(General.GetSourceRegPath("sat")).SetValue("Type", "nortemex");
            Assert.Equal(0, General.AddSink("tv", "missing"));
            Assert.Null(General.GetSinksOfSource("missing"));

            Assert.Equal(1, General.AddSink("tv", "sat"));
            General.AddSink("net", "sat");
            General.DeleteSink("tv", "sat");
            Assert.Equal(new[] { "net" }, General.GetSinksOfSource("sat"));
        }

        [Fact]
        public void CopyModuleSkipsTheSameVersionAndReplacesAnother()
        {
            string general = typeof(General).Assembly.Location;
            string destination = Path.Combine(InstallPath, "module.dll");
            // After nortemex's assembly is passed in, the destination still holds General's bytes,
            // so CopyModule skipped that copy. With xunit's assembly the destination takes the new
            // bytes.
            File.Copy(general, destination);

            General.CopyModule(NortemexDll, destination);
            Assert.Equal(File.ReadAllBytes(general), File.ReadAllBytes(destination));

            string otherVersion = typeof(FactAttribute).Assembly.Location;
            General.CopyModule(otherVersion, destination);
            Assert.Equal(File.ReadAllBytes(otherVersion), File.ReadAllBytes(destination));
        }

        static T Field<T>(object o, string name)
        {
            // Reads a non-public instance field by name. A wrong name makes GetField return null,
            // and GetValue on it throws NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }
    }
}
