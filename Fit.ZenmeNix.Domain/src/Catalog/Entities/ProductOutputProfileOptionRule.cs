namespace Fit.ZenmeNix.Domain.Catalog.Entities;

/// <summary>
/// A termék <see cref="PossibleOptions"/>-a és a lap típusa alapján meghatározza, hogy milyen rajzoló profil szükséges.
/// </summary>
/// <param name="ProductOptions">Termék lehetséges opciói.</param>
/// <param name="OutputProfile">Rajzoló profil.</param>
/// <param name="PageType">Lap típusa, amire vonatkozik a profil. Ha csak egyféle lap típus létezik és/vagy nem számít a lap típusa, akkor a niceName legyen megadva.</param>
/// <param name="OutputProfileOptions">Rajzoló profil opciók.</param>
public record ProductOutputProfileOptionRule(
    PossibleOptions ProductOptions,
    OutputProfile OutputProfile,
    string PageType,
    SelectedOptions OutputProfileOptions);

/// <summary>
/// <see cref="ProductOutputProfileOptionRule"/> objektumok listája.
/// </summary>
public class ProductOutputProfileOptionRuleCollection : List<ProductOutputProfileOptionRule>
{
}

/// <summary>
/// A termék <see cref="PossibleOptions"/>-a és a lap típusai alapján meghatározza, hogy milyen rajzoló profilok illenek hozzá.
/// </summary>
/// <param name="ProductOptions">Termék lehetséges opciói.</param>
/// <param name="PageTypes">Lap típusai, amire vonatkozik a profil. Ha csak egyféle lap típus létezik és/vagy nem számít a lap típusa, akkor a niceName legyen megadva.</param>
/// <param name="OutputProfiles">Rajzoló profilok.</param>
public record ProductOutputProfileRule(PossibleOptions ProductOptions, List<string> PageTypes, List<OutputProfile> OutputProfiles);

/// <summary>
/// <see cref="ProductOutputProfileRule"/> objektumok listája.
/// </summary>
public class ProductOutputProfileRuleCollection : List<ProductOutputProfileRule>
{
}
