namespace Welbevik.Archivar.Settings
{
    /// <summary>
    /// Stored in Settings.xml as its number.
    /// </summary>
    public enum AppTheme
    {
        Light = 0,
        Dark = 1,
        System = 2
    }
}
