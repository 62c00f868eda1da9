/*
 * Holds an immutable string-to-string refresh map, empty by default, so updates produce new record
 * copies instead of mutating.
 */
using System.Collections.Immutable;

namespace Fit.ZenmeNix.Application.OrderCreator
{
    public record DynamicImageState
    {
        /// <summary>
        /// Список сессий =&gt; обновлений.
        /// </summary>
        public ImmutableDictionary<string, string> Refresh { get; init; } = ImmutableDictionary<string, string>.Empty;
    }
}
