/*
 * Tests the static JalsaNorParams settings against a real JalsaNorConfig.xml file and the
 * registry. Each test points JalsaNorExecutionPath at a fresh temp folder, reads and writes
 * parameters through the typed properties, and inspects the XML directly. Behaviour and Debug are
 * separate sections of Param elements with Name and Value attributes, and the Param helper looks
 * one up by section and name. After the file is changed outside JalsaNorParams, UpdateFileStore
 * must be called before the getters show the new values. Per-user values are tested on both the
 * file store and the registry store.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Daldenor.Jalsanor.RegistryUtility;
using Microsoft.Win32;
using Xunit;

namespace Daldenor.Jalsanor.JalsaNorParameters.Tests
{
    /// <summary>
    /// Each test gets its own install folder, named in the registry as JalsaNorExecutionPath, and
    /// removes both afterwards.
    /// </summary>
    public class JalsaNorParamsTests : IDisposable
    {
        /// <summary>
        /// The GUID in N format (32 hex digits, no dashes) keeps the folders of parallel or earlier
        /// runs apart.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "jalsanor_" + Guid.NewGuid().ToString("N"));
        private string ConfigFile => Path.Combine(_dir, "JalsaNorConfig.xml");

        public JalsaNorParamsTests()
        {
            Directory.CreateDirectory(_dir);
            // The setter also stores the folder in the registry, as
            // ExecutionPathFromRegistryElseBaseDirectory checks, and the reload makes the store
            // read from this folder, which has no config file yet.
            JalsaNorParams.JalsaNorExecutionPath = _dir;
            JalsaNorParams.UpdateFileStore();
        }

        public void Dispose()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(VNRegistry.JalsaNorPath, true))
            {
                // Passing false lets the delete skip a value that a test already removed, as
                // ExecutionPathFromRegistryElseBaseDirectory does, or never wrote, as with
                // PageFilePath.
                key.DeleteValue("JalsaNorExecutionPath", false);
                key.DeleteValue("PageFilePath", false);
            }
            Directory.Delete(_dir, true);
        }

        private void WriteConfig(string behaviour, string debug = "")
        {
            // Replaces the whole file with one Behaviour and one Debug section and inserts the
            // inner XML as given, so the single-quoted attributes in the test strings are valid;
            // the reload on the next line makes the getters see the new content.
            File.WriteAllText(ConfigFile, $"<JalsaNorConfig><Behaviour>{behaviour}</Behaviour><Debug>{debug}</Debug></JalsaNorConfig>");
            JalsaNorParams.UpdateFileStore();
        }

        /// <summary>
        /// Returns null when the section or the named Param is missing; SingleOrDefault throws if a
        /// name appears twice in a section, so a duplicate fails the test.
        /// </summary>
        private XElement Param(string section, string name) =>
            XDocument.Load(ConfigFile).Root.Element(section)?.Elements("Param").SingleOrDefault(p => (string)p.Attribute("Name") == name);

        [Fact]
        public void SetBehaviourValueIsWrittenAndReadBack()
        {
            // The setter writes a Param named PTZSpeed under Behaviour, creating the file in the
            // empty folder, because the next check loads it.
            JalsaNorParams.PtzSpeed = 55;

            Assert.Equal(55, JalsaNorParams.PtzSpeed);
            Assert.Equal("55", (string)Param("Behaviour", "PTZSpeed").Attribute("Value"));
        }

        [Fact]
        public void TypedGettersTakeFileValueElseDefault()
        {
            // A valid value in the file takes precedence over the default for bool, int, float and
            // string properties alike.
            WriteConfig("<Param Name='AllowRemoteOrionHost' Value='true'/><Param Name='MaxIpCamerasPerProcess' Value='7'/>" +
                        "<Param Name='OrionLockOpenTime' Value='2.5'/><Param Name='SqlServerName' Value='srv'/>");
            Assert.True(JalsaNorParams.AllowRemoteOrionHost);
            Assert.Equal(7, JalsaNorParams.MaxIpCamerasPerProcess);
            Assert.Equal(2.5f, JalsaNorParams.OrionLockOpenTime);
            Assert.Equal("srv", JalsaNorParams.SqlServerName);

            // With an empty Behaviour section each getter falls back to its default: false, 20, ru
            // and 1433.
            WriteConfig("");
            Assert.False(JalsaNorParams.AllowRemoteOrionHost);
            Assert.Equal(20, JalsaNorParams.MaxIpCamerasPerProcess);
            Assert.Equal("ru", JalsaNorParams.Language);
            Assert.Equal(1433, JalsaNorParams.SqlPort);

            // The bool parse accepts 1 as true, but an int parameter given 7.5 is not parsed and
            // yields the default 20.
            WriteConfig("<Param Name='UseHardwareVideoDecoder' Value='1'/><Param Name='MaxIpCamerasPerProcess' Value='7.5'/>");
            Assert.True(JalsaNorParams.UseHardwareVideoDecoder);
            Assert.Equal(20, JalsaNorParams.MaxIpCamerasPerProcess);
        }

        [Fact]
        public void CoreAutoStartByNameNumberOrDefault()
        {
            // The enum name is matched regardless of case, so install gives Install.
            WriteConfig("<Param Name='CoreAutoStart' Value='install'/>");
            Assert.Equal(JalsaNorParams.CoreAutoStartValues.Install, JalsaNorParams.CoreAutoStart);

            // A number is accepted too, and 1 is expected to give False; with no value the default
            // is True.
            WriteConfig("<Param Name='CoreAutoStart' Value='1'/>");
            Assert.Equal(JalsaNorParams.CoreAutoStartValues.False, JalsaNorParams.CoreAutoStart);

            WriteConfig("");
            Assert.Equal(JalsaNorParams.CoreAutoStartValues.True, JalsaNorParams.CoreAutoStart);

            // The setter writes the enum name with its declared casing, Install.
            JalsaNorParams.CoreAutoStart = JalsaNorParams.CoreAutoStartValues.Install;
            Assert.Equal("Install", (string)Param("Behaviour", "CoreAutoStart").Attribute("Value"));
        }

        [Fact]
        public void DebugAndCustomParametersLiveInTheDebugSection()
        {
            // ru-RU uses a comma as the decimal separator, so the later check for 1.5 in the file
            // shows that the double is written independently of the current culture.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                JalsaNorParams.IsShowCompressionInfo = true;
                JalsaNorParams.MaxH264Resolution = 1.5;
                JalsaNorParams.SetCustomParam("MyCustom", "abc");
            }
            finally
            {
                // Restoring the culture in finally means a failed write cannot leave this thread
                // in ru-RU for later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.True(JalsaNorParams.IsShowCompressionInfo);
            Assert.Equal(1.5, JalsaNorParams.MaxH264Resolution);
            // A custom parameter round-trips by name, and an unknown name returns null rather than
            // some default.
            Assert.Equal("abc", JalsaNorParams.GetCustomParam("MyCustom"));
            Assert.Null(JalsaNorParams.GetCustomParam("Missing"));
            // These are the defaults of Debug parameters that are absent from the file: true and
            // 30.
            Assert.True(JalsaNorParams.EnableACSEventsDB);
            Assert.Equal(30, JalsaNorParams.DispatcherReportPeriod);
            JalsaNorParams.DispatcherReportPeriod = 45;
            JalsaNorParams.ExternalSystemEmulatorAddresses = "emulator-1|emulator-2";
            Assert.Equal(45, JalsaNorParams.DispatcherReportPeriod);
            Assert.Equal("emulator-1|emulator-2", JalsaNorParams.ExternalSystemEmulatorAddresses);

            // A bool is stored with the True casing, and Debug parameters never appear in the
            // Behaviour section.
            Assert.Equal("True", (string)Param("Debug", "ShowCompressionInfo").Attribute("Value"));
            Assert.Equal("1.5", (string)Param("Debug", "MaxH264Resolution").Attribute("Value"));
            Assert.Null(Param("Behaviour", "ShowCompressionInfo"));
        }

        [Fact]
        public void UserParametersAreKeptPerUser()
        {
            // ParamsFromFile and ParamsFromRegistry are used directly; a second ParamsFromFile
            // instance reads what the first wrote, so the value is not tied to the instance that
            // set it.
            var user = Guid.NewGuid();
            var store = new ParamsFromFile();
            // The int 3 is read back as the string "3".
            store.SetUserParameter(user, "Layout", 3);

            Assert.Equal("3", store.GetUserParameter(user, "Layout"));
            // Values are keyed by user, so another GUID finds nothing.
            Assert.Null(store.GetUserParameter(Guid.NewGuid(), "Layout"));
            Assert.Equal("3", new ParamsFromFile().GetUserParameter(user, "Layout"));

            var registry = new ParamsFromRegistry();
            registry.SetUserParameter(user, "Layout", "r");
            Assert.Equal("r", registry.GetUserParameter(user, "Layout"));
            // The registry value lives under the user's key below JalsaNorUsersPath, which is
            // removed here because Dispose clears only the two install values.
            RegistryTool.DeleteKey(VNRegistry.JalsaNorUsersPath + @"\" + user);
        }

        [Fact]
        public void UpdateBehaviourParameterWritesOnlyMissingRequiredOnes()
        {
            // Language is written with its default value and a Description attribute, while
            // PTZSpeed is not written at all.
            JalsaNorParams.UpdateBehaviourParameter(BehaviourParams.Language);
            JalsaNorParams.UpdateBehaviourParameter(BehaviourParams.PTZSpeed);

            var language = Param("Behaviour", "Language");
            Assert.Equal("ru", (string)language.Attribute("Value"));
            Assert.Equal("Язык", (string)language.Attribute("Description"));
            Assert.Null(Param("Behaviour", "PTZSpeed"));

            // Once a value exists, a further update leaves it as it is and does not reset it to
            // the default.
            JalsaNorParams.Language = "en";
            JalsaNorParams.UpdateBehaviourParameter(BehaviourParams.Language);
            Assert.Equal("en", JalsaNorParams.Language);
        }

        [Fact]
        public void UpdateFileStoreSeesAnEditMadeToTheFile()
        {
            // The setter writes Value="10" with double quotes, and the Replace relies on that form
            // to turn the value into 12.
            JalsaNorParams.MaxFPSValue = 10;
            File.WriteAllText(ConfigFile, File.ReadAllText(ConfigFile).Replace("\"10\"", "\"12\""));
            // The getter keeps returning the cached 10 until UpdateFileStore reloads the file.
            Assert.Equal(10, JalsaNorParams.MaxFPSValue);

            JalsaNorParams.UpdateFileStore();
            Assert.Equal(12, JalsaNorParams.MaxFPSValue);
        }

        [Fact]
        public void ExecutionPathFromRegistryElseBaseDirectory()
        {
            // The constructor's setter stored the folder in the registry value
            // JalsaNorExecutionPath.
            Assert.Equal(_dir, JalsaNorParams.JalsaNorExecutionPath);
            Assert.Equal(_dir, RegistryTool.GetValue("JalsaNorExecutionPath"));

            using (var key = Registry.LocalMachine.OpenSubKey(VNRegistry.JalsaNorPath, true))
                key.DeleteValue("JalsaNorExecutionPath");

            // Once the registry value is gone, the getter falls back to the application base
            // directory; the delete in Dispose with false then tolerates the missing value.
            Assert.Equal(AppDomain.CurrentDomain.BaseDirectory, JalsaNorParams.JalsaNorExecutionPath);
        }

        [Fact]
        public void PageFilePathWritesFileAndRegistry()
        {
            // The file name is set first because the registry value joins folder and name,
            // /swap/page.dat, while the property itself returns only the folder.
            JalsaNorParams.PageFileName = "page.dat";
            JalsaNorParams.PageFilePath = "/swap";

            Assert.Equal("/swap", JalsaNorParams.PageFilePath);
            Assert.Equal(Path.Combine("/swap", "page.dat"), RegistryTool.GetValue("PageFilePath"));
        }

        [Fact]
        public void WaitForDebugList()
        {
            var ids = new[] { Guid.NewGuid(), Guid.NewGuid() };
            // The list of GUIDs round-trips in order.
            JalsaNorParams.WaitForDebug = ids;
            Assert.Equal(ids, JalsaNorParams.WaitForDebug);

            // Both FALSE and unparsable text yield an empty list rather than an error.
            JalsaNorParams.SetDebugParameter(DebugParams.WaitForDebug, "FALSE");
            Assert.Empty(JalsaNorParams.WaitForDebug);

            JalsaNorParams.SetDebugParameter(DebugParams.WaitForDebug, "nonsense");
            Assert.Empty(JalsaNorParams.WaitForDebug);
        }

        [Fact]
        public void InitCulturesPassesTheLanguage()
        {
            string seen = null;
            // InitCultures passes the current Language to the callback: first the default ru, then
            // en once it has been set.
            JalsaNorParams.InitCultures(language => seen = language);
            Assert.Equal("ru", seen);

            JalsaNorParams.Language = "en";
            JalsaNorParams.InitCultures(language => seen = language);
            Assert.Equal("en", seen);
        }
    }
}
