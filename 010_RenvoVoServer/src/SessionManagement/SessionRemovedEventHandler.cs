namespace RenvoVo.Server.SessionManagement
{
    /// <summary>
    /// The session removed event handler.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event args.</param>
    public delegate void SessionRemovedEventHandler(object sender, SessionEventArgs e);
}
