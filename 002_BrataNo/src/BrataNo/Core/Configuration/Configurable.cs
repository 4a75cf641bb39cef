/*
 * Abstract base giving each configuration section a Prepare step that receives a logger.
 */
using BrataNo.Core.Logger;

namespace BrataNo.Core.Configuration
{
    public abstract class Configurable
    {
        public abstract void Prepare(ILogger logger);
    }
}
