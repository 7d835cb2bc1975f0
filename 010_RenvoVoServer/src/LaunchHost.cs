namespace RenvoVo.Server
{
    /// <summary>
    /// Explicit method used to initialize the host.
    /// </summary>
    public delegate void LaunchHost();
}
