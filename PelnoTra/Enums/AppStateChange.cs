namespace PelnoTra.Enums
{
    /// <summary>
    /// The app's life-cycle events that are passed on to the pages ("AppStateChange" message).
    /// </summary>
    public enum AppStateChange
    {
        OnStart,
        OnSleep,
        OnResume
    }
}
