using Fit.Base.Utils;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
public record FlexyImageCorrection
{
    // Aautomatska korekcija gama krive, tako da svetle partije budu više osvetljene, a tamne više zatamnjene.
    // Povezuje se sa kanalima, ovde bez kanala nema učinka!
    public bool AutoGamma { get; set; } = false;
    // Automatsko podešavanje nivoa osvetljenosti slike (razvlači ili sabija histogram).
    // Podešava opseg koje obuhvata osvetljenost boja na slici (od najtamnije do najsvetlije).
    // Povezuje se sa kanalima, ovde bez kanala nema učinka!
    public bool AutoLevel { get; set; } = false;
    // Osvetljenost, opseg je [-100; +100], 0 je srednja vrednost.
    // Podešava osvetljenost, brightness (0) možemo shvatiti kao količinu svetla po piksiselu ili kao amplitudu svetla na određenom frekventnom opsegu spektra (talasnoj dužini) ili spektar ako je B uključeno.   
    // Podešavanje može da izgubi informacije na svetlim i tamnim mestima!
    public double Brightness { get; set; } = 0;
    // Kontrast, opseg je [-100; +100], 0 je srednja vrednost.
    // Podešava količinu kontrasta koji se površi između svetlih i tamnih mesta (koliko je izražen intenzitet svetla).
    // Povećanje kontrasta poboljšava vidljivost objekata i njihovih obrubljenosti.
    // Podešavanje može da izgubi informacije na svetlim i tamnim mestima!
    public double Contrast { get; set; } = 0;
    // R, opseg je [-100; +100], 0 je srednja vrednost.
    // Podešavanje R kanala (crvena) za količinu R u osnovnoj boji slike (RGB) - izražena u boji piksela a za dubinu boje.
    // Podešavanje može da izgubi informacije!
    public double R { get; set; } = 0;
    // G, opseg je [-100; +100], 0 je srednja vrednost.
    // Podešavanje G kanala (zelena) za količinu G u osnovnoj boji slike (RGB) - izražena u boji piksela a za dubinu boje.
    // Podešavanje može da izgubi informacije!
    public double G { get; set; } = 0;
    // B, opseg je [-100; +100], 0 je srednja vrednost.
    // Podešavanje B kanala (plava) za količinu B u osnovnoj boji slike (RGB) - izražena u boji piksela a za dubinu boje.
    // Podešavanje može da izgubi informacije!
    public double B { get; set; } = 0;
    // Oštrina, opseg je [-100; +100], 0 je srednja vrednost.
    // Korekcija može da izloži šum a nema efekta za slikeveliko je razmazane ili artefakti algoritama za dečiju/foto animaciju (npr. faceapp)!
    public double Sharpness { get; set; } = 0;
    // Odredi tangens nagiba slike za računanje rotacije za 'TiltAngle' stepeni sa rabatom praznih ivica slike (razlike su u krajnjem izgledu slike).
    // Kozerfativiniji algoritam može da pozitivan ugao zaokrene u oba smera zbog limita pozicije koje algoritam ne može da prevaziđe.
    public double TiltAngle { get; set; } = 0;
    // Flip, Flop
    public bool Flip { get; set; } = false;
    public bool Flop { get; set; } = false;
    // Zasićenost, opseg je [-100; +100], 0 je srednja vrednost.
    // Korekcija može da efektivno pojača i artefakte (ako su u boji) nastale algoritmom za dečiju/foto animaciju (npr. faceapp)!
    public double Saturation { get; set; } = 0;
    // Gama, podešava gama krivu istog kao i AutoGamma samo ga primenjuje!
    // Osnovni filter za korekciju slike koji se primenjuje na svaki piksel slike.
    // Povećanje gama vrednost povećava svetlinu slike, smanjenje vrednost smanjuje gama vrednost, relevantan za boje i kontrast.
    // Povezuje se sa kanalima, ovde bez kanala nema učinka!
    public double Gamma { get; set; } = 0;
    // Jade (zeleni), podešava količinu jade korekcije koju želimo primeniti.
    public int JadeEnhance { get; set; } = 0;
    // Fancy Beryl (plavi), podešava količinu beryl korekcije koju želimo primeniti.
    public int Beryl { get; set; } = 0;
    // Osvetljenost visokog regiona, opseg je [-100; +100], 0 je srednja vrednost.
    // Downscale - stavlja mrak samo na višu polovinu osvetljenosti (regioni osvetljenosti preko 50% osvetljenosti).
    // Upscale gde je pozitivna vrednost - povećava osvetljenost tamnih regiona.
    // Povezuje se sa kanalima, ovde bez kanala nema učinka!
    public double Highlights { get; set; } = 0;
    // Osvetljenost senke, opseg je [-100; +100], 0 je srednja vrednost.
    // Downscale - stavlja mrak samo na nižu polovinu osvetljenosti (regioni osvetljenosti do 50% osvetljenosti).
    // Upscale - povećava osvetljenost tamnih regiona.
    // Povezuje se sa kanalima, ovde bez kanala nema učinka!
    public double Shadows { get; set; } = 0;
    // Toplota boje korekcija, opseg je [-100; +100], 0 je srednja vrednost.
    public double Temperature { get; set; } = 0;  
    // Adds a warm sepia tone to the image.
    // This algorithm produces a rich, warm brown tone in color images or a creamy warm tone in monochrome images.
    public double SepiaToneLevel { get; set; } = 0;
    public string FilterId { get; set; }

    #region default values

    /// <summary>
    /// Shared instance holding every setting at its initial value. It is a public mutable record,
    /// so a Reset or setter call on it changes the defaults seen by every caller.
    /// </summary>
    public static readonly FlexyImageCorrection Default = new FlexyImageCorrection();

    #endregion

    #region lifecycle

    #endregion

    #region public header

    #endregion

    #region public

    /// <summary>
    /// Clears only the colour group. Flip, Flop, TiltAngle, SepiaToneLevel, JadeEnhance, Beryl,
    /// FilterId and the auto flags are left untouched by this and by every other reset method.
    /// </summary>
    public void ResetColor()
    {
        R = 0;
        G = 0;
        B = 0;
        Saturation = 0;
        Temperature = 0;
    }

    /// <summary>
    /// Clears the light group. AutoGamma and AutoLevel stay as they are.
    /// </summary>
    public void ResetLight()
    {
        Brightness = 0;
        Contrast = 0;
        Gamma = 0;
        Highlights = 0;
        Shadows = 0;
    }

    public void ResetDetails()
    {
        Sharpness = 0;
    }

    /// <summary>
    /// Runs the colour, light and detail resets in turn; orientation, preset and filter settings
    /// survive it.
    /// </summary>
    public void ResetAll()
    {
        ResetColor();
        ResetLight();
        ResetDetails();
    }

    /// <summary>
    /// The hash is taken from the record's generated ToString, which lists the public properties,
    /// so equal settings give equal hashes and adding or renaming a property changes the hash of
    /// existing settings.
    /// </summary>
    public string Hash()
    {
        return StringUtils.Hash(ToString()).ToString();
    }

    #region public : conversions

    /// <summary>
    /// Builds the edits in a fixed order: Beryl presets, Jade presets, one edit carrying every
    /// manual setting, then the named filter. Reordering changes the result, because the filter
    /// must act on the image after the main edits.
    /// </summary>
    public IEnumerable<ImageModification> ToImageModifications()
    {
        List<ImageModification> result = [];
        // Fancy Beryl:
        if (Beryl > 0)
        {
            result.AddRange(flexyImageCorrectionToImageModificationService.Value.GetBeryl(Beryl));
        }
        // Jade:
        if (JadeEnhance > 0)
        {
            result.AddRange(flexyImageCorrectionToImageModificationService.Value.GetJade(JadeEnhance));
        }
        // The main edit is always added, even when every setting is still at its default.
        result.Add(new ImageModification()
        {
            Brightness = Brightness,
            Contrast = Contrast,
            Saturation = Saturation,
            R = R,
            G = G,
            B = B,
            AutoGamma = AutoGamma,
            AutoLevel = AutoLevel,
            Flip = Flip,
            Flop = Flop,
            Sharpness = Sharpness,
            Gamma = Gamma,
            Highlights = Highlights,
            Shadows = Shadows,
            Temperature = Temperature,
            SepiaToneLevel = SepiaToneLevel,
            TiltAngle = TiltAngle
        });
        // Apply new filter after chone 'main' modifications!
        if (StringUtils.HasContent(FilterId))
        {
            result.AddRange(flexyImageCorrectionToImageModificationService.Value.GetFilter(FilterId));
        }
        return result;
    }

    #endregion

    #endregion

    #region protected

    #endregion

    #region private

    /// <summary>
    /// Resolved on first use and then shared by all instances, so the service must be registered
    /// with the locator before the first conversion. If resolution throws, Lazy caches the
    /// exception and rethrows it on later calls.
    /// </summary>
    private static Lazy<IFlexyImageCorrectionToImageModificationService> flexyImageCorrectionToImageModificationService = new Lazy<IFlexyImageCorrectionToImageModificationService>(() => ServiceLocator.GetService<IFlexyImageCorrectionToImageModificationService>());

    #endregion
}
