/*
 * Empty abstract base class with a protected parameterless constructor for service types.
 */
namespace BrataNo.Core.Services
{
    public abstract class BaseService
    {
        protected BaseService()
        {
        }
    }
}
