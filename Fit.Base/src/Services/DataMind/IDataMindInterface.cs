using System.Runtime.InteropServices;

namespace Fit.Base.Services.DataMind;

/**************************
 * C++ DataMind Interface *
 **************************/

public enum dmShadowMethod
{
    /// <summary>
    /// ADD is 0 and MUL is 1; these numbers are what SquidAddShadowRule receives as an int.
    /// </summary>
    DM_SHADOW_METHOD_ADD = 0,      /* Adds values to IN fRGB pixels            */
    DM_SHADOW_METHOD_MUL           /* Adjusts shadow and highlight zones by    */
    /* the corresponding factors of IN fRGB     */
};

/// <summary>
/// GRAYVALUE is 0 and SATURATION is 1, passed to SquidAddShadowRule as an int.
/// </summary>
public enum dmShadowReference
{
    DM_SHADOW_REF_GRAYVALUE = 0,   /* Compare shading reference to the         */
    /* graylevel of the pixel                   */
    DM_SHADOW_REF_SATURATION       /* Compare shading reference to the         */
    /* saturation level of the pixel            */
};

/// <summary>
/// Managed surface of the native DataMind engine. Every image method takes width, height and fRGB
/// byte buffers; output buffers are [Out] and are filled by the native side, so callers must size
/// them to match the input. Most calls return an int status code from the native side. Beryl, Jade,
/// Parrot and Squid each follow an Init, work, Dispose order, and their Dispose calls are
/// documented as mandatory to release native resources.
/// </summary>
public interface IDataMindInterface
{
    /// <summary>
    /// This function apply a local contrast enhancement; it detects small
    /// differences between neighbouring pixel groups and increases or
    /// decreases these differences as defined by 'intensity'.
    /// </summary>
    /// <param name="w">in width</param>
    /// <param name="h">in height</param>
    /// <param name="input">in fRGB</param>
    /// <param name="output">out fRGB</param>
    /// <param name="intensity">in [0.0 - 5.0], default 2.0</param>
    int AntEnhance(int w, int h, [In] byte[] input, [Out] byte[] output, float intensity);

    /// <summary>
    /// This function simplify an image, making its edges thinner
    /// </summary>
    /// <param name="w">in width</param>
    /// <param name="h">in height</param>
    /// <param name="input">in fRGB</param>
    /// <param name="output">out fRGB</param>
    /// <param name="shapeInt">in [0 - 2], default 1. 0 - Narrow, 1 - Normal, 2 - Wide</param>
    /// <param name="sensibility">in [0 - 256], default 30</param>
    /// <param name="colorInt">in [0.0 - 2.0], default 1.0</param>
    int AntSimplify(int w, int h, [In] byte[] input, [Out] byte[] output, int shapeInt, float sensibility, float colorInt);

    /// <summary>
    /// Select elliptical areas on image to apply contrast, saturation and sharpening corrections
    /// </summary>
    /// <param name="w">in width</param>
    /// <param name="h">in height</param>
    /// <param name="input">in fRGB</param>
    /// <param name="output">out fRGB</param>
    /// <param name="intensity">in [0.1 - 10.0], default: 3.0</param>
    /// <param name="distortion">in [0.01 - 2.0], default: 1.4</param>
    /// <param name="x0">in [0.0 - 1.0], upper focal point (x0, y0)</param>
    /// <param name="x1">in [0.0 - 1.0], lower focal point (x1, y1)</param>
    /// <param name="y0">in [0.0 - 1.0], upper focal point (x0, y0)</param>
    /// <param name="y1">in [0.0 - 1.0], lower focal point (x1, y1)</param>
    int AntTiltShift(int w, int h, [In] byte[] input, [Out] byte[] output, float intensity,
        float distortion, float x0, float x1, float y0, float y1);

    /// <summary>
    /// This fuction loads a XML and gets the necessary info 
    /// </summary>
    /// <param name="XmlPath">in path to xml required resources</param>
    int BerylInit(string XmlPath);

    /// <summary>
    /// Search for eyes in supplied image and return eyes position [OUT]
    /// </summary>
    /// <param name="width">in image width</param>
    /// <param name="height">in image height</param>
    /// <param name="input">in fRGB</param>
    int BerylFindEyes(int width, int height, [In] byte[] input);

    /// <summary>
    /// This functions makes the corrections and updates the image
    /// </summary>
    /// <param name="width">in image width</param>
    /// <param name="height">in image height</param>
    /// <param name="input">in fRGB</param>
    /// <param name="output">out fRGB</param>
    /// <param name="tolerance_level">in [0 - 200], suggested value: 50</param>
    /// <param name="strengh">in 0 = light, 1 = medium, 2 = strong</param>
    /// <param name="intensity">in [0.0 - 1.0], normal = 1.0</param>
    int BerylCorrectEyes(int width, int height, [In] byte[] input, [Out] byte[] output, int tolerance_level, int strengh,
        float intensity);

    /// <summary>
    /// This functions returns the number of red-eyes in the image previously analyzed.
    /// </summary>
    int BerylEyesNumber();
    
    /// <summary>
    /// This function takes an image and outputs it with red-eyes rectangles.
    /// </summary>
    /// <param name="width">in image width</param>
    /// <param name="height">in image height</param>
    /// <param name="input">in fRGB</param>
    /// <param name="output">out fRGB</param>
    /// <param name="tolerance_level">in [0-200], suggested: 50</param>
    int BerylShowEyes(int width, int height, [In] byte[] input, [Out] byte[] output, int tolerance_level);

    /// <summary>
    /// This function is called to free the resources. It's MANDATORY for a perfect execution.
    /// </summary>
    int BerylDispose();

    /// <summary>
    /// Sets the directory used by the native library
    /// </summary>
    /// <param name="dirPath">in directory path</param>
    void ConfigureDirectory(string dirPath);
    
    /// <summary>
    /// This function apply skin corrections to a picture
    /// </summary>
    /// <param name="width">in image width</param>
    /// <param name="height">in image height</param>
    /// <param name="inPixels">in fRGB</param>
    /// <param name="outPixels">out fRGB</param>
    /// <param name="transferEnhancementIntensity">in [0.0-1.0], normal = 1.0, less than zero = no enhancement</param>
    /// <param name="transferEnhancementSigma">in [0.5-2.5], normal = 1.5, [2.5-3.0] stronger</param>
    /// <param name="transferEnhancementSensibility">in [0.0-2.0], normal = 0</param>
    /// <param name="contrastEnhancementMode">in [0-2], 2 = vary light and dark skin, 1 = vary only dark skin, 0 = no variation</param>
    /// <param name="thresholdOfZeroBinInSkinMaskToApplyContrastEnhancement">in [0.0-1.0], default = 0.01</param>
    /// <param name="contrastEnhancementIntensity">in [0.5-1.0], normal = 0.75, more than 0.9 very strong</param>
    /// <param name="contrastEnhancementWhite">in [0.0-1.0], normal = 0.8</param>
    /// <param name="contrastEnhancementBlack">in [0.0-1.0], normal = 0.3</param>
    /// <param name="sharpeningFilterIntensity">in [0.0-1.0], normal = 0.25</param>
    /// <param name="skinReductionWeight">in [0.0-1.0], normal = 1.0, less than zero = no skin reduction, more than 1 augmented effect</param>
    /// <param name="spatialSmoothingSigma">in [0.0-6.0], normal = 3.0</param>
    /// <param name="maxDistanceFromSkinColors">in [0.5-5.0], normal = 2</param>
    /// <param name="darkNoiseReductionWeight">in [0.2-0.8], normal = 0.4</param>
    /// <param name="minDarkIntensity">in [0.0-1.0], normal = 0.25</param>
    /// <param name="maxDarkIntensity">in [0.0-1.0], normal = 0.75</param>
    /// <param name="enableBilateralFilterMethod">in [0-1], 1 = use bilateral filter method as on-line smoothing method, 0 = use Gaussian filter</param>
    /// <param name="enableNoiseDetectionMethod">in [0-1], 1 = use noise detection method, 0 = use gaussian filter to detect noise</param>
    int JadeEnhance(int width, int height, [In] byte[] inPixels, [Out] byte[] outPixels,
        float transferEnhancementIntensity, float transferEnhancementSigma, int transferEnhancementSensibility,
        int contrastEnhancementMode, float thresholdOfZeroBinInSkinMaskToApplyContrastEnhancement,
        float contrastEnhancementIntensity, // 0.75
        float contrastEnhancementWhite, float contrastEnhancementBlack,
        float sharpeningFilterIntensity,
        float skinReductionWeight, float spatialSmoothingSigma, float maxDistanceFromSkinColors,
        float darkNoiseReductionWeight, // 0.4
        float minDarkIntensity, float maxDarkIntensity,
        int enableBilateralFilterMethod, int enableNoiseDetectionMethod);

    /// <summary>
    /// This fuction initialize the Jade code execution analysing the facial detect data and the specified distance vol
    /// </summary>
    /// <param name="facedetector_path">in path to the xml file specifying the data required for facial detection</param>
    /// <param name="pathToDistancesVolume">in path to the distance vol</param>
    int JadeInit(string facedetector_path, string pathToDistancesVolume);

    /// <summary>
    /// This function is called to free the resources. It's MANDATORY for a perfect execution. 
    /// </summary>
    int JadeDispose();

    /// <summary>
    /// Transfer color profile to the image
    /// </summary>
    /// <param name="width">in image width</param>
    /// <param name="height">in image height</param>
    /// <param name="inPixels">in fRGB</param>
    /// <param name="outPixels">out fRGB</param>
    /// <param name="profWidth">in profile image width</param>
    /// <param name="profHeight">in profile image height</param>
    /// <param name="profilePixels">in fRGB</param>
    /// <param name="intensity">in [0.0-1.0], normal = 1.0</param>
    /// <param name="enhance">in [0-1], 1 = enhanced, 0 = normal</param>
    /// <param name="whiteEnhanceIntensity">in [0.0-1.0], normal = 0.0</param>
    /// <param name="blackEnhanceIntensity">in [0.0-1.0</param>
    /// <param name="gradientLimit">in [0-2], normal = 1</param>
    /// <param name="preciseness">in [0.5-2.5], normal = 2.0</param>
    int ParrotTransfer(int width, int height, [In] byte[] inPixels, [Out] byte[] outPixels,
        int profWidth, int profHeight, [In] byte[] profilePixels, float intensity, int enhance,
        float whiteEnhanceIntensity, float blackEnhanceIntensity, int gradientLimit, float preciseness);

    /// <summary>
    /// Smooth some successed OUT fRGB memory
    /// </summary>
    /// <param name="width">in image width</param>
    /// <param name="height">in image height</param>
    /// <param name="oriPixels">in original image fRGB</param>
    /// <param name="inPixels">in image on fRGB</param>
    /// <param name="outPixels">out image fRGB</param>
    /// <param name="alfa">in [0.0-1.0], normal = 0.8</param>
    /// <param name="times">in [1-4], normal = 4</param>
    int ParrotSmooth(int width, int height, [In] byte[] oriPixels, [In] byte[] inPixels, [Out] byte[] outPixels, float alfa, int times);
    
    /// <summary>
    /// This function is called to free the resources. It's MANDATORY for a perfect execution. 
    /// </summary>
    void ParrotDispose();
    
    /// <summary>
    /// This fuction initializes the Parrot code for a new execution
    /// </summary>
    int ParrotInit();

    /// <summary>
    /// Init Squid internal variables
    /// </summary>
    int SquidInit();

    /// <summary>
    /// Remove all current added shading rules
    /// </summary>
    int SquidResetShadowRules();

    /// <summary>
    /// Adds a new shading rule
    /// </summary>
    /// <param name="level">in [0-2], 0 = shadow zone, 1 = midtones zone, 2 = highlight zone</param>
    /// <param name="method">See [enum dmShadowMethod]</param>
    /// <param name="reference">See [enum dmShadowReference]</param>
    /// <param name="r">range [0.0-2.0], normal = 1.0 (only for "dmShadowMethod.DM_SHADOW_METHOD_MUL")</param>
    /// <param name="g">range [0.0-2.0], normal = 1.0 (only for "dmShadowMethod.DM_SHADOW_METHOD_MUL")</param>
    /// <param name="b">range [0.0-2.0], normal = 1.0 (only for "dmShadowMethod.DM_SHADOW_METHOD_MUL")</param>
    int SquidAddShadowRule(byte level, int method, int reference, float r, float g, float b);

    /// <summary>
    /// Apply shadow corrections to an image, according to user specified shading rules
    /// </summary>
    /// <param name="width">in image width</param>
    /// <param name="height">in image height</param>
    /// <param name="inPixels">in fRGB</param>
    /// <param name="outPixels">out fRGB</param>
    int SquidApplyShadows(int width, int height, [In] byte[] inPixels, [Out] byte[] outPixels);

    /// <summary>
    /// Enhance local contrast for image on ROI (Input RGB)
    /// </summary>
    /// <param name="width">in image width</param>
    /// <param name="height">in image height</param>
    /// <param name="inPixels">in image</param>
    /// <param name="outPixels">out image</param>
    /// <param name="border">range [0.0-1.0], normal = 1.0 (low frequency contrast enhancement)</param>
    /// <param name="center">range [0.0-1.0], normal = 0.8 (high frequency contrast enhancement)</param>
    /// <param name="ex">range [0.0-10.0], normal = 2.0 (enhancement band)</param>
    int SquidFilter(int width, int height, [In] byte[] inPixels, [Out] byte[] outPixels,
        float border, float center, float ex);

    /// <summary>
    /// This function is called to free the resources. It's MANDATORY for a perfect execution.
    /// </summary>
    void SquidDispose();
}
