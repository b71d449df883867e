// 服务控制管理器的替身（stand-in for System.ServiceProcess.ServiceController）：只有代码调用的成员，
// 服务保存在 ServiceStore 的文件里。没有安装的服务抛出 InvalidOperationException。
using System;
using System.Threading;

namespace System.ServiceProcess
{
    /// <summary>
    /// 服务的状态
    /// </summary>
    public enum ServiceControllerStatus
    {
        /// <summary>
        /// Only three of the real enum's seven states exist here, with the same numeric values.
        /// </summary>
        Stopped = 1,
        StopPending = 3,
        Running = 4
    }

    /// <summary>
    /// 控制一个服务
    /// </summary>
    public class ServiceController
    {
        private ServiceControllerStatus? status;

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; private set; }

        /// <summary>
        /// 状态，读取一次后保留到 Refresh
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (status == null)
                {
                    status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), ServiceStore.GetStatus(ServiceName));
                }
                return status.Value;
            }
        }

        public void Refresh()
        {
            status = null;
        }

        public void Start()
        {
            // The status becomes Running at once, with no StartPending step and no check on the
            // current state, whereas the real Start throws on a service that is already running.
            ServiceStore.SetStatus(ServiceName, ServiceControllerStatus.Running.ToString());
        }

        public void Stop()
        {
            ServiceStore.SetStatus(ServiceName, ServiceControllerStatus.Stopped.ToString());
        }

        /// <summary>
        /// 等待服务到达指定状态，超时后放弃
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            Refresh();
            while (Status != desiredStatus)
            {
                if (DateTime.Now >= end)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(250);
                Refresh();
            }
        }

        /// <summary>
        /// 所有已安装的服务
        /// </summary>
        public static ServiceController[] GetServices()
        {
            string[] names = ServiceStore.Names();
            ServiceController[] services = new ServiceController[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                services[i] = new ServiceController(names[i]);
            }
            return services;
        }
    }
}
