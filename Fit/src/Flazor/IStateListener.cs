/*
 * Lets the state manager ask a listener to re-render.
 */
using System.Threading.Tasks;

namespace Fit.Flazor
{
    public interface IStateListener
    {
        Task Render();
    }
}
