using System;

namespace Fit.ZenmeNix.Domain.Catalog.Entities
{
    /// <summary>
    /// Describes the output profile option value kind
    /// </summary>
    public enum ProductOptionTypeControl
    {
        /// <summary>
        /// The option is of type <see cref="ProductOptionTypeSelectList"/> and has its <see cref="ProductOptionTypeSelect.AvailableValues"/> of type <see cref="ProductOptionTypeListItem"/>
        /// and: if <see cref="ProductOptionTypeSelect.ValueType"/> is equal to <see cref="ProductOptionTypeTextual.TypeName"/>, then <see cref="ProductOptionTypeListItem.Key"/> is its string represetation,
        /// otherwise contains the payload associated to its <see cref="ProductOptionTypeListItem.Key"/>.
        /// </summary>
        Select,

        /// <summary>
        /// The option is of type <see cref="ProductOptionTypeColor"/>
        /// </summary>
        Color,

        /// <summary>
        /// The option is of type <see cref="ProductOptionTypeBoolean"/>
        /// </summary>
        Boolean,

        /// <summary>
        /// The option is of type <see cref="ProductOptionTypeFont"/>
        /// </summary>
        Font
    }
}
