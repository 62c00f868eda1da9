/*
 * Contract for a single asynchronous Flush method that implementers supply.
 */
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.OrderCreator
{
    public interface IFlushable
    {
        Task Flush();
    }
}
