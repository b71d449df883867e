// Setx.exe 的替身（stand-in for Windows' Setx.exe）：只有代码用到的 Setx [/M] NAME VALUE。
// /M 写入机器的环境变量 HKLM\SYSTEM\CurrentControlSet\Control\Session Manager\Environment，
// 没有 /M 写入用户的 HKCU\Environment。它在自己的进程里运行，所以退出前保存注册表项。
using System;
using Microsoft.Win32;

namespace SetxStandIn
{
    class Setx
    {
        static int Main(string[] args)
        {
            bool machine = args.Length == 3 && args[0].ToUpper() == "/M";
            if (args.Length != (machine ? 3 : 2))
            {
                Console.WriteLine("ERROR: Invalid syntax.\nType \"SETX /?\" for usage.");
                return 1;
            }
            RegistryKey key = machine
                ? Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment")
                : Registry.CurrentUser.CreateSubKey("Environment");
            // Unlike Setx.exe, no settings-change message is broadcast, so programs already
            // running do not see the new value.
            key.SetValue(args[args.Length - 2], args[args.Length - 1]);
            key.Flush();
            key.Close();
            Console.WriteLine("SUCCESS: Specified value was saved.");
            return 0;
        }
    }
}
