/*
 * Turns imaging presets from the app configuration into lists of ImageModification objects. Beryl
 * and Jade presets are looked up by integer id and filters by an id matched with
 * OrdinalIgnoreCase, and every lookup ends in one shared helper that deserializes each configured
 * JObject.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fit.ZenmeNix.Application.Services;

public class FlexyImageCorrectionToImageModificationService : IFlexyImageCorrectionToImageModificationService {
    private AppConfiguration _configuration;

    public FlexyImageCorrectionToImageModificationService(AppConfiguration configuration) {
        _configuration = configuration;
    }


    public IEnumerable<ImageModification> GetBeryl(int id) {
        var values = _configuration.Imaging.Beryl[id];
        return GetFromJObjects(values);
    }

    public IEnumerable<ImageModification> GetFilter(string id) {
        // First throws InvalidOperationException when no filter id matches, so an unknown id fails
        // here instead of yielding an empty list.
        var filter = _configuration.Imaging.Filters.First(x => x.Id.SafeEquals(id, StringComparison.OrdinalIgnoreCase));
        return GetFromJObjects(filter.Modifications);
    }

    public IEnumerable<ImageModification> GetJade(int id) {
        var values = _configuration.Imaging.Jade[id];
        return GetFromJObjects(values);
    }

    private IEnumerable<ImageModification> GetFromJObjects(IEnumerable<JObject> values) {
        // ToList runs the conversion at once, so a malformed entry throws here and not later.
        return values.Select(x => JsonConvert.DeserializeObject<ImageModification>(x.ToString())).ToList();
    }

}
