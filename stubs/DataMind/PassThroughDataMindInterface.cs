// Stand-in for the DataMind native photo-enhancement libraries, which exist for Windows and macOS
// only: an IDataMindInterface that leaves the pixels as they are. Every filter copies its input to
// its output (DataMindService passes one buffer as both), no eyes are ever found, and every call
// reports 0, the native libraries' success.
namespace Fit.Base.Services.DataMind;

public class PassThroughDataMindInterface : IDataMindInterface
{
    private static int Copy(byte[] input, byte[] output)
    {
        if (!ReferenceEquals(input, output))
        {
            Array.Copy(input, output, Math.Min(input.Length, output.Length));
        }

        return 0;
    }

    public int AntEnhance(int w, int h, byte[] input, byte[] output, float intensity) => Copy(input, output);

    public int AntSimplify(int w, int h, byte[] input, byte[] output, int shapeInt, float sensibility, float colorInt) => Copy(input, output);

    public int AntTiltShift(int w, int h, byte[] input, byte[] output, float intensity, float distortion, float x0, float x1, float y0, float y1) => Copy(input, output);

    public int BerylInit(string XmlPath) => 0;

    public int BerylFindEyes(int width, int height, byte[] input) => 0;

    public int BerylCorrectEyes(int width, int height, byte[] input, byte[] output, int tolerance_level, int strengh, float intensity) => Copy(input, output);

    public int BerylEyesNumber() => 0;

    public int BerylShowEyes(int width, int height, byte[] input, byte[] output, int tolerance_level) => Copy(input, output);

    public int BerylDispose() => 0;

    public void ConfigureDirectory(string dirPath)
    {
    }

    public int JadeEnhance(int width, int height, byte[] inPixels, byte[] outPixels,
        float transferEnhancementIntensity, float transferEnhancementSigma, int transferEnhancementSensibility,
        int contrastEnhancementMode, float thresholdOfZeroBinInSkinMaskToApplyContrastEnhancement,
        float contrastEnhancementIntensity, float contrastEnhancementWhite, float contrastEnhancementBlack,
        float sharpeningFilterIntensity, float skinReductionWeight, float spatialSmoothingSigma,
        float maxDistanceFromSkinColors, float darkNoiseReductionWeight, float minDarkIntensity,
        float maxDarkIntensity, int enableBilateralFilterMethod, int enableNoiseDetectionMethod) => Copy(inPixels, outPixels);

    public int JadeInit(string facedetector_path, string pathToDistancesVolume) => 0;

    public int JadeDispose() => 0;

    public int ParrotTransfer(int width, int height, byte[] inPixels, byte[] outPixels, int profWidth, int profHeight,
        byte[] profilePixels, float intensity, int enhance, float whiteEnhanceIntensity, float blackEnhanceIntensity,
        int gradientLimit, float preciseness) => Copy(inPixels, outPixels);

    public int ParrotSmooth(int width, int height, byte[] oriPixels, byte[] inPixels, byte[] outPixels, float alfa, int times) => Copy(inPixels, outPixels);

    public void ParrotDispose()
    {
    }

    public int ParrotInit() => 0;

    public int SquidInit() => 0;

    public int SquidResetShadowRules() => 0;

    public int SquidAddShadowRule(byte level, int method, int reference, float r, float g, float b) => 0;

    public int SquidApplyShadows(int width, int height, byte[] inPixels, byte[] outPixels) => Copy(inPixels, outPixels);

    public int SquidFilter(int width, int height, byte[] inPixels, byte[] outPixels, float border, float center, float ex) => Copy(inPixels, outPixels);

    public void SquidDispose()
    {
    }
}
