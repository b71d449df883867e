/*
 * Helpers that give the tests a controllable machine, acting on Registry.LocalMachine and on the
 * service files in SCM_SERVICES_DIR. The service helpers read and write the same
 * one-file-per-service layout that the service store reads: the file name is the service name and
 * the text is the status. RunU8CleanTool starts the cleaning tool through its real entry point, so
 * each test first seeds keys and services, then runs the tool, then inspects what is left.
 */
using System;
using System.IO;
using Microsoft.Win32;
using UFIDA.U8.U8CleanTool;
using Xunit;

// 注册表、服务和日志是整台机器共用的：测试依次运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace U8Tools.Tests
{
    /// <summary>
    /// 测试用的机器：注册表（MONO_REGISTRY_PATH）和已安装的服务（SCM_SERVICES_DIR）
    /// </summary>
    static class Machine
    {
        /// <summary>
        /// 像程序本身那样运行 U8CleanTool 的 Main
        /// </summary>
        public static void RunU8CleanTool()
        {
            // The single element of the object array is the whole string[] args, so Main gets no
            // arguments. The target is null because an entry point is static.
            typeof(DeleteU8Register).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
        }

        public static void Seed(string key, string name = null, object value = null)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                if (name != null)
                {
                    k.SetValue(name, value);
                }
            }
        }

        public static object Value(string key, string name)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
            {
                // A missing key and a missing value both give null, so an assertion on null cannot
                // tell the two apart.
                return k == null ? null : k.GetValue(name);
            }
        }

        public static bool Exists(string key)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
            {
                return k != null;
            }
        }

        public static void Remove(string key)
        {
            // Passing false means removing an absent key does nothing, so cleanup still works
            // after the tool has already deleted the key.
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }

        private static string ServicesDir
        {
            // There is no fallback to the temp folder here, so SCM_SERVICES_DIR must be set, and
            // to the folder the service store reads.
            get { return Environment.GetEnvironmentVariable("SCM_SERVICES_DIR"); }
        }

        /// <summary>
        /// 安装一个服务（服务控制管理器替身的文件）
        /// </summary>
        public static void Install(string service, string status)
        {
            Directory.CreateDirectory(ServicesDir);
            File.WriteAllText(Path.Combine(ServicesDir, service), status);
        }

        /// <summary>
        /// 服务的状态，没有安装时为 null
        /// </summary>
        public static string Status(string service)
        {
            string file = Path.Combine(ServicesDir, service);
            // The raw text is returned without trimming, and the file name must match exactly,
            // with no case-insensitive search.
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        public static void UninstallAll()
        {
            // Every service file is deleted, including those installed by other tests; this works
            // because the tests run one at a time.
            foreach (string file in Directory.GetFiles(ServicesDir))
            {
                File.Delete(file);
            }
        }
    }
}
