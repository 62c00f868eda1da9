/*
 * Declares a string-keyed order envelope processor grain whose only call is Start.
 */
using Orleans;

namespace Fit.ZenmeNix.Application.OrderEnvelopeProcessor;

public interface IOrderEnvelopeProcessorByOutputProfile : IGrainWithStringKey
{
    Task Start();
}
