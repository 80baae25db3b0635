/*
 * Declares an interface whose implementers expose a MainWindow through the read-only property
 * Actual.
 */
namespace DraroRel.Pages
{
    public interface ICoreUI
    {
        MainWindow Actual { get; }
    }
}
