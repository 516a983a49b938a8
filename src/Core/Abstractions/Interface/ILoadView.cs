/*
 * Lets a view receive a synchronous OnLoad call when it is loaded.
 */
namespace Snitch.Core.Abstractions.Interface
{
    public interface ILoadView
    {
        void OnLoad();
    }
}
