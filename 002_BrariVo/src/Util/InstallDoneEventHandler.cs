/*
 * Declares a callback type that takes no arguments and returns nothing.
 */
namespace BrariVo.Util
{
    public delegate void InstallDoneEventHandler();
}
