namespace BrataNo.UserInterface.Controllers
{
    /// <summary>
    /// The life of a page controller, driven by its page container.
    /// </summary>
    public interface IController
    {
        void Refresh();

        void AttachHandlers();

        void DetachHandlers();

        void Dispose();
    }
}
