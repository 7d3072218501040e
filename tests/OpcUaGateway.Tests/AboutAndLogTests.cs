using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Logging;
using OpcUaGateway.Common;
using OpcUaGateway.Helpers;
using OpcUaGateway.ViewModel;
using Xunit;

namespace OpcUaGateway.Tests
{
    /// <summary> What runs here of About and activation (the licence stays in force), and the log writers. </summary>
    public class AboutAndLogTests
    {
        [Fact]
        public void TheAboutTextFollowsTheTrialDaysAndTheActivation()
        {
            var about = new AboutViewModel();
            about.CanUseDay = 3;
            Assert.Equal(string.Format(Resource.ExpireWarning1, 3), about.ExpireWarning);
            about.CanUseDay = 0;
            Assert.Equal(Resource.ExpireWarning2, about.ExpireWarning);
            about.IsActive = true;
            Assert.Equal(Resource.ExpireWarning3, about.ExpireWarning);
            Assert.Matches(@"^\d+\.\d+\.\d+$", about.Version);
        }

        [Fact]
        public void TheMachineKeyHashIsASaltedMd5AndTheLicenceKeysFailClosed()
        {
            var helper = new EncryptionHelper(EncryptionKeyEnum.KeyA);
            string hash = helper.GetMD5String("machine");
            string plain = string.Concat(MD5.HashData(Encoding.UTF8.GetBytes("machine")).Select(b => b.ToString("x2")));

            Assert.Matches("^[0-9a-f]{32}$", hash);
            Assert.Equal(hash, new EncryptionHelper().GetMD5String("machine"));
            Assert.NotEqual(plain, hash);
            Assert.NotEqual(hash, helper.GetMD5String("machine2"));
            // Without a licence key nothing encrypts or decrypts, so no activation passes.
            Assert.Throws<ArgumentException>(() => helper.EncryptString("machine"));
            Assert.Null(helper.DecryptString("0123456789ABCDEF"));
        }

        private static bool Written(string line, string fileName = "*")
        {
            return Directory.GetFiles(AppContext.BaseDirectory, fileName, SearchOption.AllDirectories)
                .Where(f => File.GetLastWriteTime(f) > DateTime.Now.AddMinutes(-1) && new FileInfo(f).Length < 1000000)
                .Any(f =>
                {
                    using (var reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        return reader.ReadToEnd().Contains(line);
                    }
                });
        }

        [Fact]
        public void BothLogWritersWriteTheirLinesToFiles()
        {
            _ = Program.Locator;
            string common = "common-" + Guid.NewGuid().ToString("N");
            string equipment = "equipment-" + Guid.NewGuid().ToString("N");
            new Logger().Write(common, LogLevel.Error);
            new Log(LogFrequency.Daily).Error(equipment);
            Assert.True(Program.Eventually(() => Written(common, DateTime.Now.ToString("yyyy-MM-dd") + ".log")));
            Assert.True(Program.Eventually(() => Written(equipment)));
        }

        [Fact]
        public void DisposedLogWritersIdleWithoutSpinningAndStillWrite()
        {
            _ = Program.Locator;
            new Logger().Dispose();
            new Log(LogFrequency.Daily).Dispose();
            TimeSpan before = Process.GetCurrentProcess().TotalProcessorTime;
            Thread.Sleep(1000);
            TimeSpan used = Process.GetCurrentProcess().TotalProcessorTime - before;
            Assert.True(used < TimeSpan.FromMilliseconds(500), "CPU time while idle: " + used);

            string common = "common-" + Guid.NewGuid().ToString("N");
            string equipment = "equipment-" + Guid.NewGuid().ToString("N");
            new Logger().Write(common, LogLevel.Error);
            new Log(LogFrequency.Daily).Error(equipment);
            Assert.True(Program.Eventually(() => Written(common)));
            Assert.True(Program.Eventually(() => Written(equipment)));
        }
    }
}
