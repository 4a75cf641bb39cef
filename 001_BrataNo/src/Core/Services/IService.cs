namespace Services
{
    /// <summary>
    /// A service with work to start after creation and to stop before shutdown.
    /// </summary>
    public interface IService
    {
        void InitialiseService();

        void DisposeService();
    }
}
