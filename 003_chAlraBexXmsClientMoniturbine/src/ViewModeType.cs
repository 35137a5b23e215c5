namespace ch.AlraBex.Xms.Client.Moniturbine
{
    /// <summary>
    /// How the engine shows the turbine: one stage at a time, or all stages side by side
    /// (the configuration keeps a camera for each).
    /// </summary>
    public enum ViewModeType
    {
        StageMode,
        MultistageMode
    }
}
