// 服务控制管理器的替身（stand-in for the Windows Service Control Manager）：已安装的服务和它们的状态
// 保存在设置 SCM_SERVICES_DIR 指定的文件夹里，一个服务一个文件，文件名是服务名，内容是状态
// （Running 或 Stopped）。ServiceController 和 sc.exe 共用这些文件，因为 sc.exe 在自己的进程里运行。
using System;
using System.IO;

namespace System.ServiceProcess
{
    /// <summary>
    /// 已安装的服务
    /// </summary>
    internal static class ServiceStore
    {
        /// <summary>
        /// 保存服务的文件夹
        /// </summary>
        private static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SCM_SERVICES_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Path.GetTempPath(), "ScmServices");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// 所有已安装的服务名
        /// </summary>
        public static string[] Names()
        {
            string[] files = Directory.GetFiles(Folder);
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = Path.GetFileName(files[i]);
            }
            return files;
        }

        /// <summary>
        /// 服务的文件，服务名不区分大小写；没有安装的服务抛出 InvalidOperationException
        /// </summary>
        private static string FileOf(string serviceName)
        {
            foreach (string file in Directory.GetFiles(Folder))
            {
                if (string.Equals(Path.GetFileName(file), serviceName, StringComparison.OrdinalIgnoreCase))
                {
                    return file;
                }
            }
            throw new InvalidOperationException("Service " + serviceName + " was not found on computer '.'.");
        }

        public static string GetStatus(string serviceName)
        {
            return File.ReadAllText(FileOf(serviceName)).Trim();
        }

        public static void SetStatus(string serviceName, string status)
        {
            File.WriteAllText(FileOf(serviceName), status);
        }

        public static void Delete(string serviceName)
        {
            File.Delete(FileOf(serviceName));
        }
    }
}
