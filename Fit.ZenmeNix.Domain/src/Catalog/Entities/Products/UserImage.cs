/*
 * A record that holds an image's identifier, its unsigned width and height, and a date.
 */
using System;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Products
{
    public record UserImage(string Id, uint Width, uint Height, DateTime Date);
}
