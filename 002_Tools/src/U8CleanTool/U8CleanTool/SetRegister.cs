/*
 * Reads an install directory from a machine-wide registry key. If that directory exists, it runs
 * Setx.exe to set the machine-level JAVA_HOME variable to a JDK folder under it. The registry path
 * is chosen from the bitness string that DeleteU8Register.Detect3264 returns, so on 64-bit systems
 * it reads the Wow6432Node view.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace UFIDA.U8.U8CleanTool
{
    public class SetRegister
         {
              public void ResetPdmJdkjavahomeWhenUnistallU8after()
              {

                   string jdkvalue = "";
                   string comVersion64 = @"SOFTWARE\Wow6432Node\peldavikPDM\SERVER\7.6";
                   string comVersion32 = @"SOFTWARE\peldavikPDM\SERVER\7.6";
                   DeleteU8Register Detect = new DeleteU8Register();
                   string opSysVersion = Detect.Detect3264();
                   // Only the exact strings "64" and "32" select a key; any other result leaves
                   // jdkvalue empty, so the Directory.Exists check below fails and nothing runs.
                   if (opSysVersion == "64")
                   {
                        RegistryKey compuR = Registry.LocalMachine.OpenSubKey(comVersion64, true);
                        if (compuR != null)
                        {
                             jdkvalue = compuR.GetValue("InstallDIR").ToString();
                        }
                   }

                   if (opSysVersion == "32")
                   {
                        RegistryKey compuR = Registry.LocalMachine.OpenSubKey(comVersion32, true);
                        if (compuR != null)
                        {
                             jdkvalue = compuR.GetValue("InstallDIR").ToString();
                        }
                   }

                   if (Directory.Exists(jdkvalue))
                   {
                        ProcessStartInfo start = new ProcessStartInfo();
                        string sysPath = Environment.GetFolderPath(Environment.SpecialFolder.System);

                        start.FileName = sysPath + @"\Setx.exe";
                        if (File.Exists(start.FileName))
                        {
                             start.WindowStyle = ProcessWindowStyle.Minimized;
                             // /M writes the variable to the system environment instead of the
                             // user's, and the path is quoted so an install directory with spaces
                             // stays one argument.
                             start.Arguments = " /M JAVA_HOME \"" + jdkvalue + @"\JDK\jdk1.6.0_26" + "\"";
                             start.UseShellExecute = true;
                             Process.Start(start).WaitForExit();
                        }

                   }





              }
         }

}
