/*
 * Drives the uninstall tool's classes against the seeded registry and services. The test for
 * UnInstallPatchMsiS seeds patches under SPINFO, then checks three things: the order in which
 * products reach the installer, read back from the log, the SPINFO entries that remain, and the
 * reboot flag. MSI_FILES_IN_USE and MSI_REMOVAL_FAILS name the products for which the test expects
 * a reboot or a failure. The other tests cover parsing of patch names, the certificate chain
 * timeouts, and service control that SetupInfoCollector allows only on a U8 server.
 */
using System;
using System.IO;
using System.Linq;
using UnInstallMsi;
using Xunit;

namespace U8Tools.Tests
{
    public class UnInstallMsiTests
    {
        private const string V870 = @"SOFTWARE\Wow6432Node\Selsaro\WF\V8.700";
        private const string SpInfo = V870 + @"\SPINFO\";
        // WriteLog 的日志：公共文件夹在 Mono 下为空，MONO_IOMAP 把 \UnInstall 映射到 /UnInstall
        private const string UnInstallLog = "/UnInstall/UnInstall.Log";

        /// <summary>
        /// The key's default value (empty name) holds the uninstall code, without braces. An
        /// optional relysp names the patch this one relies on; here patch 1 relies on patch 3.
        /// </summary>
        private static void SeedPatch(string name, string uninstallCode, string setupTime, string relySp = null)
        {
            Machine.Seed(SpInfo + name, "", uninstallCode);
            Machine.Seed(SpInfo + name, "setuptime", setupTime);
            if (relySp != null)
            {
                Machine.Seed(SpInfo + name, "relysp", relySp);
            }
        }

        /// <summary>
        /// 交给安装程序的产品，按卸载命令的顺序
        /// </summary>
        private static string[] UninstallCommands()
        {
            // Only lines containing "卸载命令：" are kept, and the code after "/x " up to the next
            // space is taken. For example, a line with "/x {P2} /q" gives "{P2}".
            return File.ReadAllLines(UnInstallLog).Where(l => l.Contains("卸载命令："))
                .Select(l => l.Substring(l.IndexOf("/x ") + 3).Split(' ')[0]).ToArray();
        }

        [Fact]
        public void UnInstallPatchMsiSRemovesPatchesNewestFirstAndReliedUponOnesLast()
        {
            string installPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.Delete(UnInstallLog);
            // Removing V870 clears patches left by other tests, so only the patches seeded here
            // are counted.
            Machine.Remove(V870);
            Machine.Seed(V870 + @"\Install\CurrentInstPath", "", installPath);
            SeedPatch("KB-U8V13-1-20200101-1", "P1", "2020-01-01 10:00:00", "KB-U8V13-3-20200301-3");
            SeedPatch("KB-U8V13-2-20200201-2", "P2", "2020-02-01 10:00:00");
            SeedPatch("KB-U8V13-3-20200301-3", "P3", "2020-03-01 10:00:00");
            // The U8ERP- patch must be skipped entirely: it gets no uninstall command and its key
            // is kept.
            SeedPatch("U8ERP-KB-U8V13-4-20200401-4", "P4", "2020-04-01 10:00:00");
            Environment.SetEnvironmentVariable("MSI_FILES_IN_USE", "{P2}");

            // Worked order: newest first gives P3, P2, P1. P1 relies on P3, so P3 is held back
            // until after P1, which gives P2, P1, P3 as asserted.
            bool reboot = new UnInstallMsi.UnInstallMsi().UnInstallPatchMsiS("/nonexistent");

            Assert.True(reboot);
            Assert.Equal(new[] { "{P2}", "{P1}", "{P3}" }, UninstallCommands());
            // This separate log must also record the removal of P3, the patch that was held back.
            Assert.Contains("Removing product {P3}", File.ReadAllText("/tmp/ufSpUnInstallLog.log"));
            string log = File.ReadAllText(UnInstallLog);
            // Mono 的注册表把项名保存为小写
            Assert.Contains("无法卸载 KB-U8V13-3-20200301-3 因为KB-U8V13-1-20200101-1依赖该补丁！", log, StringComparison.OrdinalIgnoreCase);
            Assert.Contains("补丁备份路径：", log);
            Assert.False(Machine.Exists(SpInfo + "KB-U8V13-1-20200101-1"));
            Assert.False(Machine.Exists(SpInfo + "KB-U8V13-2-20200201-2"));
            Assert.True(Machine.Exists(SpInfo + "U8ERP-KB-U8V13-4-20200401-4"));
            // The ISD key must not exist after the run.
            Assert.False(Machine.Exists(V870 + @"\ISD"));
            Assert.True(Directory.Exists(Path.Combine(installPath, "UFUNINSTALL")));

            Environment.SetEnvironmentVariable("MSI_FILES_IN_USE", null);
            // The key for P4 is still present, but only P5 and P7 are new. Because P7 fails, the
            // call must return false.
            Environment.SetEnvironmentVariable("MSI_REMOVAL_FAILS", "{P7}");
            SeedPatch("KB-U8V13-5-20200501-5", "P5", "2020-05-01 10:00:00");
            SeedPatch("KB-U8V13-7-20200701-7", "P7", "2020-07-01 10:00:00");
            Assert.False(new UnInstallMsi.UnInstallMsi().UnInstallPatchMsiS("/nonexistent"));
            Environment.SetEnvironmentVariable("MSI_REMOVAL_FAILS", null);
            // 卸载失败的补丁留在注册表中，下次再卸载
            Assert.True(Machine.Exists(SpInfo + "KB-U8V13-7-20200701-7"));
            Assert.False(Machine.Exists(SpInfo + "KB-U8V13-5-20200501-5"));
            log = File.ReadAllText(UnInstallLog);
            // The failure is logged with code 1603, and P7 is not reported as removed.
            Assert.Contains("补丁卸载失败，错误码：1603", log);
            Assert.DoesNotContain("KB-U8V13-7-20200701-7被成功卸载", log, StringComparison.OrdinalIgnoreCase);
            // Only the install folder is deleted; the log and the registry are reset by the next
            // test.
            Directory.Delete(installPath, true);
        }

        [Fact]
        public void PatchWithEmptyUninstallCodeIsOnlyUnflagged()
        {
            File.Delete(UnInstallLog);
            Machine.Remove(V870);
            // With an empty uninstall code, the patch's key is removed but no command reaches the
            // installer.
            SeedPatch("KB-U8V13-6-20200601-6", "", "2020-06-01 10:00:00");

            new UnInstallMsi.UnInstallMsi().UnInstallPatchMsiS("/nonexistent");

            Assert.False(Machine.Exists(SpInfo + "KB-U8V13-6-20200601-6"));
            Assert.Empty(UninstallCommands());
        }

        [Fact]
        public void VarifySpNameAcceptsFivePartsWithANumericSerialOnly()
        {
            UnInstallMsi.UnInstallMsi uninstall = new UnInstallMsi.UnInstallMsi();
            string msg;

            // Surrounding spaces are trimmed; the name has five dash-separated parts, and msg
            // returns the third part, "12".
            Assert.True(uninstall.VarifySpName(" KB-U8V13-12-20200101-7 ", out msg));
            Assert.Equal("12", msg);
            Assert.False(uninstall.VarifySpName("  ", out msg));
            Assert.Equal("补丁名称为空！", msg);
            // Four parts fail the format check; the next case fails because the serial "X2" is not
            // a number.
            Assert.False(uninstall.VarifySpName("KB-U8V13-12-20200101", out msg));
            Assert.Contains("格式不对", msg);
            Assert.False(uninstall.VarifySpName("KB-U8V13-X2-20200101-7", out msg));
            Assert.Equal("序列号中包含非法的字符！序列号必须为数值型。", msg);
        }

        [Fact]
        public void Add64RegisterIn64systemWritesTheCertificateChainTimeouts()
        {
            const string config = @"SOFTWARE\Microsoft\Cryptography\OID\EncodingType 0\CertDllCreateCertificateChainEngine\Config";

            new AddRegister().Add64RegisterIn64system();

            // Both timeouts are read back as ints, so they were written as DWORDs.
            Assert.Equal(512, Machine.Value(config, "ChainUrlRetrievalTimeoutMilliseconds"));
            Assert.Equal(1280, Machine.Value(config, "ChainRevAccumulativeUrlRetrievalTimeoutMilliseconds"));
        }

        [Fact]
        public void SetupInfoCollectorControlsU8ServicesOnlyOnAU8Server()
        {
            SetupInfoCollector collector = new SetupInfoCollector();
            Machine.Install("UFNet", "Running");
            Machine.Install("U8TaskService", "Stopped");

            // With no role under Install\Installed, both ALL calls leave the services as they
            // were.
            Assert.False(collector.U8ServerMust());
            collector.StopServiceALL();
            collector.StartServiceALL();
            Assert.Equal("Running", Machine.Status("UFNet"));
            Assert.Equal("Stopped", Machine.Status("U8TaskService"));

            // Each role alone makes U8ServerMust true. The key is removed after each check, so
            // only one role exists at a time.
            foreach (string server in new[] { "DBServer", "U8AppServer", "WebServer", "AppServer" })
            {
                Machine.Seed(V870 + @"\Install\Installed\" + server);
                Assert.True(collector.U8ServerMust(), server);
                Machine.Remove(V870 + @"\Install\Installed\" + server);
            }
            Machine.Seed(V870 + @"\Install\Installed\AppServer");
            collector.StopServiceALL();
            Assert.Equal("Stopped", Machine.Status("UFNet"));
            collector.StartServiceALL();
            Assert.Equal("Running", Machine.Status("UFNet"));
            // StartServiceALL also starts U8TaskService, which was stopped before the calls.
            Assert.Equal("Running", Machine.Status("U8TaskService"));

            // StopService and StartService act on the single service named.
            collector.StopService("UFNet");
            Assert.Equal("Stopped", Machine.Status("UFNet"));
            collector.StartService("UFNet");
            Assert.Equal("Running", Machine.Status("UFNet"));
            Machine.Remove(V870);
            Machine.UninstallAll();
        }
    }
}
