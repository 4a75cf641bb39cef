/*
 * Names each kind of launch request: Jukebox, SCCM, the local variants, protocol, Parallels RDP,
 * Citrix and Remote Desktop.
 */
namespace BrataNo.Core.Common.Wrapper.DataRequest
{
    public enum JsonLaunchRequestType
    {
        Jukebox,
        Sccm,
        Local,
        LocalAppPath,
        LocalInstallerKey,
        Protocol,
        ParallelsRdp,
        Citrix,
        RemoteDesktop
    }
}
