namespace BrataNo.Core.Services
{
    public enum RemoteDesktopInstallationStatus
    {
        NotInstalled,
        NeedsUpdate,
        UpToDate
    }
}
