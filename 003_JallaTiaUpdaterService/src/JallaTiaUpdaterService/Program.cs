using System.ServiceProcess;

namespace JallaTiaUpdaterService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[] { new JallaTiaService() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
