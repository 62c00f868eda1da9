using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using System.Collections.Immutable;

namespace Fit.ZenmeNix.Domain.Catalog {
    /// <summary>
    /// Predstavlja podatke iz kataloga
    /// </summary>
    public record CatalogData {

        /// <summary>
        /// Profili slika produkcijskog sloja koje je moguće generisati
        /// </summary>
        public required ImmutableList<OutputProfile> OutputProfiles { get; init; } = [];

        /// <summary>
        /// Vraća dostupne vrednosti opcija proizvoda konkretnog tipa
        /// </summary>
        /// <typeparam name="T">Tip</typeparam>
        /// <param name="optionKey">Jedinstven identifikator</param>
        public List<T> GetProductOptionValues<T>(string optionKey) where T : ProductOption {
            // Throws KeyNotFoundException when optionKey is not in ProductOptions; values of other
            // ProductOption subtypes are filtered out, so the list can be empty.
            return ProductOptions[optionKey].Values.OfType<T>().ToList();
        }

        /// <summary>
        /// Opcije proizvoda mapirane prema jedinstvenom identifikatoru
        /// </summary>
        public required ImmutableDictionary<string, ProductOptionType> ProductOptions { get; init; } = ImmutableDictionary<string, ProductOptionType>.Empty;

        /// <summary>
        /// Presenter proizvoda
        /// </summary>
        public required TileButton ProductPresentation { get; init; }

        /// <summary>
        /// Stiovi po familijama
        /// </summary>
        public required ImmutableList<Product> Products { get; init; } = [];

        /// <summary>
        /// Ažurira slike na koje pokazuju Flexy slike na zadatoj stranici
        /// sa slikama iz kataloga
        /// </summary>
        /// <param name="flexyPage"></param>
        public void ApplyAssetsTo(FlexyPage flexyPage) {
            // Priprema asseta iz kataloga
            Dictionary<string, IReadOnlyDictionary<int, FileInfo>> catalogAssets = [];
            // All option types and all their values are collected, not only selected ones, so
            // every image can find its source asset.
            foreach(ProductOptionType trampolineDecorTypeData in ProductOptions.Values) {
                foreach(ProductOption color in trampolineDecorTypeData.Values) {
                    foreach(ProductAsset asset in color.GetAssets()) {
                        // Later options overwrite earlier ones with the same asset Id, so for
                        // duplicate Ids the last one enumerated wins; dictionary enumeration order
                        // is not guaranteed.
                        catalogAssets[asset.Id] = asset.Files.AsReadOnly();
                    }
                }
            }

            // Svim slikama postavi odgovarajući source iz kataloga
            // One slike koje na taj način ne dobiju source nisu asseti koji postoje u catalogAssets
            // nego su originlni assetu definisani u base-fi-ju
            foreach(FlexyImage flexyImage in flexyPage.GetAllFlexyImages()) {
                // Images with an Unknown source are left untouched, keeping their existing files.
                if(flexyImage.Source == FlexyImageSource.User) continue;

                // Brišu se svi assetI bez obzira na to da li su obavezni ili ne
                // One koji se razlikuju od odabrane boje neće biti obavezni i čitanjem Flexy podataka neće se iscitati
                // one koji će biti obavezni će biti scitani i oni koji ne budu koriseni će biti ignorisanji
                flexyImage.Files.Clear();

                // Kopiraju se svi assetI izcatalgData-e
                foreach(KeyValuePair<int, FileInfo> file in catalogAssets[flexyImage.SourceId]) {
                    // Indexer assignment rather than Add, so the loop cannot fail on a repeated
                    // key; throws KeyNotFoundException when SourceId matches no asset collected
                    // from the catalog.
                    flexyImage.Files[file.Key] = file.Value;
                }
            }
        }
    }
}
