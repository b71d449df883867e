/*
 * Runs the tool's Main against a seeded registry and seeded service files. The tests check that U8
 * keys are deleted while other vendors' keys are kept, that Ras keys and services are removed only
 * when MiniRas u8uninstallcheck is "0", and that JAVA_HOME is written only when the PDM install
 * folder exists. They also exercise OperationService's service and start-type calls. Each test
 * seeds state, runs, asserts, and then removes what the tool leaves behind, because the registry
 * and services are shared by all tests.
 */
using System;
using System.IO;
using UFIDA.U8.U8CleanTool;
using Xunit;

namespace U8Tools.Tests
{
    public class U8CleanToolTests
    {
        /// <summary>
        /// The leading and trailing backslashes let this sit between a root and a GUID, for example
        /// "SOFTWARE" + Uninstall + "{…}" gives
        /// SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{…}.
        /// </summary>
        private const string Uninstall = @"\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string MiniRas = @"SOFTWARE\Wow6432Node\Comexe Ras Sys\MiniRas";
        /// <summary>
        /// The trailing backslash lets a data source name be appended as a subkey, as in OdbcIni +
        /// "RasMySql".
        /// </summary>
        private const string OdbcIni = @"SOFTWARE\Wow6432Node\ODBC\ODBC.INI\";
        private static readonly string[] RasServices = { "Ras Database Service", "RasBasicManage", "RasMonitor", "RasWebService" };

        [Fact]
        public void MainDeletesU8RegistryKeysAndRasKeysOnlyWhenRasMayBeUninstalled()
        {
            // Both the 64-bit and Wow6432Node views are listed, so the tool must clear each view.
            // Every key gets a Version value.
            string[] u8Keys =
            {
                @"SOFTWARE\Selsaro\WF\V8.700", @"SOFTWARE\Wow6432Node\Selsaro\WF\V8.700",
                @"SOFTWARE\用友软件股份有限公司", @"SOFTWARE\Wow6432Node\用友软件",
                @"SOFTWARE\UFMOM", @"SOFTWARE\Wow6432Node\UFMOM",
                @"SOFTWARE" + Uninstall + "{D7B0234F-310C-4726-85B9-61031C4C73A4}",
                @"SOFTWARE\Wow6432Node" + Uninstall + "{AC6650CD-67D9-4EEF-B6FA-CF51505194D2}",
                @"SOFTWARE" + Uninstall + "{03FC4463-C12B-40B8-A4D0-FB1654987C14}",
                @"SOFTWARE\Wow6432Node" + Uninstall + "{a0000000-0000-0000-0000-00000000000a}",
                @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_USE_WINDOWEDSELECTCONTROL",
                @"SOFTWARE\Wow6432Node\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_USE_WINDOWEDSELECTCONTROL",
                @"SYSTEM\ControlSet001\Services\Eventlog\Application\U8DispatchService",
                @"SYSTEM\CurrentControlSet\Services\Eventlog\Application\UTUService"
            };
            // These keys are near misses: the same parents as the U8 keys, an unrelated uninstall
            // GUID and an unrelated event log source. Main must leave all of them.
            string[] otherKeys =
            {
                @"SOFTWARE\OtherVendor", @"SOFTWARE\Wow6432Node\OtherVendor",
                @"SOFTWARE" + Uninstall + "{11111111-2222-3333-4444-555555555555}",
                @"SYSTEM\ControlSet001\Services\Eventlog\Application\OtherService"
            };
            foreach (string key in u8Keys)
            {
                Machine.Seed(key, "Version", "1");
            }
            foreach (string key in otherKeys)
            {
                Machine.Seed(key);
            }
            // With the check set to "1", the first run must keep MiniRas and the RasMySql data
            // source key.
            Machine.Seed(MiniRas, "u8uninstallcheck", "1");
            Machine.Seed(OdbcIni + "RasMySql");
            // Both values live in the same ODBC Data Sources key, so the test can later check that
            // only the RasMySql entry is removed.
            Machine.Seed(OdbcIni + "ODBC Data Sources", "RasMySql", "MySQL ODBC 5.1 Driver");
            Machine.Seed(OdbcIni + "ODBC Data Sources", "OtherDsn", "SQL Server");

            Machine.RunU8CleanTool();

            foreach (string key in u8Keys)
            {
                Assert.False(Machine.Exists(key), key);
            }
            foreach (string key in otherKeys)
            {
                Assert.True(Machine.Exists(key), key);
            }
            Assert.True(Machine.Exists(MiniRas));
            Assert.True(Machine.Exists(OdbcIni + "RasMySql"));

            // MiniRas still exists, so this only changes the value to "0". The next run must then
            // delete MiniRas and the RasMySql key.
            Machine.Seed(MiniRas, "u8uninstallcheck", "0");
            Machine.RunU8CleanTool();

            Assert.False(Machine.Exists(MiniRas));
            Assert.False(Machine.Exists(OdbcIni + "RasMySql"));
            // 只从数据源列表中去掉 RasMySql，其他的数据源还在
            Assert.Null(Machine.Value(OdbcIni + "ODBC Data Sources", "RasMySql"));
            Assert.Equal("SQL Server", Machine.Value(OdbcIni + "ODBC Data Sources", "OtherDsn"));

            // 没有 RasMySql 数据源项时也去掉列表中的 RasMySql
            Machine.Seed(MiniRas, "u8uninstallcheck", "0");
            // MiniRas was deleted by the previous run and is recreated by the line above. The
            // RasMySql subkey is not recreated, so only the list entry exists.
            Machine.Seed(OdbcIni + "ODBC Data Sources", "RasMySql", "MySQL ODBC 5.1 Driver");
            Machine.RunU8CleanTool();
            Assert.Null(Machine.Value(OdbcIni + "ODBC Data Sources", "RasMySql"));
            // The tool keeps these keys, so the test deletes them itself. The U8 keys are already
            // gone.
            Machine.Remove(OdbcIni + "ODBC Data Sources");
            foreach (string key in otherKeys)
            {
                Machine.Remove(key);
            }
        }

        [Fact]
        public void MainDeletesRasServicesOnlyWhenRasMayBeUninstalled()
        {
            foreach (string service in RasServices)
            {
                Machine.Install(service, "Running");
            }
            // OtherService is a control: it must survive the run that removes the Ras services.
            Machine.Install("OtherService", "Running");
            Machine.Seed(MiniRas, "u8uninstallcheck", "1");

            Machine.RunU8CleanTool();

            foreach (string service in RasServices)
            {
                // With the check set to "1", the services are neither deleted nor stopped.
                Assert.Equal("Running", Machine.Status(service));
            }

            Machine.Seed(MiniRas, "u8uninstallcheck", "0");
            Machine.RunU8CleanTool();

            foreach (string service in RasServices)
            {
                // Null means the service file is gone, that is, the service was deleted.
                Assert.Null(Machine.Status(service));
            }
            Assert.Equal("Running", Machine.Status("OtherService"));
            Machine.UninstallAll();
        }

        [Fact]
        public void MainSetsJavaHomeFromPdmInstallDirOnlyWhenItExists()
        {
            const string pdm = @"SOFTWARE\Wow6432Node\peldavikPDM\SERVER\7.6";
            const string environment = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
            // 像 README 说的那样把 Setx.exe 放到系统文件夹
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setx.exe"),
                Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\Setx.exe", true);
            // 安装目录中有空格，像 Program Files 下的目录
            string installDir = Path.Combine(Path.GetTempPath(), "Program Files " + Path.GetRandomFileName());

            // No PDM key exists yet, so the tool must not write JAVA_HOME.
            Machine.RunU8CleanTool();
            Assert.Null(Machine.Value(environment, "JAVA_HOME"));

            // The key now points to a folder that is not yet created, which must still leave
            // JAVA_HOME unwritten.
            Machine.Seed(pdm, "InstallDIR", installDir);
            Machine.RunU8CleanTool();
            Assert.Null(Machine.Value(environment, "JAVA_HOME"));

            Directory.CreateDirectory(installDir);
            Machine.RunU8CleanTool();
            // The expected value joins with a backslash on every platform. For example, a folder
            // "/tmp/Program Files ab12" gives "/tmp/Program Files ab12\JDK\jdk1.6.0_26", and the
            // space must survive.
            Assert.Equal(installDir + @"\JDK\jdk1.6.0_26", Machine.Value(environment, "JAVA_HOME"));
            // Only the PDM key and the folder are cleaned up; JAVA_HOME is left in the environment
            // key.
            Machine.Remove(pdm);
            Directory.Delete(installDir);
        }

        [Fact]
        public void ServiceCallsWorkOnInstalledServicesAndFailOnMissingOnes()
        {
            OperationService operation = new OperationService();
            Machine.Install("U8TestService", "Stopped");

            // The lower-case name finds "U8TestService", so lookup ignores case.
            Assert.True(operation.ServiceExist("u8testservice"));
            Assert.False(operation.ServiceIsRunning("U8TestService"));
            Assert.True(operation.ServiceStart("U8TestService"));
            Assert.True(operation.ServiceIsRunning("U8TestService"));
            // ServiceStop returns true and writes Stopped to the file, which the next line reads
            // directly.
            Assert.True(operation.ServiceStop("U8TestService"));
            Assert.Equal("Stopped", Machine.Status("U8TestService"));
            operation.DeleteService("U8TestService");
            Assert.Null(Machine.Status("U8TestService"));

            // After deletion these calls return false and do not let the store's
            // InvalidOperationException for unknown names escape.
            Assert.False(operation.ServiceExist("U8TestService"));
            Assert.False(operation.ServiceStart("U8TestService"));
            Assert.False(operation.ServiceStop("U8TestService"));
        }

        [Fact]
        public void ServiceStartTypeIsReadAndChangedInTheRegistry()
        {
            OperationService operation = new OperationService();
            // Start is seeded as the int 2, a DWORD, but GetServiceStartType returns it as the
            // string "2".
            Machine.Seed(@"SYSTEM\CurrentControlSet\Services\U8TestService", "Start", 2);

            Assert.Equal("2", operation.GetServiceStartType("U8TestService"));
            Assert.True(operation.ChangeServiceStartType(4, "U8TestService"));
            // The new start type is read back as an int, so it was written as a number and not as
            // text.
            Assert.Equal(4, Machine.Value(@"SYSTEM\CurrentControlSet\Services\U8TestService", "Start"));

            // A service with no registry key gives an empty string and a false result, not an
            // exception.
            Assert.Equal(string.Empty, operation.GetServiceStartType("NoSuchService"));
            Assert.False(operation.ChangeServiceStartType(4, "NoSuchService"));
            Machine.Remove(@"SYSTEM\CurrentControlSet\Services\U8TestService");
        }
    }
}
