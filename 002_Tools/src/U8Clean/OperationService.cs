/*
 * Controls Windows services for a cleanup tool: it checks whether a service exists or is running,
 * starts and stops it with a ten-second wait, reads or writes its start type under
 * SYSTEM\CurrentControlSet\Services, and removes it by running sc.exe. DeleteRASServices reads a
 * flag under a Comexe Ras Sys\MiniRas registry key, using the Wow6432Node path when
 * DeleteU8Register.Detect3264 returns "64". Only when that flag is "0" does it pass four RAS
 * services to DeleteService. DeleteService calls ServiceExist, then ServiceStop, then sc.exe
 * delete. Most methods catch their exceptions and report failure as false, an empty string or a
 * console line instead of throwing.
 */
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;

using Microsoft.Win32;

namespace UFIDA.U8.U8CleanTool
{
    /// <summary>
    /// 服务控制
    /// </summary>
    public class OperationService
    {
        #region 服务操作
        /// <summary>
        /// 删除RAS服务
        /// </summary>
        public void DeleteRASServices()
        {

            #region 32位系统
            // Detect3264 is called separately for each branch; if it returns anything other than
            // "32" or "64", neither branch runs and no service is removed.
            if (new DeleteU8Register().Detect3264() == "32")
            {
                #region serviceinst.dll
                string rootkey32 = @"SOFTWARE\Comexe Ras Sys\MiniRas";
                string S32 = "";
                // The key is opened writable; when it is missing OpenSubKey returns null and this
                // branch does nothing.
                RegistryKey retkey32 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(rootkey32, true);
                if (retkey32 != null)
                {
                    try
                    {
                        // If the value is absent, GetValue returns null and ToString throws; the
                        // empty catch absorbs it, so no service is deleted.
                        S32 = (retkey32.GetValue("u8uninstallcheck")).ToString();
                        // Only the exact string "0" triggers deletion; any other value, such as
                        // "1", leaves the services in place.
                        if (S32 == "0")
                        {
                            // DeleteService checks existence itself, so services that are not
                            // installed are skipped without error.
                            DeleteService("Ras Database Service");
                            DeleteService("RasBasicManage");
                            DeleteService("RasMonitor");
                            DeleteService("RasWebService");   
                        }
                    }
                    catch (Exception)
                    {
                        
                    }
                    
                }
                #endregion

            }
            #endregion

            #region 64位系统
            if (new DeleteU8Register().Detect3264() == "64")
            {
                // On the 64-bit branch the same key is read from Wow6432Node, the 32-bit registry
                // view.
                string rootkey64 = @"SOFTWARE\Wow6432Node\Comexe Ras Sys\MiniRas";
                string S64 = "";
                RegistryKey retkey64 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(rootkey64, true);
                if (retkey64 != null)
                {
                    try
                    {
                        S64 = (retkey64.GetValue("u8uninstallcheck")).ToString();
                        if (S64 == "0")
                        {
                            DeleteService("Ras Database Service");
                            DeleteService("RasBasicManage");
                            DeleteService("RasMonitor");
                            DeleteService("RasWebService");
                        }
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }
            #endregion







        }


        /// <summary>
        /// 查看服务状态是否正常
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public bool ServiceIsRunning(string serviceName)
        {
            // There is no catch here: for a service that is not installed, reading Status throws
            // to the caller. Only Running returns true; StartPending or Paused return false.
            ServiceController service = new ServiceController(serviceName);
            if (service.Status == ServiceControllerStatus.Running)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        /// <param name="serviseName"></param>
        /// <returns></returns>
        public bool ServiceStop(string serviseName)
        {
            Console.WriteLine("停止服务:" + serviseName);
            try
            {
                ServiceController service = new ServiceController(serviseName);

                // A service that is already stopped returns true at once without calling Stop.
                if (service.Status == ServiceControllerStatus.Stopped)
                {
                    return true;
                }

                // 10000 ms gives a ten-second limit; if the service has not stopped by then
                // WaitForStatus throws, and the catch turns that into false.
                TimeSpan span = TimeSpan.FromMilliseconds(10000);

                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, span);
            }
            catch
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// 修改服务启动方式
        /// </summary>
        /// <param name="serviceName"></param>
        public bool ChangeServiceStartType(int startType, string serviceName)
        {
            try
            {
                // The path is opened one subkey at a time, and only the service key is writable. A
                // missing service makes OpenSubKey return null, so SetValue throws and the method
                // returns false.
                RegistryKey sysKey = Registry.LocalMachine;
                RegistryKey sys = sysKey.OpenSubKey("SYSTEM");
                RegistryKey currentControlSet = sys.OpenSubKey("CurrentControlSet");
                RegistryKey services = currentControlSet.OpenSubKey("Services");
                RegistryKey serviceNameKey = services.OpenSubKey(serviceName, true);
                // The value is written as an int (a DWORD); in the Windows service registry 2
                // means automatic, 3 manual and 4 disabled.
                serviceNameKey.SetValue("Start", startType);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取服务启动方式
        /// </summary>
        /// <returns></returns>
        public string GetServiceStartType(string serviceName)
        {
            try
            {
                RegistryKey sysKey = Registry.LocalMachine;
                RegistryKey sys = sysKey.OpenSubKey("SYSTEM");
                RegistryKey currentControlSet = sys.OpenSubKey("CurrentControlSet");
                RegistryKey services = currentControlSet.OpenSubKey("Services");
                RegistryKey serviceNameKey = services.OpenSubKey(serviceName, true);
                // Returns the DWORD as text, e.g. "3" for manual; any failure, including a missing
                // key or value, yields an empty string.
                return serviceNameKey.GetValue("Start").ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 服务是否存在
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public bool ServiceExist(string serviceName)
        {
            Console.WriteLine("服务是否存在 :" + serviceName);
            try
            {
                // The match is case-insensitive through ToLower and compares only the service
                // name, not the display name.
                foreach (var service in ServiceController.GetServices())
                {
                    if (service.ServiceName.ToLower() == serviceName.ToLower())
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// 停止服务
        /// </summary>
        /// <param name="serviceName">服务名</param>
        private void StopService(string serviceName)
        {
            // Unlike ServiceStop, this polls instead of using WaitForStatus: at most 60 rounds of
            // one second each, so the wait is up to about one minute.
            if (ServiceExist(serviceName))
            {
                ServiceController sc = new ServiceController(serviceName);
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    sc.Stop();
                    //等待指定的时间
                    for (int i = 0; i < 60; i++)
                    {
                        // Refresh is needed because ServiceController caches Status; without it
                        // the loop would keep seeing Running.
                        sc.Refresh();
                        Thread.Sleep(1000);
                        if (sc.Status == ServiceControllerStatus.Stopped)
                        {
                            break;
                        }
                        // After the last round the method only logs and returns; it never throws
                        // and reports no result.
                        if (i == 59)
                        {
                            Console.WriteLine("stopservices:" + serviceName + "error!");
                        }
                    }
                }

            }
        }
        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public bool ServiceStart(string serviceName)
        {
            try
            {
                ServiceController service = new ServiceController(serviceName);
                // Mirrors ServiceStop: Running returns true at once, otherwise it starts the
                // service and waits up to ten seconds, returning false on timeout or error.
                if (service.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }

                TimeSpan span = TimeSpan.FromMilliseconds(10000);

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, span);
            }
            catch
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// 卸载服务
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="ServiceName"></param>
        private void UnInstallService(string filepath, string ServiceName)
        {

        



            try
            {
                if (ServiceExist(ServiceName))
                {
                    // AssemblyInstaller runs the installer classes in the assembly at filepath;
                    // UseNewContext gives it a fresh install context, and Uninstall gets null as
                    // the saved state.
                    AssemblyInstaller AssemblyInstallerObj = new AssemblyInstaller();
                    AssemblyInstallerObj.UseNewContext = true;
                    AssemblyInstallerObj.Path = filepath;
                    AssemblyInstallerObj.Uninstall(null);
                    AssemblyInstallerObj.Dispose();
                }
            }
                catch(Exception ex)
                {
                    Console.WriteLine("unInstallServiceError\n"+ex.Message);
                    
                }


        }
        /// <summary>
        /// 删除服务
        /// </summary>
        /// <param name="ServiceName"></param>
        public void DeleteService(string ServiceName)
        {
            Console.WriteLine("删除服务:" + ServiceName);
            if (ServiceExist(ServiceName))
            {
                // The result of ServiceStop is ignored, so sc.exe delete runs even if the stop
                // failed or timed out.
                ServiceStop(ServiceName);
                try
                {
                    Process pro = new Process();
                    pro.StartInfo.FileName = "sc.exe";
                    // Quotes are stripped so the name stays inside one quoted argument; e.g. Ras
                    // Database Service becomes delete "Ras Database Service".
                    pro.StartInfo.Arguments = " delete \"" + ServiceName.Replace("\"", "") + "\"";
                    pro.StartInfo.RedirectStandardInput = true;
                    pro.StartInfo.RedirectStandardOutput = true;
                    pro.StartInfo.RedirectStandardError = true;
                    // UseShellExecute must be false for the stream redirection above;
                    // CreateNoWindow keeps the console window hidden.
                    pro.StartInfo.UseShellExecute = false;
                    pro.StartInfo.CreateNoWindow = true;
                    pro.Start();
                    // The wait has no timeout, and the exit code of sc.exe is never read, so a
                    // failed delete goes unreported.
                    pro.WaitForExit();
                }
                catch (Exception)
                {


                }



            }
        }
        #endregion



    }
}
