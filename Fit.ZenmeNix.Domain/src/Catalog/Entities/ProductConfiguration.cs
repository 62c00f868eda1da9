/*
 * Holds a product's configuration as init-only data: option key lists grouped by use, defaults,
 * possible options, rules and edit pages. Its one check, IsOptionValueConfigurable, consults
 * ConditionalRules only, not CustomConditionalRules or ExclusiveRules.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Fit.Base.Utils;

namespace Fit.ZenmeNix.Domain.Catalog.Entities {
    public class ProductConfiguration {

        public IReadOnlyList<string> AllOptions { get; init; }
        public PossibleOptions AvailableOptions { get; init; }
        public IReadOnlyList<ConditionalRule> ConditionalRules { get; init; }
        public IReadOnlyList<string> ConfigurableOptions { get; init; }
        public string ConfigurableTypeOptionKey { get; init; }
        /// <summary>
        /// EditPages starts as an empty list, while the other collections stay null unless set
        /// during initialisation.
        /// </summary>
        public IReadOnlyList<EditPage> EditPages { get; init; } = [];
        public IReadOnlyList<ConditionalRule> CustomConditionalRules { get; init; }
        public SelectedOptions DefaultOptions { get; init; }
        public IReadOnlyList<string> EditOptions { get; init; }
        public IReadOnlyList<PossibleOptions> ExclusiveRules { get; init; }
        public IReadOnlyList<string> OrderLineOptions { get; init; }
        public IReadOnlyList<string> OverlayOptions { get; init; }
        public IReadOnlyList<string> WorkflowOptions { get; init; }

        /// <summary>
        /// Returns false at the first rule whose If pairs pKey with pValue and whose Then lists key
        /// without value. For example, If {Color: [Red]} and Then {Size: [S, M]} make Size L false
        /// and Size S true.
        /// </summary>
        public bool IsOptionValueConfigurable(string pKey, string pValue, string key, string value) {
            foreach (var rule in ConditionalRules) {
                if (rule.If.Any(x => x.Key == pKey && x.Value.Contains(pValue))
                && rule.Then.TryGetValue(key, out var values)
                && !values.Contains(value)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike the outer class, its properties are settable, and Options starts empty.
        /// </summary>
        public class EditPage {
            public string Icon { get; set; }
            public List<string> Options { get; set; } = [];
            public string Title { get; set; }
        }

    }
}
