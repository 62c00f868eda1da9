/*
 * Pairs a value of type T with a MudTr row.
 */
namespace MudBlazor;

/// <summary>
/// Being a record, two instances are equal when both Value and Row are equal.
/// </summary>
public record MudTrWithValue<T>(T Value, MudTr Row);
