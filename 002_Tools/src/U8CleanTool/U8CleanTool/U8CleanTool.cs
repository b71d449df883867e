/*
 * Console entry point that runs three cleanup stages in order: resetting JAVA_HOME through
 * SetRegister, deleting services through OperationService, then deleting registry entries through
 * DeleteU8Register.
 */
using System;


namespace UFIDA.U8.U8CleanTool
{
    class U8CleanTool
    {
        static void Main(string[] args)
        {

           
            // One catch covers all stages, so an exception in a later stage silently skips the
            // ones after it; the JAVA_HOME stage has its own catch, so its failure does not stop
            // the others.
            try
            {
                 Console.WriteLine("恢复JDK");
                 ResetPdmJdkJAVAHOME();

                 Console.WriteLine("删除服务");
                 DeleteServices();

                 Console.WriteLine("删除注册表");
                 DeleteRegister();
            }
            catch (Exception)
            {
                 
            }
           
        }

        /// <summary>
        /// 删除注册表
        /// </summary>
        public static void DeleteRegister()
        {
            // The six deletions run in sequence; the first that throws ends this method, and
            // Main's catch hides it.
            DeleteU8Register dr = new DeleteU8Register();
            dr.DeleteU8softRegister();
            dr.DeleteU8SetupRegister();
            dr.DeleteInternetExplorer();
            dr.DeleteEventlog();
            dr.DeleteU8MSIRegister();
            dr.DeleteRasRegister();
      

        }

        /// <summary>
        /// 删除服务
        /// </summary>
        public static void DeleteServices()
        {
            OperationService dr = new OperationService();
            dr.DeleteRASServices();
        }

        /// <summary>
        /// 设置PDM的JDK
        /// </summary>
        public static void ResetPdmJdkJAVAHOME()
        {
            try
            {
                 SetRegister sr = new SetRegister();
                 sr.ResetPdmJdkjavahomeWhenUnistallU8after();
            }
            catch (Exception)
            {


            }

        }
    }
}
