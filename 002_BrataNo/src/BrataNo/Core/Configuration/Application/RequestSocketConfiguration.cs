using BrataNo.Core.Logger;

namespace BrataNo.Core.Configuration.Application
{
    public class RequestSocketConfiguration : Configurable
    {
        const string DEFAULT_LOCALHOST =                        "127.0.0.1";
        const int DEFAULT_PORT =                                1100;
        
        public RequestSocketConfiguration() { }
        public RequestSocketConfiguration(string localhost, int port)
        {
            Localhost = localhost;
            Port = port;
        }


        public string Localhost { get; set; }
        public int? Port { get; set; }

        override public void Prepare(ILogger logger)
        {
            if(Localhost == null)
            {
                Localhost = DEFAULT_LOCALHOST;
            }

            // Only a missing port is replaced; an explicit 0 from the XML is kept as it is.
            if(Port.HasValue == false)
            {
                Port = DEFAULT_PORT;
            }

        }
    }
}
