using BrataNo.Core.Session;

namespace BrataNo.Core.Context
{
    /// <summary>
    /// What every container and controller shares: the running session and the services.
    /// </summary>
    public class ApplicationContext
    {
        public ApplicationContext(ServiceRegistry services, BrataNo.Core.Session.Session session)
        {
            Services = services;
            Session = session;
        }

        public ServiceRegistry Services { get; private set; }

        public BrataNo.Core.Session.Session Session { get; private set; }
    }
}
