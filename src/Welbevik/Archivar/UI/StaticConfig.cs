namespace Welbevik.Archivar.UI
{
    /// <summary>
    /// Marks the assembly that holds the program's own resources (the viewer's texts are looked up there).
    /// </summary>
    public static class StaticConfig
    {
    }
}
