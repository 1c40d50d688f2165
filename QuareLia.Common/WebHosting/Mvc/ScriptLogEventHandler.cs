namespace QuareLia.Common.WebHosting.Mvc {
    /// <summary>
    /// Handler type for server log messages.
    /// </summary>
    public delegate void ScriptLogEventHandler(object sender, ServerLogEventArgs e);
}
