/*
 * Links a media file by MediaFileId under its own generated Id.
 */
using Fit.Base.Utils;

namespace Fit.ZenmeNix.Domain.Orders
{
    public class OrderCompositionImage
    {
        public string Id { get; set; } = IdGenerator.GenerateId();

        public string MediaFileId { get; init; }
    }
}
