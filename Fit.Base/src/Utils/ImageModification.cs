using System;
using System.Drawing;
using static System.Math;

namespace Fit.Base.Utils{
/// <summary>
///     Domain class that models the image modification.
/// </summary>
/// <param name="DataMind">APR (*.apr) Filters</param>
/// <param name="AutoGamma">Image Auto Gamma Correctio. Same as `convert -auto-gamma` </param>
/// <param name="AutoLevel">Image Auto level normalization. Same as `convert -auto-level` </param>
/// <param name="Brightness">Image Brightness (like HSBModulate).  Same as `convert -brightness-contrast`.<br/>A positive value acts like a multiplicator</param>
/// <param name="R">Image Red channel or Hue (*HSB*).  Same as `convert -brightness-contrast`.<br/>A positive value acts like a multiplicator</param>
/// <param name="G">Image Green channel or Saturation (*HSL*, *HSB*).  Same as `convert -brightness-contrast`.<br/>A positive value acts like a multiplicator</param>
/// <param name="B">Image Blue channel or Brightness/Lightness) (*HSL*, *HSB*).  Same as `convert -brightness-contrast`.<br/>A positive value acts like a multiplicator</param>
/// <param name="Contrast">Image Contrast (like HSBModulate).  Same as `convert -brightness-contrast` </param>
/// <param name="Flip">Image Flip.  Same as `convert -flip` </param>
/// <param name="Sharpness">Image Sharpness.  Same as `convert -sharpen` </param>
/// <param name="TiltAngle">Image Tilt Angle (shearing).  Same as `convert -shear` </param>
/// <param name="Gamma">Image Gamma Correction.  Same as `convert -gamma` </param>
/// <param name="Flop">Image Flop.  Same as `convert -flop` </param>
/// <param name="Grayscale">Image Grayscale sepia tone. Same as `convert -grayscale` </param>
/// <param name="Saturation">Image Saturation (like HSBModulate).  Same as `convert -modulate` </param>
/// <param name="SepiaTone">Image Sepia Tone. Same as `convert -sepia-tone` </param>
/// <param name="Highlights">Image Highlights. Same as `convert -highlight` </param>
/// <param name="Shadows">Image Shadows. Same as `convert -shadows` </param>
/// <param name="Temperature">Image Temperature. Same as `convert -whitebalance` </param>
/// <param name="SepiaToneLevel">Image Sepia Tone Level.  Same as `convert -sepia-tone` </param>
public record ImageModification{
    /// <summary>
    ///     Reset modification.
    /// </summary>
    public static readonly ImageModification Default = new();


    /// <summary>
    /// dataMind (*.apr ,FotoDirektor's template) Filters
    /// </summary>
    /// <param name="AntEnhance"></param>
    /// <param name="AntSimplify"></param>
    /// <param name="AntTiltShift"></param>
    /// <param name="Jade"></param>
    /// <param name="ParrotSmooth"></param>
    /// <param name="ParrotTransfer"></param>
    /// <param name="Beryl"></param>
    /// <param name="Squid"></param>
    public record DataMindModification{
        /// <summary>
        /// Each filter is null unless set, so a DataMind with only some filters present leaves the
        /// others absent, not at their field defaults.
        /// </summary>
        public AntEnhanceModification AntEnhance       {get;init;}
        public AntSimplifyModification AntSimplify     {get;init;}
        public AntTiltShiftModification AntTiltShift   {get;init;}
        public JadeModification Jade                   {get;init;}
        public ParrotSmoothModification ParrotSmooth   {get;init;}
        public ParrotTransferModification ParrotTransfer {get;init;}
        public BerylModification Beryl                 {get;init;}
        public SquidModification Squid                 {get;init;}

        public record AntEnhanceModification{
            /// <summary>
            /// Public fields, not init properties, are still included in the compiler-generated
            /// record equality and hash code, so changing any default value here changes which
            /// instances compare equal.
            /// </summary>
            public float Intensity = 0.2f;
        }
        public record AntSimplifyModification{
            public float ColorSaturation = 0.8f;
            public float EdgeSensibility = 2f;
            public int ShapeReduction = 4;
        }
        public record AntTiltShiftModification{
            public float Distortion = 0;
            public float SmoothIntensity = 0.5f;
            /// <summary>
            /// The tilt-shift region is given by four fractional coordinates. With these defaults,
            /// X0 is 0.1 and X1 is 0.4 on one axis, and Y0 is 0.9 and Y1 is 0.6 on the other.
            /// </summary>
            public float X0 = 0.1f;
            public float X1 = 0.4f;
            public float Y0 = 0.9f;
            public float Y1 = 0.6f;
        }
        public record JadeModification{
            public float ContrastEnhanceBlack = 0.4f;
            public float ContrastEnhanceIntensity = 1;
            public int ContrastEnhancementMode = 1;
            public float ContrastEnhanceWhite = 0;
            public float DarkNoiseReductionWeight = 0;
            public int EnableBilateralFilterMethod = 0;
            public int EnableNoiseDetectionMethod = 0;
            public float MaxDarkIntensity = 75;
            public float MaxDistanceFromSkinColors = 20;
            public float MinDarkIntensity = 25;
            public float SharpeningFilterIntensity = 0.3f;
            public float SkinReductionWeight = 0;
            public float SpatialSmoothingSigma = 10;
            /// <summary>
            /// The value is a fraction. At 0.95, contrast enhancement depends on 95% of the skin
            /// mask falling in the zero bin.
            /// </summary>
            public float ThresholdOfZeroBinInSkinMaskToApplyContrastEnhancement = 0.95f;
            public float TransferEnhanceIntensity = 1f;
            public int TransferEnhanceSensibility = 1;
            public float TransferEnhanceSigma = 0.5f;
        }
        /// <summary>
        /// Positional record with no defaults. Alfa and Times start at 0 and 0 unless given, and
        /// they take part in equality and in the generated Deconstruct.
        /// </summary>
        public record ParrotSmoothModification(float Alfa, int Times);
        public record ParrotTransferModification{
            /// <summary>
            /// Nullable and unset by default. Record equality compares strings by value, so two
            /// transfers with the same profile text are equal.
            /// </summary>
            public string? Profile;
            public float BlackEnhance;
            public int GradientLimit = 4;
            public float Intensity = 1;
            public float Preciseness = 1;
            public float WhiteEnhance;
        }
        /// <summary>
        /// Mixes a positional Tolerance, which must be supplied at construction, with initialised
        /// fields. Intensity 0.9 and Strength 4 apply unless overridden in an object initializer,
        /// and all three values count toward equality.
        /// </summary>
        public record BerylModification(int Tolerance){
            public float Intensity = 0.9f;
            public int Strength = 4;
        }
        public record SquidModification{
            public float Border = 0.2f;
            public float BrightB = 1;
            public float BrightG = 1;
            public float BrightR = 1;
            public float Center = 1;
            public float DarkB = 1;
            public float DarkG = 1;
            public float DarkR = 1;
            public float Intensity = 1;
        }
    }

    /// <summary>
    /// Unset by default, so Default carries no DataMind filters. Because the record compares by
    /// value, two instances with null DataMind are equal, while any non-null DataMind, even one
    /// holding only default filter settings, makes an instance differ from Default.
    /// </summary>
    public DataMindModification DataMind{get;init;}
    public bool AutoGamma{get;init;}
    public bool AutoLevel{get;init;}

    /// <summary>
    /// Every numeric adjustment defaults to 0 and every flag defaults to false. This all-zero state
    /// is exactly what Default holds.
    /// </summary>
    public double Brightness  {get;init;}
    public double R           {get;init;}
    public double G           {get;init;}
    public double B           {get;init;}
    public double Contrast    {get;init;}
    /// <summary>
    /// Flip and Flop are independent flags. Setting both applies a vertical and a horizontal
    /// mirror.
    /// </summary>
    public bool Flip          {get;init;}
    public double Sharpness   {get;init;}
    public double TiltAngle   {get;init;}
    public double Gamma       {get;init;}
    public bool Flop          {get;init;}
    public bool Grayscale     {get;init;}
    public double Saturation  {get;init;}
    public bool SepiaTone     {get;init;}
    public double Highlights  {get;init;}
    public double Shadows     {get;init;}
    public double Temperature {get;init;}
    public double SepiaToneLevel {get;init;}
}
}
