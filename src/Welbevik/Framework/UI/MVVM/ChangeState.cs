namespace Welbevik.Framework.UI.MVVM
{
    /// <summary>
    /// Pending change of an entry until AcceptChanges resets it to None.
    /// </summary>
    public enum ChangeState
    {
        None,
        Added,
        Modified,
        Deleted
    }
}
