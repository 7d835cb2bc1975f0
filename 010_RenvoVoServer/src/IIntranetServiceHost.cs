namespace RenvoVo.Server
{
    /// <summary>
    /// The host of one intranet service; HostHelpers.SelectHost resolves it from the container.
    /// </summary>
    public interface IIntranetServiceHost
    {
    }
}
