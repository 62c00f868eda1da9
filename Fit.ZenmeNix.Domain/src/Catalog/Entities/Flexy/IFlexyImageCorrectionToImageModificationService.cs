/*
 * Declares lookups returning ImageModification sequences by id: GetBeryl and GetJade take an int,
 * GetFilter takes a string.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Fit.Base.Utils;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

public interface IFlexyImageCorrectionToImageModificationService
{
    IEnumerable<ImageModification> GetBeryl(int id);

    IEnumerable<ImageModification> GetFilter(string id);
    IEnumerable<ImageModification> GetJade(int id);
}
