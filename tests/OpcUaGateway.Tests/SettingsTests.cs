/*
 * These tests check settings, users and trusted certificates against the program's real database
 * and temporary folders. Settings go through ConfigViewModel and are read back both through
 * ConfigManager and through new ConfigViewModel instances. Each settings test empties the Config
 * table before and after it runs, then saves Program.Port again so the server tests still find
 * their port. The user test works under a unique name, and the certificate test works in its own
 * temporary folder that it deletes at the end.
 */
using System;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using OpcUaGateway.Dao;
using OpcUaGateway.Entity;
using OpcUaGateway.Manager;
using OpcUaGateway.ViewModel;
using Xunit;

namespace OpcUaGateway.Tests
{
    /// <summary> Settings, users and trusted certificates on the program's database and folders. </summary>
    public class SettingsTests
    {
        public SettingsTests()
        {
            // Touching the locator creates the database and tables once per run, before any test
            // reads them.
            _ = Program.Locator;
        }

        private static void ClearSettings()
        {
            using (var db = SugarDao.GetInstance())
            {
                // With the table empty, every setting reads as missing and falls back to its
                // default.
                db.ExecuteCommand("DELETE FROM \"Config\"", Array.Empty<SQLiteParameter>());
            }
        }

        [Fact]
        public void EverySettingIsSavedUnderItsKeyAndReadBack()
        {
            ClearSettings();
            var config = new ConfigViewModel();
            try
            {
                config.AnonymousToken = true;
                config.UserToken = true;
                config.CertToken = true;
                config.AnonymousOnlyRead = true;
                config.OpcUaServerPort = 4840;
                config.Language = Cons.LanZhCN;

                var manager = new ConfigManager();
                // Booleans are stored as "1" and the port as its decimal text. The language is
                // stored under its own code, Cons.Cn, rather than the display value.
                Assert.Equal("1", manager.GetConfigValue(Cons.AnonymousToken));
                Assert.Equal("1", manager.GetConfigValue(Cons.AnonymousOnlyRead));
                Assert.Equal("4840", manager.GetConfigValue(Cons.OpcUaServerPort));
                Assert.Equal(Cons.Cn, manager.GetConfigValue(Cons.Language));

                // A fresh ConfigViewModel loads every value from the table, which shows each
                // setter saved right away.
                var again = new ConfigViewModel();
                Assert.True(again.AnonymousToken && again.UserToken && again.CertToken && again.AnonymousOnlyRead);
                Assert.Equal(4840, again.OpcUaServerPort);
                Assert.Equal(Cons.LanZhCN, again.Language);

                again.Language = Cons.LanEnUS;
                again.UserToken = false;
                // Changing a setting on a second instance overwrites the same key, and does not
                // add a second row.
                Assert.Equal(Cons.En, manager.GetConfigValue(Cons.Language));
                var third = new ConfigViewModel();
                Assert.Equal(Cons.LanEnUS, third.Language);
                Assert.False(third.UserToken);
            }
            finally
            {
                ClearSettings();
                // Clearing the table also removed the test port, so it is saved again for the
                // server tests.
                Program.SavePort();
            }
        }

        [Fact]
        public void MissingSettingsReadAsFalseThePortAndTheCultureLanguage()
        {
            ClearSettings();
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("zh-CN");
                var chinese = new ConfigViewModel();
                Assert.False(chinese.AnonymousToken || chinese.UserToken || chinese.CertToken || chinese.AnonymousOnlyRead);
                // With no saved port the default is 7718. With no saved language, the current
                // culture picks Chinese or English.
                Assert.Equal(7718, chinese.OpcUaServerPort);
                Assert.Equal(Cons.LanZhCN, chinese.Language);

                CultureInfo.CurrentCulture = new CultureInfo("en-US");
                Assert.Equal(Cons.LanEnUS, new ConfigViewModel().Language);
            }
            finally
            {
                // The culture is restored so that other tests do not see zh-CN.
                CultureInfo.CurrentCulture = culture;
                Program.SavePort();
            }
        }

        [Fact]
        public void UserManagerAddsUpdatesValidatesAndDeletesUsers()
        {
            var users = new UserManager();
            // A Guid in the name keeps this user apart from users left by earlier runs or other
            // tests.
            string name = "user-" + Guid.NewGuid().ToString("N");
            var user = new User { Name = name, Password = "first", Mark = "line 1", Created = DateTime.Now };
            // Add returns the new row's id through the out parameter. Setting it on the object
            // lets Update and Delete find that row.
            users.Add(user, out int id);
            user.Id = id;

            Assert.True(id > 0);
            Assert.Contains(new UserManageViewModel().UserList, u => u.Id == id && u.Name == name && u.Mark == "line 1");
            Assert.True(users.Validate(new User { Name = name, Password = "first" }));
            Assert.False(users.Validate(new User { Name = name, Password = "other" }));
            Assert.False(users.IsOnlyRead(name));

            user.Password = "second";
            user.IsOnlyRead = true;
            users.Update(user);
            Assert.True(users.Validate(new User { Name = name, Password = "second" }));
            // After Update only the new password validates, and the read-only flag follows the
            // change.
            Assert.False(users.Validate(new User { Name = name, Password = "first" }));
            Assert.True(users.IsOnlyRead(name));

            users.Delete(user);
            Assert.DoesNotContain(users.GetUsers(), u => u.Id == id);
            Assert.False(users.Validate(new User { Name = name, Password = "second" }));
            // Once the user is deleted, the name neither validates nor counts as read-only.
            Assert.False(users.IsOnlyRead(name));
        }

        private static void WriteCertificate(string path, string subject)
        {
            // Makes a 2048-bit RSA self-signed certificate valid from a day ago to a day ahead,
            // and saves it in DER form.
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
                {
                    File.WriteAllBytes(path, certificate.Export(X509ContentType.Cert));
                }
            }
        }

        [Fact]
        public void TheTrustFolderListsItsDerCertificatesAndFollowsImportAndDelete()
        {
            string folder = Path.Combine(Path.GetTempPath(), "trusted-" + Guid.NewGuid().ToString("N"));
            string outside = Path.Combine(Path.GetTempPath(), "client-" + Guid.NewGuid().ToString("N") + ".der");
            Directory.CreateDirectory(folder);
            WriteCertificate(Path.Combine(folder, "one.der"), "CN=Client One");
            // A non-certificate file in the folder must not appear in the list.
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a certificate");
            WriteCertificate(outside, "CN=Client Two");
            try
            {
                var certificates = new CertificateViewModel();
                // Setting TrustCertPath reloads the list from the folder. That is why it is set
                // again after each import and delete.
                certificates.TrustCertPath = folder;
                OblaRexX509Certificate one = Assert.Single(certificates.CertificateList);
                Assert.Equal("one.der", one.FileName);
                Assert.Equal("CN=Client One", one.SubjectMark);

                var manager = new CertificateManager(folder);
                // The import copies the outside file into the folder as two.der, and the list then
                // holds both subjects.
                manager.ImportCert(outside, Path.Combine(folder, "two.der"));
                certificates.TrustCertPath = folder;
                Assert.Equal(new[] { "CN=Client One", "CN=Client Two" }, certificates.CertificateList.Select(c => c.SubjectMark).OrderBy(s => s));

                // Deleting by the list entry removes one.der, leaving only two.der.
                manager.Delete(one);
                certificates.TrustCertPath = folder;
                Assert.Equal("two.der", Assert.Single(certificates.CertificateList).FileName);
            }
            finally
            {
                // Both the folder and the outside certificate are removed even when an assertion
                // fails.
                Directory.Delete(folder, true);
                File.Delete(outside);
            }
        }
    }
}
