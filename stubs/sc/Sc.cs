// sc.exe 的替身（stand-in for Windows' sc.exe）：只做代码用到的 sc start NAME、sc stop NAME 和
// sc delete NAME，作用于服务控制管理器替身的同一批服务（ServiceStore）。
using System;
using System.ServiceProcess;

namespace ScStandIn
{
    class Sc
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("DESCRIPTION:\n        SC is a command line program used for communicating with the\n        Service Control Manager and services.\nUSAGE:\n        sc <start|stop|delete> [service name]");
                return 1;
            }
            string command = args[0].ToLower();
            string name = args[1];
            try
            {
                switch (command)
                {
                    case "start":
                        // Real sc start reports START_PENDING and returns before the service runs;
                        // this stub sets and prints RUNNING at once.
                        ServiceStore.SetStatus(name, "Running");
                        Console.WriteLine("SERVICE_NAME: " + name + "\n        STATE              : 4  RUNNING");
                        return 0;
                    case "stop":
                        // Real sc stop likewise reports STOP_PENDING.
                        ServiceStore.SetStatus(name, "Stopped");
                        Console.WriteLine("SERVICE_NAME: " + name + "\n        STATE              : 1  STOPPED");
                        return 0;
                    case "delete":
                        ServiceStore.Delete(name);
                        Console.WriteLine("[SC] DeleteService SUCCESS");
                        return 0;
                    default:
                        Console.WriteLine("[SC] " + args[0] + " is not a valid command.");
                        return 1;
                }
            }
            catch (InvalidOperationException)
            {
                Console.WriteLine("[SC] OpenService FAILED 1060:\n\nThe specified service does not exist as an installed service.");
                return 1060;
            }
        }
    }
}
