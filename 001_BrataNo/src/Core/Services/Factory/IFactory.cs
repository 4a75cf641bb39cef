namespace BrataNo.Core.Services.Factory
{
    /// <summary>
    /// Creates one service from the configuration and logger it was made with.
    /// </summary>
    public interface IFactory<T>
    {
        T Create();
    }
}
