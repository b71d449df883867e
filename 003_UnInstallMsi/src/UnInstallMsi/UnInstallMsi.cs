/*
 * Removes installed patches recorded as subkeys of an SPINFO registry key, newest first, through
 * the Windows Installer API. UnInstallPatchMsiS makes sure the backup folder exists and orders the
 * patch names by their setuptime values. A first pass uninstalls each patch that no other recorded
 * patch lists in its relysp value and defers the rest; a second pass then uninstalls the deferred
 * ones. Each uninstall stops services through SetupInfoCollector, sets an ISD marker key, calls
 * MsiConfigureProductEx with logging enabled, clears the marker, runs msizap.exe when present and
 * scans the log for reboot hints. The support directory and reboot flag are instance state shared
 * by these steps, and AddRegister separately writes two certificate-chain timeout values.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Management;
using System.ServiceProcess;
using Microsoft.Win32;
namespace UnInstallMsi
{
    //射入64位系统中的注册表
    public class AddRegister
    {
        /// <summary>
        /// Creates the Config key with read/write access if it is absent, then writes the two
        /// values. Because they are passed as int, SetValue stores them as DWORD values.
        /// </summary>
        public void Add64RegisterIn64system()
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Cryptography\OID\EncodingType 0\CertDllCreateCertificateChainEngine\Config", RegistryKeyPermissionCheck.ReadWriteSubTree);
            key.SetValue("ChainUrlRetrievalTimeoutMilliseconds", 512);
            key.SetValue("ChainRevAccumulativeUrlRetrievalTimeoutMilliseconds", 1280);
        }
    }
    
    /// <summary>
    /// Holds the whole uninstall pipeline plus the helpers it needs: registry lookups, ordering,
    /// dependency checks, the installer calls and logging. Every registry path is chosen per call
    /// by comparing Detect3264() with "64", so each lookup runs its own WMI query.
    /// </summary>
    public class UnInstallMsi
    {
        /// <summary>
        /// Base key of the product's registry data in the native view. DeleteISDFlag removes the
        /// ISD subkey under it.
        /// </summary>
        private const string V870_KEY = @"SOFTWARE\Selsaro\WF\V8.700";
        /// <summary>
        /// The same key under Wow6432Node. It is used instead of V870_KEY when Detect3264 reports a
        /// 64-bit address width.
        /// </summary>
        private const string V870_64_KEY = @"SOFTWARE\Wow6432Node\Selsaro\WF\V8.700";
        /// <summary>
        /// 补丁的支持目录
        /// </summary>
        public string m_supportdir = "";
        /// <summary>
        /// 调用Msi来卸载补丁
        /// </summary>
        /// <param name="msiguid"></param>
        /// <param name="INSTALLLEVEL_DEFAULT"></param>
        /// <param name="INSTALLSTATE_ABSENT"></param>
        /// <param name="szInstallParam"></param>
        /// <returns></returns>
        [DllImport("Msi.dll")]
        public static extern int MsiConfigureProductEx(string msiguid, int INSTALLLEVEL_DEFAULT, int INSTALLSTATE_ABSENT, string szInstallParam);
        
        /// <summary>
        /// Sets the installer's internal UI level. No method shown here calls it.
        /// </summary>
        [DllImport("Msi.dll")]
        public static extern int MsiSetInternalUI(Int32 n,IntPtr str);
        /// <summary>
        /// Turns on installer logging for the following installer calls in this process.
        /// UnInstallMsiExec calls it right before MsiConfigureProductEx so that NeedReboot can read
        /// the log afterwards.
        /// </summary>
        [DllImport("Msi.dll")]
        public static extern int MsiEnableLog(int logmode,string logfile,int logattributes);
       /// <summary>
        ///  卸载补丁
       /// </summary>
        /// <param name="supportdir"></param>
        /// <returns></returns>
        public bool UnInstallPatchMsiS(string supportdir)
        {
            // m_supportdir must be set before any uninstall runs, because UnInstallMsiZap looks
            // for msizap.exe there. An exception anywhere in this block, including one from
            // CreateUfUninstallPath, ends all remaining work; it is logged, and the current reboot
            // flag is still returned.
            try
            {
                m_supportdir = supportdir;
                CreateUfUninstallPath();
                ArrayList unArray = new ArrayList();
                ArrayList unRelyArray = new ArrayList();
                //根据安装时间的倒序，将补丁发生了形成卸载队列
                unArray = MakeUninstallListold();
                // If UnInstallNoRelyMsi fails it sets unRelyArray to null. The Count check then
                // throws, and the catch below logs it.
                UnInstallNoRelyMsi(unArray, out unRelyArray);
                if (unRelyArray.Count > 0)
                {
                    UnInstallByRelyMsi(unRelyArray);
                }
            }
            catch (Exception e)
            {
                WriteLog("补丁卸载的过程中出现错误！异常信息：" + e.Message);
            }
            // isreboot is an instance field that UnInstallMsiExec only ever sets to true. Once any
            // uninstall on this instance reported a reboot, every later call returns true as well.
            return isreboot;
        }
        /// <summary>
        /// 卸载那些没有被依赖的补丁
        /// </summary>
        /// <param name="unArray"></param>
        /// <param name="unRelyArray"></param>
        private void UnInstallNoRelyMsi(ArrayList unArray, out ArrayList unRelyArray)
        {
            // Walks the newest-first list once. A patch that another recorded patch still depends
            // on is only recorded in unRelyArray and skipped; every other patch is uninstalled. A
            // name that fails VarifySpName skips the dependency check entirely but still goes on
            // to the uninstall steps.
            try
            {
                unRelyArray = new ArrayList();
                for (int i = 0; i < unArray.Count; i++)
                {
                    //获取补丁的名称
                    string spName = unArray[i].ToString().Trim();
                    string relySp = "";
                    string Msg = "";
                    // RelySpUninstalled returns false both when dependents exist and when its
                    // registry read throws. In either case the patch is deferred to the second
                    // pass.
                    if (VarifySpName(spName, out Msg))
                    {
                        WriteLog("名称检查：" + Msg);
                        //判断该补丁是否被其他使用或者是安装的补丁所依赖
                        if (RelySpUninstalled(spName, out relySp) == false)
                        {
                            //如果该补丁被其他安装的补丁所依赖，那么将该补丁保存在一个数组中，
                            //以便在所有的补丁卸载完毕以后，单独的卸载被依赖的补丁
                            unRelyArray.Add(spName);
                            //将被依赖的补丁输出到ue卸载日志中
                            WriteLog("无法卸载 " + spName + " 因为" + relySp + "依赖该补丁！");
                            continue;
                        }
                    }
                    string UninstallString = "";
                    // A patch with no matching SPINFO subkey is skipped silently. Its name cannot
                    // be in the registry, so there is nothing to uninstall or delete.
                    if (GetUninstallInfo(spName, out UninstallString))
                    {
                        //如果返回的卸载字符串不为“{}”，也就说能在注册表中找到补丁的卸载信息
                        if (UninstallString != "{}")
                        {
                            // GetUninstallInfo wraps the subkey's default value in braces. An
                            // empty or missing value therefore gives exactly "{}", which is
                            // treated as having no installer product to remove.
                            bool uninstalled = UnInstallMsiExec(UninstallString);
                            //验证补丁是否被卸载
                            if (uninstalled && GetUninstallInfo(spName, out UninstallString))
                            {
                                WriteLog("补丁" + spName + "被成功卸载！");
                            }
                            //删除卸载成功的补丁的注册表信息；卸载失败时保留，以便下次再卸载
                            if (uninstalled)
                            {
                                DeleteMSIFlag(spName);
                            }
                        }
                        else
                        {
                            // With no product code recorded, only the SPINFO subkey is removed, so
                            // the patch stops appearing in later runs.
                            DeleteMSIFlag(spName);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Setting the out value to null here makes UnInstallPatchMsiS throw on Count, and
                // that throw is caught and logged there.
                unRelyArray = null;
                WriteLog("卸载补丁过程中出现问题：" + e.Message);
            }
        }
        /// <summary>
        /// 卸载那些被依赖的补丁
        /// </summary>
        /// <param name="unRelyArray"></param>
        private void UnInstallByRelyMsi(ArrayList unRelyArray)
        {
            // Second pass over the patches deferred for having dependents. It does not check
            // dependencies again, and the name check only adds a log line. Unlike the first pass,
            // it sends "{}" to the installer like any other code and never deletes the SPINFO
            // subkey.
            try
            {
                for (int i = 0; i < unRelyArray.Count; i++)
                {
                    //获取补丁的名称
                    string spName = unRelyArray[i].ToString().Trim();
                    string Msg = "";
                    if (VarifySpName(spName, out Msg))
                    {
                        WriteLog("名称检查合法：" + Msg);
                    }
                    string UninstallString = "";
                    if (GetUninstallInfo(spName, out UninstallString))
                    {
                        //如果能在注册表中找到补丁的卸载信息
                        bool uninstalled = UnInstallMsiExec(UninstallString);
                        //验证补丁是否被卸载
                        if (uninstalled && GetUninstallInfo(spName, out UninstallString))
                        {
                            WriteLog("补丁" + spName + "被成功卸载！");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                unRelyArray = null;
                WriteLog("卸载被依赖补丁过程中出现问题：" + e.Message);
            }

        }
        /// <summary>
        /// 调用Msi.dll来真正的执行补丁包的卸载
        /// </summary>
        /// <param name="UninstallString"></param>
        /// <returns>补丁是否被卸载（或者已经不在机器上）</returns>
        private bool UnInstallMsiExec(string UninstallString)
        {
            // The msiexec command line is built only for the log. The uninstall itself goes
            // through MsiConfigureProductEx with install level 0 and state 2, as the DllImport
            // parameter names describe, plus the property string in str. The order matters:
            // services are stopped and the ISD marker is set before the call, then the marker is
            // removed and msizap runs. The log is scanned last, after the installer has finished
            // writing it.
            try
            {
                string m_appname = "msiexec.exe";
                string logFile = Path.GetTempPath() + @"\ufSpUnInstallLog.log";
                string m_parameters = " /x " +
                                     UninstallString +
                                     " /passive  /norestart  /L*v \"" +
                                     logFile + "\" ARPSYSTEMCOMPONENT=1";
                // Creates a new collector on every uninstall. StopServiceALL stops services only
                // when one of the server install keys exists, and it logs each per-service failure
                // without stopping the run.
                SetupInfoCollector s = new SetupInfoCollector();
                s.StopServiceALL();
                AddISDFlag();
                WriteLog("卸载命令：" + m_appname + m_parameters);
                WriteLog("开始卸载：");
                string str = "REBOOT=ReallySuppress ARPSYSTEMCOMPONENT=1 CADEPEND=0 CAREMOVE=\"ALL\"   CACOMPAREDATE=\"Y\" ";
                //与命令行的 /L*v 相同：全部信息加上详细信息（INSTALLLOGMODE_VERBOSE），覆盖原来的日志
                MsiEnableLog(0x1FDF, logFile, 0);
                int result = MsiConfigureProductEx(UninstallString, 0, 2, str);
                DeleteISDFlag();
                // msizap runs after every installer call whatever the result, and it also runs
                // when the product was already absent (1605).
                UnInstallMsiZap(UninstallString);
                // If the log file is missing, NeedReboot throws. The catch below then returns
                // false, even though the installer call has already run.
                if (NeedReboot(logFile))
                {
                    isreboot = true;
                }
                //0：成功；3010：成功，需要重启；1605：机器上没有这个产品
                if (result != 0 && result != 3010 && result != 1605)
                {
                    WriteLog("补丁卸载失败，错误码：" + result);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                WriteLog("执行MSI包卸载的过程中出现问题：" + e.Message);
                return false;
            }
        }
        /// <summary>
        /// 根据卸载日志判断是否需要机器重启
        /// </summary>
        /// <param name="logFile"></param>
        /// <returns></returns>
        private bool NeedReboot(string logFile)
        {
            // Reads the entire log into memory and sets the result if either marker text appears
            // anywhere in it. Both searches run independently, so finding one or both gives the
            // same true result. The local variable hides the field of the same name; the caller
            // copies the result into the field.
            bool isreboot = false;
            StreamReader sr = new StreamReader(logFile);
            string reboot1 = "ReplacedInUseFiles property. Its value is '1'";
            string reboot2 = "ScheduleReboot";
            string s = sr.ReadToEnd();
            int i = s.IndexOf(reboot1);
            if (i >= 0)
            {
                isreboot = true;
            }
            int j = s.IndexOf(reboot2);
            if (j >= 0)
            {
                isreboot = true;
            }
            sr.Close();
            return isreboot;
        }
        /// <summary>
        /// 如果Icreoset不能胜任微软补丁的 卸载,则利用微软提供的MSizap.exe来卸载;
        /// </summary>
        /// <param name="UninstallString"></param>
        private void UnInstallMsiZap(string UninstallString)
        {
            // Runs only when msizap.exe is in m_supportdir. It passes "t" and the braced product
            // code, with any double quotes stripped and a null code replaced by an empty string,
            // then blocks until the tool exits. Start failures are logged and swallowed.
            try
            {
                Process p = new Process();
                string m_app = m_supportdir + @"\msizap.exe";
                if (File.Exists(m_app))
                {
                    string m_parameters = " t  \"" + (UninstallString ?? "").Replace("\"", "") + "\"";
                    ProcessStartInfo ppsi = new ProcessStartInfo(m_app, m_parameters);
                    ppsi.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo = ppsi;
                    p.Start();
                    p.WaitForExit();
                }
            }
            catch (Exception e)
            {
                WriteLog("执行MSI包卸载的过程中出现问题：" + e.Message);
            }
        }
        /// <summary>
        /// 添加ISD的标志；以免卸载补丁的过程中出现断电
        /// </summary>
        public void AddISDFlag()
        {
            // On a 64-bit result this replaces the ISD_KEY field for the rest of this instance's
            // life, so later calls keep the Wow6432Node path even without the check.
            if (Detect3264() == "64")
            {
                ISD_KEY = ISD_KEY_64;
            }

            RegistryKey subKey = null;
            try
            {
                // Opens the key for writing or creates it, then sets its default value to "1". Any
                // registry error is swallowed, so the uninstall goes on without the marker.
                subKey = Registry.LocalMachine.OpenSubKey(ISD_KEY, true);
                if (subKey == null)//如果注册表的键值不存在
                    subKey = Registry.LocalMachine.CreateSubKey(ISD_KEY);
                subKey.SetValue(null, "1", RegistryValueKind.String);
            }
            catch
            {
            }
            finally
            {
                if (subKey != null)
                    subKey.Close();
            }
        }
        /// <summary>
        /// 删除注册表中的ISD为的标志
        /// </summary>
        public void DeleteISDFlag()
        {
            // Removes the ISD subkey that AddISDFlag created, from whichever view Detect3264
            // selects. The marker key therefore exists only while an installer call is running. A
            // missing subkey is not an error because throwOnMissingSubKey is false.
            RegistryKey subKey = null;
            subKey = Registry.LocalMachine.OpenSubKey(V870_KEY, true);
            if (Detect3264() == "64")
            {
                subKey = Registry.LocalMachine.OpenSubKey(V870_64_KEY, true);
            }
            try
            {
                if (subKey != null)//如果返回值指定注册表的键值存在
                {
                    subKey.DeleteSubKey("ISD", false);
                }
            }
            catch
            {
            }
            finally
            {
                if (subKey != null)
                    subKey.Close();
            }
        }
        /// <summary>
        /// 删除注册表中的补丁名称的Key
        /// </summary>
        /// <param name="msiname"></param>
        public void DeleteMSIFlag(string msiname)
        {
            // Deletes the patch's subkey under SPINFO, so it drops out of GetPatchMsiNames on the
            // next run. It fails silently if SPINFO or the subkey is missing.
            RegistryKey subKey = null;
            subKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Selsaro\WF\V8.700\SPINFO",true);
            if (Detect3264() == "64")
            {
                subKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Selsaro\WF\V8.700\SPINFO", true);
            }
            try
            {
                if (subKey != null)//如果返回值指定注册表的键值存在
                {
                    subKey.DeleteSubKey(msiname, false);
                }
            }
            catch
            {
            }
            finally
            {
                if (subKey != null)
                    subKey.Close();
            }
        }
        /// <summary>
        /// 按照补丁的安装顺序形成一个由晚到早的卸载顺序
        /// </summary>
        /// <returns></returns>
        private ArrayList MakeUninstallListold()
        {
            // Builds a list with exactly one entry per patch name. Every slot first holds a
            // placeholder ("0","0"). Each patch is then either placed at its own index (no setup
            // time) or insertion-sorted into the timed entries before it, newest first. On an
            // exception, the partial or empty list is returned.
            ArrayList unArray = new ArrayList();
            try
            {
                //读取安装的补丁名称
                ArrayList spsName = GetPatchMsiNames();
                int i=0;
                //定义一个长度与要安装的补丁个数相同的自定义的数组
                int Count = spsName.Count;
                MyItem[] array=new MyItem[Count];
                for (int x=0; x<Count; x++)
                {
                    array[x] = new MyItem("0","0");
                }
                //遍历已经安装的补丁包
                foreach (string spName1 in spsName)
                {
                    //去掉补丁名两端的空白
                    string spName=spName1.Trim();
                    //获取该补丁的安装时间
                    string STime = GetSetupTimeBySpName(spName);
                    //将补丁名和补丁安装时间定义成一个自定义对象
                    MyItem m = new MyItem(spName,STime);
                    // GetSetupTimeBySpName returns "0" when the key or the setuptime value is
                    // missing. Such a patch keeps its reading position and is never compared by
                    // date.
                    if (STime == "0")//如果时间为“0”
                    { 
                        array[i]=m;
                    }
                    else//如果补丁有安装时间
                    {
                        //将该补丁的安装的补丁插入进数组
                        InsertToArray(array,m,i);
                    }
                                        
                    // i counts patches processed so far, so slots at index i and above still hold
                    // placeholders during InsertToArray.
                    i=i+1;
                }
                for (int p = 0; p < Count; p++)
                {
                    unArray.Add(array[p].Key);
                }
                return unArray;
            }
            catch (Exception e)
            {
                WriteLog("按照安装时间形成卸载顺序的过程中出错-->" + e.Message);
                return unArray;
            }
        }
        /// <summary>
        /// 获取某安装的补丁的卸载的位置信息
        /// </summary>
        /// <param name="spName"></param>
        /// <param name="UninstallString"></param>
        /// <returns></returns>
        private bool GetUninstallInfo(string spName, out string UninstallString)
        {
            // Matches spName against the SPINFO subkey names ignoring case and returns the first
            // match's default value in braces. For example, a default value of ABC gives "{ABC}",
            // and a null default gives "{}". Returns false with an empty string when there is no
            // match or the read throws.
            RegistryKey machine = Registry.LocalMachine;
            RegistryKey machineUser = null;
            if (Detect3264() == "64")
            {
                machineUser = machine.OpenSubKey(@"SOFTWARE\Wow6432Node\Selsaro\WF\V8.700\SPINFO");
            }
            else
            {
                machineUser = machine.OpenSubKey(@"SOFTWARE\Selsaro\WF\V8.700\SPINFO");
            }
            try
            {
                if (machineUser != null)
                {
                    string[] spNames = machineUser.GetSubKeyNames();
                    if (spNames != null && spNames.Length > 0)
                    {
                        foreach (string sn in spNames)//遍历补丁的项
                        {
                            if (sn.ToUpper() == spName.ToUpper())
                            {
                                RegistryKey spKey = machineUser.OpenSubKey(sn);
                                if (spKey != null)
                                {
                                    UninstallString = (string)spKey.GetValue("");
                                    UninstallString = "{" + UninstallString + "}";
                                    return true;
                                }
                            }
                        }
                    }
                }
                UninstallString = "";
                return false;
            }
            catch
            {
                UninstallString = "";
                return false;
            }
        }
        /// <summary>
        /// 验证补丁名称的合法性
        /// </summary>
        /// <param name="spName"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public bool VarifySpName(string spName, out string Msg)
        {
            //首先去掉补丁名称中两端的空格；
            spName = spName.Trim();
            // A valid name has exactly five dash-separated parts and a third part that parses as
            // Int32. For a five-part name whose third part is 12, Msg becomes "12" and the result
            // is true. Any other count of parts, or a non-numeric third part, gives false with a
            // message.
            Msg = "";
            if (spName.Length == 0)
            {
                Msg = "补丁名称为空！";
                return false;
            }
            //-------------序列号合法性的检查 -----------------------
            string[] spNames = spName.Split('-');
            if (spNames.Length != 5)
            {
                Msg = "补丁名称" + spName + "格式不对！正确的格式：\r\nKB-产品版本-序号-日期-问题号";
                return false;
            }
            else
            {
                try
                {
                    int spNo = Convert.ToInt32(spNames[2]);
                    Msg = spNames[2];

                    return true;
                }
                catch
                {
                    Msg = "序列号中包含非法的字符！序列号必须为数值型。";
                    return false;
                }
            }
        }
        /// <summary>
        /// 判断该补丁是不是被其他补丁所依赖；
        /// </summary>
        /// <param name="spName"></param>
        /// <returns></returns>
        private bool RelySpUninstalled(string spName, out string relySp)
        {

            // Looks at every other SPINFO subkey that has a non-empty default value and a
            // non-empty relysp value. It splits relysp on '|' and compares each entry with spName,
            // ignoring case. Every dependent subkey name is collected into relySp, joined with
            // '、'. The result is false when any dependent is found and true when none is,
            // including when SPINFO itself is missing. Entries are not trimmed, so spaces around
            // '|' stop a match.
            RegistryKey machine = Registry.LocalMachine;
            RegistryKey machineUser = null;
            if (Detect3264() == "64")
            {
                machineUser = machine.OpenSubKey(@"SOFTWARE\Wow6432Node\Selsaro\WF\V8.700\SPINFO");
            }
            else
            {
                machineUser = machine.OpenSubKey(@"SOFTWARE\Selsaro\WF\V8.700\SPINFO");
            }

            try
            {
                relySp = "";
                if (machineUser != null)
                {
                    string[] spNames = machineUser.GetSubKeyNames();
                    if (spNames != null && spNames.Length > 0)
                    {
                        string[] spNames1 = null;
                        foreach (string sn in spNames)
                        {
                            // A patch listing itself in its own relysp is ignored, since its own
                            // subkey is skipped here.
                            if (sn.ToUpper() != spName.ToUpper())
                            {
                                RegistryKey spKey = machineUser.OpenSubKey(sn);
                                if (spKey != null)
                                {
                                    //获取补丁的注册名
                                    string regName = (string)spKey.GetValue("");
                                    //如果没有取到补丁的注册名
                                    if ((regName == null) || (regName.Trim().Length <= 0))
                                    { continue; }
                                    //从注册表中读取所依赖的补丁列表
                                    string regValue = (string)spKey.GetValue("relysp");
                                    //如果没有取到依赖的补丁
                                    if ((regValue == null) || (regValue.Trim().Length <= 0))
                                    { continue; }
                                    spNames1 = regValue.Split('|');
                                    foreach (string ss in spNames1)
                                    {
                                        if (ss.ToUpper() == spName.ToUpper())
                                        {
                                            //如果还没有记录依赖的补丁
                                            if (relySp.Length == 0)
                                            {
                                                relySp = sn;
                                            }
                                            else//如果已经记录了依赖的补丁
                                            {
                                                relySp = relySp + "、" + sn;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (relySp.Trim().Length > 0)
                        {
                            return false;
                        }
                    }
                    
                }
                relySp = "";
                return true;

            }
            catch (Exception e)
            {
                WriteLog("判断是否当前有依赖要卸载补丁的补丁的过程中出现异常->" + e.Message);
                // An exception counts as "depended on". The patch is then deferred to the second
                // pass instead of being uninstalled in the first.
                relySp = "";
                return false;
            }
        }
        /// <summary>
        /// 根据补丁名称读取注册表中补丁的安装时间
        /// </summary>
        /// <param name="spName"></param>
        /// <returns></returns>
        private string GetSetupTimeBySpName(string spName)
        {
            // Opens the patch's key with write access but only reads it. A key without setuptime
            // makes GetValue return null, and ToString then throws, so the catch returns "0" after
            // logging.
            try
            {
                string spSetupRegTable = "";
                if (Detect3264() == "64")
                {
                    spSetupRegTable = @"SOFTWARE\Wow6432Node\Selsaro\WF\V8.700\SPINFO\" + spName;
                }
                else
                {
                    spSetupRegTable = @"SOFTWARE\Selsaro\WF\V8.700\SPINFO\" + spName;
                }
                RegistryKey Soft = Registry.LocalMachine.OpenSubKey(spSetupRegTable, true);
                if (Soft != null)
                {
                    return (Soft.GetValue("setuptime").ToString());
                }
                return "0";
            }
            catch (Exception e)
            {
                WriteLog("从注册表中获取补丁安装的时间的过程中出现错误--〉" + e.Message);
                return "0";
            }
        }
        /// <summary>
        /// 读取安装的补丁的名称列表
        /// </summary>
        /// <returns></returns>
        private ArrayList GetPatchMsiNames()
        {
            // Returns the SPINFO subkey names, leaving out those that start with the "U8ERP-"
            // prefix, compared ignoring case. If SPINFO is missing, reading spInfoKey.Name throws
            // and an empty list is returned after logging.
            ArrayList spNames = new ArrayList();
            try
            {
                string spInfoRegTable = "";
                if (Detect3264() == "64")
                {
                    spInfoRegTable = @"SOFTWARE\Wow6432Node\Selsaro\WF\V8.700\SPINFO";
                }
                else
                {
                    spInfoRegTable = @"SOFTWARE\Selsaro\WF\V8.700\SPINFO";
                }
                RegistryKey spInfoKey = Registry.LocalMachine.OpenSubKey(spInfoRegTable, true);
                WriteLog("读取的注册表的位置是：-->" + spInfoKey.Name);
                //为了能够支持升级前模式下安装的补丁的卸载，为此要去掉补丁中包含“U8ERP”
                foreach (string KeyName in spInfoKey.GetSubKeyNames())
                {
                    if (!KeyName.ToUpper().StartsWith("U8ERP-") )
                    {
                        spNames.Add(KeyName);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog("获取安装的补丁包名称列表-->" + e.Message);
            }
            return (spNames);
        }
        /// <summary>
        /// 将补丁插入到已经按照补丁安装的时间表排好序的数组中
        /// </summary>
        /// <param name="array"></param>
        /// <param name="item"></param>
        /// <param name="index"></param>
        private void InsertToArray(MyItem[] array,MyItem item, int index)
        {
            // Scans slots 0..index-1 for the first dated entry whose time is not later than the
            // new one. It shifts that slot and everything up to index one place right, then puts
            // the new item there; otherwise the item goes at index. With t1 earlier than t2,
            // inserting t1 at index 0 gives [t1], and inserting t2 at index 1 finds t1 at 0 and
            // gives [t2, t1]. Placeholders and undated entries are skipped while scanning but
            // shift along with the rest.
            try
            {
                bool blInsert = false;
                for (int i = 0; i < index; i++)
                {
                    MyItem temp = array[i];
                    if (temp.Value != "0")
                    {
                        // Convert.ToDateTime throws on a value it cannot parse. The catch then
                        // logs, and the item is left out, so its slot keeps whatever it already
                        // held.
                        if (Convert.ToDateTime(temp.Value) <= Convert.ToDateTime(item.Value))
                        {
                            for (int j = index; j > i; j--)
                            {
                                array[j] = array[j - 1];
                            }
                            array[i] = item;
                            blInsert = true;
                            break;
                        }
                    }
                }
                if (!blInsert)
                {
                    array[index] = item;
                }

            }
            catch (Exception e)
            {
                WriteLog("按照安装时间的先后顺序插入的过程中出错-->" + e.Message);
            }
        }
        /// <summary>
        /// 如果备份路径不存在，那么就新建立备份路径
        /// </summary>
        public void CreateUfUninstallPath()
        {
            // Reads the default value of CurrentInstPath, lower-cases it and appends UFUNINSTALL.
            // GetDirectoryName drops only the trailing separator, so for c:\app it creates
            // c:\app\UFUNINSTALL. If the key is missing, nothing happens. If the key has no
            // default value, ToString throws, and UnInstallPatchMsiS stops before any patch is
            // touched.
            RegistryKey machine = Registry.LocalMachine;
            RegistryKey machineUser = null;
            if (Detect3264() == "64")
            {
                machineUser = machine.OpenSubKey(@"SOFTWARE\Wow6432Node\Selsaro\WF\V8.700\Install\CurrentInstPath");
            }
            else
            {
                machineUser = machine.OpenSubKey(@"SOFTWARE\Selsaro\WF\V8.700\Install\CurrentInstPath");
            }
            string InstallPath = "";
            if (machineUser != null)
            {
                InstallPath = machineUser.GetValue("").ToString().ToLower();
                string BackupPath = InstallPath + @"\UFUNINSTALL\";
                WriteLog("补丁备份路径：" + BackupPath);
                if (!Directory.Exists(Path.GetDirectoryName(BackupPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(BackupPath));
                }                
            }
        }
        /// <summary>
        /// 判断是32位的还是64位的操作系统
        /// </summary>
        /// <returns></returns>
        public string Detect3264()
        {
            // Queries Win32_Processor on the local machine through WMI and returns AddressWidth as
            // text, such as "32" or "64". With several processors, the last one read wins. With
            // none, the result is null, and every caller then takes the non-Wow6432Node path.
            ConnectionOptions oConn = new ConnectionOptions();
            //通过 WMI 查询处理器的 AddressWidth 取得32/64位信息
            ManagementScope scope = new ManagementScope(@"\\localhost", oConn);
            ObjectQuery query = new ObjectQuery("select AddressWidth from Win32_Processor");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            ManagementObjectCollection queryCollection = searcher.Get();
            string addressWidth = null;
            foreach (ManagementObject m in queryCollection)
            {
                addressWidth = m["AddressWidth"].ToString();
            }
            return addressWidth;
        }
        //特定行数，长度
        private int maxlength = 9999;
        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="megLog"></param>
        public void WriteLog(string megLog)
        {
            // Messages longer than maxlength are cut to 9999 characters. Each line gets a
            // timestamp with no separator before the text and is appended to UnInstall.Log in the
            // common program files folder, which is created when needed. Every I/O error is
            // swallowed, so logging never stops an uninstall.
            try
            {
                //如果长度超过最大长度则截取
                if (megLog.Length > maxlength)
                {
                    megLog = megLog.Substring(0, maxlength);
                }

                string fileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\UnInstall";
                if (fileName == "")
                    return;
                if (!Directory.Exists(fileName))
                {
                    Directory.CreateDirectory(fileName);
                }
                //取得文件名
                String errorName = "UnInstall.Log";
                fileName = fileName + "\\" + errorName;
                String strMegLog = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + megLog;
                if (File.Exists(fileName))
                {
                    StreamWriter fsw = File.AppendText(fileName);
                    fsw.WriteLine(strMegLog);
                    fsw.Close();
                }
                else
                {
                    StreamWriter fsw = File.CreateText(fileName);
                    fsw.WriteLine(strMegLog);
                    fsw.Close();
                }
            }
            catch { }
        }
        //64位操作系统ISD的注册表的位置
        private string ISD_KEY = @"SOFTWARE\Selsaro\WF\V8.700\ISD";
        /// <summary>
        /// AddISDFlag copies this path into ISD_KEY on 64-bit systems.
        /// </summary>
        private string ISD_KEY_64 = @"SOFTWARE\Wow6432Node\Selsaro\WF\V8.700\ISD";
        /// <summary>
        /// Set by UnInstallMsiExec and returned by UnInstallPatchMsiS. It is never reset within an
        /// instance.
        /// </summary>
        private bool isreboot = false;
    }
    /// <summary>
    /// 自定义的数据结果，来保存补丁和安装时间的键值对
    /// </summary>
    public class MyItem
    {
        /// <summary>
        /// Patch name, also returned by ToString.
        /// </summary>
        private string sKey;
        /// <summary>
        /// Setup time as read from the registry. "0" means none, and InsertToArray parses it with
        /// Convert.ToDateTime.
        /// </summary>
        private string sValue;
        public string Key
        {
            get
            {
                return sKey;
            }
            set
            {
                sKey = value;
            }
        }
        public string Value
        {
            get
            {
                return sValue;
            }
            set
            {
                sValue = value;
            }
        }
        public MyItem(string key, string val)
        {
            sKey = key;
            sValue = val;
        }
        public override string ToString()
        {
            return sKey;
        }
    } 
    /// <summary>
    /// 服务操作类
    /// </summary>
    public class SetupInfoCollector
    {
        /// <summary>
        /// A separate UnInstallMsi used only for WriteLog and Detect3264, so no uninstall state is
        /// shared with the instance that created this collector.
        /// </summary>
        UnInstallMsi uninstall = new UnInstallMsi();
        /// <summary>
        /// 判断是否要停卸载过程中安装的服务
        /// </summary>
        /// <returns></returns>
        public bool U8ServerMust()
        {
            //判断是否是安装标志是否存在，安装标志存在说明有产品应用端
            uninstall.WriteLog("判断U8必须是服务端");
            // True when any one of the four Installed subkeys exists in the selected registry
            // view. Only existence is checked; the keys' values are never read.
            bool isInstall = false;
            RegistryKey AppServerINSTALLED = null;
            RegistryKey DBServerINSTALLED = null;
            RegistryKey U8AppServerINSTALLED = null;
            RegistryKey WebServerINSTALLED = null;
            if (uninstall.Detect3264() == "64")
            {
                AppServerINSTALLED = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Selsaro\WF\V8.700\Install\Installed\AppServer");
                DBServerINSTALLED = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Selsaro\WF\V8.700\Install\Installed\DBServer");
                U8AppServerINSTALLED = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Selsaro\WF\V8.700\Install\Installed\U8AppServer");
                WebServerINSTALLED = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Selsaro\WF\V8.700\Install\Installed\WebServer");
            }
            else
            {
                AppServerINSTALLED = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Selsaro\WF\V8.700\Install\Installed\AppServer");
                DBServerINSTALLED = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Selsaro\WF\V8.700\Install\Installed\DBServer");
                U8AppServerINSTALLED = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Selsaro\WF\V8.700\Install\Installed\U8AppServer");
                WebServerINSTALLED = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Selsaro\WF\V8.700\Install\Installed\WebServer");
            }
            if ((WebServerINSTALLED != null) ||(AppServerINSTALLED != null) || (DBServerINSTALLED != null) || (U8AppServerINSTALLED != null))
            {
                isInstall = true;
            }
            else
            {
                isInstall = false;
            }
            uninstall.WriteLog(isInstall.ToString());
            return isInstall;
        }

        #region 启动、关闭U8的服务
        /// <summary> 
        /// 启动服务（DOS） 
        /// </summary> 
        public void StartService(string ServiceName)
        {
            // Runs "sc.exe start" with the name quoted and any inner quotes removed, then waits
            // for sc.exe to exit. It does not wait for the service to reach Running, and failures
            // are logged, not thrown.
            try
            {
                uninstall.WriteLog("启动" + ServiceName);
                Process p = new Process();
                p.StartInfo.FileName = "sc.exe";
                p.StartInfo.Arguments = " start \"" + (ServiceName ?? "").Replace("\"", "") + "\"";
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                p.WaitForExit();
            }
            catch (Exception e)
            {
                uninstall.WriteLog("启动服务出现错误，服务名称："+ServiceName+e.Message);
            }
        }
        /// <summary>
        /// 启动U8的所有的服务
        /// </summary>
        public void StartServiceALL()
        {
            uninstall.WriteLog("启动所有的U8的服务。");
            try
            {
                // Skipped entirely unless U8ServerMust finds an installed server component. Each
                // service start is attempted in order, and a failure on one does not stop the
                // rest.
                if (U8ServerMust())//如果是服务端安装
                {
                            //以注册为全服务,保证客户连接服务器的服务能成功启动
                            StartServiceuseController("UFNet");
                            StartServiceuseController("U8TaskService");
                            StartServiceuseController("U8DispatchService");
                            StartServiceuseController("U8KeyManagePool");
                            StartServiceuseController("U8MPool");
                            StartServiceuseController("U8SCMPool");
                            StartServiceuseController("U8WebPool");
                            StartServiceuseController("UFReportService");
                            StartServiceuseController("UTUService");
                            StartServiceuseController("TurboCRM70");
                            StartServiceuseController("U8SLReportService");
                            StartServiceuseController("U8LoginPool");
                            StartServiceuseController("Apache4TurboCRM70");
                            StartServiceuseController("UFMessageDispatchServices");
                            StartServiceuseController("EngineController");
                            StartServiceuseController("U8WorkFlowEngineService");
                            StartServiceuseController("UfAutoLoadService");
                            StartServiceuseController("UFTASKSCHEDULESERVICE");
                            StartServiceuseController("U8BackupService");
                            StartServiceuseController("UfMsgGhost");
                            StartServiceuseController("UFALERTSERVICE");
                            StartServiceuseController("U8SmsSrv");
                }
            }
            catch
            { }
        }
        /// <summary> 
        /// 服务管理控件启动服务 
        /// </summary> 
        public void StartServiceuseController(string ServiceName)
        {
            // Calls Start only when the service is Stopped or StopPending. It does not wait for
            // Running; Refresh only updates the cached status. A service that does not exist
            // throws, and the error is logged.
            try
            {
                ServiceController ServiceControl = new ServiceController(ServiceName);
                if (ServiceControl.Status.Equals(ServiceControllerStatus.Stopped) || ServiceControl.Status.Equals(ServiceControllerStatus.StopPending))
                {
                    ServiceControl.Start();
                }
                ServiceControl.Refresh();
            }
            catch (Exception e)
            {
                uninstall.WriteLog("使用服务管理工具启动服务出现错误：" + ServiceName + "         " + e.Message);
            }
        }
        /// <summary> 
        /// 停止服务（DOS） 
        /// </summary> 
        public void StopService(string ServiceName)
        {
            // Same as StartService but with "sc.exe stop". It returns once sc.exe exits, not once
            // the service has stopped.
            try
            {
                uninstall.WriteLog("关闭" + ServiceName);
                Process p = new Process();
                p.StartInfo.FileName = "sc.exe";
                p.StartInfo.Arguments = " stop \"" + (ServiceName ?? "").Replace("\"", "") + "\"";
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                p.WaitForExit();
            }
            catch (Exception e)
            {
                uninstall.WriteLog("停服务出现问题：" + ServiceName + e.Message);
            }
        }
        /// <summary> 
        /// 服务管理工具停止服务 
        /// </summary> 
        public void StopServiceuseController(string ServiceName)
        {
            // Calls Stop whatever the current status. A service that is already stopped or does
            // not exist throws, and the error is only logged. Nothing waits for the Stopped state
            // before the installer call that follows.
            try
            {
                ServiceController ServiceControl = new ServiceController(ServiceName);
                ServiceControl.Stop();
                ServiceControl.Refresh();
            }
            catch (Exception e)
            {
                uninstall.WriteLog("使用服务管理工具停止服务出现错误：" + ServiceName + "         " + e.Message);
            }
        }
        /// <summary>
        /// 停止U8的所有的服务
        /// </summary>
        public void StopServiceALL()
        {
            uninstall.WriteLog("停止U8的所有的服务");
            try
            {
                    // Runs only on machines where U8ServerMust is true. This stop list has entries
                    // the start list in StartServiceALL lacks.
                    if (U8ServerMust())//如果是服务端安装
                    {
                                //以本机为服务端则所有服务都中止
                                StopServiceuseController("UFNet");
                                StopServiceuseController("U8TaskService");
                                StopServiceuseController("U8DispatchService");
                                StopServiceuseController("U8KeyManagePool");
                                StopServiceuseController("U8MPool");
                                StopServiceuseController("U8SCMPool");
                                StopServiceuseController("U8WebPool");
                                StopServiceuseController("UFReportService");
                                StopServiceuseController("Apache4TurboCRM70");
                                StopServiceuseController("UTUService");
                                StopServiceuseController("TurboCRM70");
                                StopServiceuseController("U8SLFileVersionService");
                                StopServiceuseController("U8LoginPool");
                                StopServiceuseController("U8SLReportService");
                                StopServiceuseController("memcached Server");
                                StopServiceuseController("UFMessageDispatchServices");
                                StopServiceuseController("EngineController");
                                StopServiceuseController("U8WorkFlowEngineService");
                                StopServiceuseController("UfAutoLoadService");
                                StopServiceuseController("UFTASKSCHEDULESERVICE");
                                StopServiceuseController("U8BackupService");
                                StopServiceuseController("UfMsgGhost");
                                StopServiceuseController("UFALERTSERVICE");
                                StopServiceuseController("U8SmsSrv");
                    }

            }
            catch (Exception e)
            {
                uninstall.WriteLog("使用服务管理工具停止所有服务出现错误：         " + e.Message);
            }

        }
        #endregion
    }
}
