/*
 * Lets callers move focus to the implementing element.
 */
namespace Welbevik.Archivar.UI
{
    public interface IFocusable
    {
        void Focus();
    }
}
