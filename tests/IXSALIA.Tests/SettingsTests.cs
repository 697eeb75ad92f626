using System;
using System.Collections.Generic;
using System.IO;
using IXSALIA;
using IXSALIA.device;
using IXSALIA.model;
using IXSALIA.util;
using Xunit;

namespace IXSALIA.Tests
{
    /// <summary>
    /// Stores, settings and corp-property parsing. The personal folder (Documents) is pointed at a
    /// temporary HOME, so app.db and the Sync folder land there.
    /// </summary>
    [Collection("engine")]
    public class SettingsTests : IDisposable
    {
        private readonly string home = Path.Combine(Path.GetTempPath(), "ixsalia-" + Guid.NewGuid().ToString("N"));
        private readonly string oldHome = Environment.GetEnvironmentVariable("HOME");
        private readonly Dictionary<string, string> oldCorp = XTGlobals.CorpProperties;

        public SettingsTests()
        {
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", oldHome);
            XTGlobals.CorpProperties = oldCorp;
            Directory.Delete(home, true);
        }

        [Fact]
        public void AppDBKeepsAPropertyInAppDbAndUpdatesIt()
        {
            AppDB db = new AppDB();
            db.SetProperty(AppDB.PROP_KEY_ACCOUNT_LIST, "[\"a\"]");
            Assert.True(File.Exists(XTGlobals.getAppDataPath() + "app.db"));
            Assert.Equal("[\"a\"]", new AppDB().GetProperty(AppDB.PROP_KEY_ACCOUNT_LIST));

            db.SetProperty(AppDB.PROP_KEY_ACCOUNT_LIST, "[\"b\"]");
            Assert.Equal("[\"b\"]", db.GetProperty(AppDB.PROP_KEY_ACCOUNT_LIST));
            AppDB reopened = new AppDB();
            Assert.Equal("[\"b\"]", reopened.GetProperty(AppDB.PROP_KEY_ACCOUNT_LIST));
            Assert.Single(reopened.GetProperties());
        }

        [Fact]
        public void SettingsFileGivesItsValuesAndMissingKeysTheDefault()
        {
            Assert.Equal("im.remotedesk.example", SettingUtils.GetIniSetting("Host", "other.example"));
            Assert.Equal(443, SettingUtils.GetIniSetting("Port", 0));
            Assert.Equal("def", SettingUtils.GetIniSetting("NoSuchKey", "def"));
            // "Key=" is empty: no number, so the default
            Assert.Equal(5, SettingUtils.GetIniSetting("Key", 5));
        }

        [Fact]
        public void WebConsolePageIsSignedInAsTheUser()
        {
            User user = new User { ID = "10000", Password = "1234" };
            Assert.Equal("http://app.remotedesk.example:80/redirect?pid=118&uid=10000&pwd=81dc9bdb52d04dc20036dbd8313ed055",
                XTApiUtils.getAuthRedirectURL(new Dictionary<string, string> { { "pid", "118" } }, user));
        }

        [Fact]
        public void IniReadValueLooksOnlyInItsSection()
        {
            string file = Path.Combine(home, "Port.config");
            File.WriteAllText(file, "[Other]\nPort=1\n; Port=2\n[config]\n port = 8443 \n");
            Assert.Equal("8443", new IniUtils(file).IniReadValue("Config", "Port", ""));
            Assert.Equal("x", new IniUtils(Path.Combine(home, "none.config")).IniReadValue("Config", "Port", "x"));
        }

        [Fact]
        public void PermissionGrantsAllWithoutTheCorpPropertyElseOnlyItsList()
        {
            XTGlobals.CorpProperties = new Dictionary<string, string>();
            Assert.True(XTGlobals.Permission.has(Permission.REMOTE_REBOOT));

            XTGlobals.CorpProperties["permission"] = Permission.FILE_TRANSFER + "," + Permission.REMOTE_CONTROLLER_MODE;
            Assert.True(XTGlobals.Permission.has(Permission.REMOTE_CONTROLLER_MODE));
            Assert.False(XTGlobals.Permission.has(Permission.REMOTE_REBOOT));
        }

        [Fact]
        public void EventLogTypeTreeFromJsonHasItemsOnEveryNode()
        {
            XTGlobals.CorpProperties = new Dictionary<string, string>
            {
                { "eventlog.typeList", "{\"IsRoot\":true,\"Title\":\"问题类别\",\"Items\":[{\"Title\":\"网络\",\"Items\":null},{\"Title\":\"打印\"}]}" }
            };
            EventLogTypeTree tree = XTGlobals.EventLogTypeList;
            Assert.True(tree.IsRoot);
            Assert.Equal(2, tree.Items.Count);
            Assert.Equal("网络", tree.Items[0].Title);
            Assert.Empty(tree.Items[0].Items);
        }

        [Fact]
        public void CorpValuesWithQuotesBackslashesAndHttpsComeOutAsGiven()
        {
            EngineTests.Start();
            XTGlobals.CorpProperties = new Dictionary<string, string>
            {
                { "record.file", "true" }, { "ftp.username", "corp\\sync" }, { "ftp.password", "p\"w&1" },
                { "user.ext.url", "https://crm.example/u/{uid}" }
            };
            EventLogTypeTree tree = new EventLogTypeTree { IsRoot = true, Title = "问题类别" };
            tree.Items.Add(new EventLogTypeTree { Title = "A\\B & C" });
            XTGlobals.EventLogTypeList = tree;
            Assert.Equal("A\\B & C", XTGlobals.EventLogTypeList.Items[0].Title);

            System.Text.Json.JsonElement ftp = System.Text.Json.JsonDocument.Parse(XTGlobals.FtpInfo).RootElement;
            Assert.Equal("corp\\sync", ftp.GetProperty("ftp.username").GetString());
            Assert.Equal("p\"w&1", ftp.GetProperty("ftp.password").GetString());

            Assert.Equal("https://crm.example/u/10000", XTGlobals.GetExtLink(new Device { JID = "10000@im.example" }));
        }
    }
}
