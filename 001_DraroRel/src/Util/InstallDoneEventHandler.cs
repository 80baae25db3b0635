namespace DraroRel.Util
{
    /// <summary>
    /// Parameterless callbacks of Win32Helper's events, one for each message of the install engine.
    /// </summary>
    public delegate void InstallDoneEventHandler();
    public delegate void No_Internet_ConnectionEventHandler();
    public delegate void INF_Install_ErrorEventHandler();
}
