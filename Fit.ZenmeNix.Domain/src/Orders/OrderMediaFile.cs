/*
 * Media file record with a generated Id and two file name strings.
 */
using Fit.Base.Utils;

namespace Fit.ZenmeNix.Domain.Orders
{
    public class OrderMediaFile
    {
        public string FileName { get; set; }

        public string Id { get; set; } = IdGenerator.GenerateId();

        public string OriginalFileName { get; set; }
    }
}
