/*
 * A product option record that carries a typed value alongside its id.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public record ProductOptionWithValue<TValue>(string Id, TValue Value)
    : ProductOption(Id)
{
    public TValue Value { get; init; } = Value;
}
