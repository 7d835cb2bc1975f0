namespace RenvoVo.Server.SessionManagement
{
    /// <summary>
    /// The session added event handler.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event args.</param>
    public delegate void SessionAddedEventHandler(object sender, SessionEventArgs e);
}
