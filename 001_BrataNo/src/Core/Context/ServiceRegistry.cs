using BrataNo.Core.Services;
using Services.ComService;

namespace BrataNo.Core.Context
{
    /// <summary>
    /// The services Program.Main creates through their factories, in its constructor order.
    /// </summary>
    public class ServiceRegistry
    {
        public ServiceRegistry(ITransferService transferService, IRequestService dataRequestService, IVerificationService verificationService,
            ILauncherService launcherService, IComService comService, ISccmComService sccmComService, IVmwareService vmwareService,
            IParallelsService parallelsService, ICitrixService citrixService, IRemoteDesktopService remoteDesktopService, IDatabaseService databaseService)
        {
            TransferService = transferService;
            DataRequestService = dataRequestService;
            VerificationService = verificationService;
            LauncherService = launcherService;
            ComService = comService;
            SccmComService = sccmComService;
            VmwareService = vmwareService;
            ParallelsService = parallelsService;
            CitrixService = citrixService;
            RemoteDesktopService = remoteDesktopService;
            DatabaseService = databaseService;
        }

        public ITransferService TransferService { get; private set; }

        public IRequestService DataRequestService { get; private set; }

        public IVerificationService VerificationService { get; private set; }

        public ILauncherService LauncherService { get; private set; }

        public IComService ComService { get; private set; }

        public ISccmComService SccmComService { get; private set; }

        public IVmwareService VmwareService { get; private set; }

        public IParallelsService ParallelsService { get; private set; }

        public ICitrixService CitrixService { get; private set; }

        public IRemoteDesktopService RemoteDesktopService { get; private set; }

        public IDatabaseService DatabaseService { get; private set; }
    }
}
