namespace Fit.ZenmeNix.Domain.Catalog.Entities;

/// <summary>
/// One quantity price tier: a fixed fee plus per-unit prices for this band.
/// </summary>
public record ProductPriceTier
{
    public decimal FixFee { get; set; }

    /********************************************************************
     *    Este campo faz parte de uma sequencia de campos que se prestam
     *    a identificar qual é a faixa de precificações que são usados.
     * Campos dessa série: FromQuantity
     *                     MinQuantityToPromoteThisTier
     */
    public int FromQuantity { get; set; }

    /********************************************************************
     *    Este campo faz parte de uma sequencia de campos que se prestam
     *    a identificar qual é a faixa de precificações que são usados.
     * Campos dessa série: FromQuantity
     *                     MinQuantityToPromoteThisTier
     */
    public int MinQuantityToPromoteThisTier { get; set; }
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// Extra items carry their own unit price, separate from UnitPrice.
    /// </summary>
    public decimal UnitPricePerExtraItems { get; set; }
}
