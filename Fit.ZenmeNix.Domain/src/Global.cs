/*
 * Process-wide static slots for catalog data and output profile availability; anything can read or
 * replace them, and each is null until set.
 */
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Fit.ZenmeNix.Domain
{
    public static class Global
    {
        public static CatalogData Catalog { get; set; }

        public static OutputProfileAvailability OutputProfileAvailability { get; set; }

    }
}
