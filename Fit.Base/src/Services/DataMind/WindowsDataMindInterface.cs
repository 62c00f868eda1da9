/*
 * Exposes five native x64 libraries through IDataMindInterface: Ant, Beryl, Jade, Parrot and
 * Squid. Each export is declared with DllImport and the Cdecl calling convention. Each public
 * method forwards to the import of the same name without the dm prefix, passing arguments and
 * results through unchanged. The class has no fields, so any state kept between calls, such as
 * what an Init call sets up, lives inside the native libraries. ConfigureDirectory adjusts the DLL
 * search through WinApi, and it has to run before the first call into a library.
 */
using Fit.Base.Utils;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Web;
namespace Fit.Base.Services.DataMind;

public class WindowsDataMindInterface : IDataMindInterface
{
    /// <summary>
    /// These are const because DllImport attribute arguments must be compile-time constants. The
    /// runtime looks each file up when the first import from that library is called.
    /// </summary>
    public static class DllNames
    {
        public const string Ant = "AntWpfWrapx64.dll";
        public const string Beryl = "BerylWpfWrapx64.dll";
        public const string Jade = "JadeWpfWrapx64.dll";
        public const string Parrot = "ParrotWpfWrapx64.dll";
        public const string Squid = "SquidWpfWrapx64.dll";
    }

    #region Ant
    /// <summary>
    /// Each byte[] argument is pinned and passed as a pointer to its first element, so anything the
    /// native code writes into output shows up in the managed array after the call. No length goes
    /// with the arrays, so each one must already be as large as the native code reads or writes for
    /// the given w and h.
    /// </summary>
    [DllImport(DllNames.Ant, CallingConvention = CallingConvention.Cdecl)]
    static extern int dmAntEnhance(int w, int h, byte[] input, byte[] output, float intensity);

    [DllImport(DllNames.Ant, CallingConvention = CallingConvention.Cdecl)]
    static extern int dmAntSimplify(int w, int h, byte[] input, byte[] output, int shapeInt, float sensibility, float colorInt);

    [DllImport(DllNames.Ant, CallingConvention = CallingConvention.Cdecl)]
    static extern int dmAntTiltShift(int w, int h, byte[] input, byte[] output, float intensity, float distortion, float x0, float x1, float y0, float y1);

    /// <summary>
    /// The integer from the native call is returned as is; this class gives it no meaning and
    /// checks nothing.
    /// </summary>
    public int AntEnhance(int w, int h, byte[] input, byte[] output, float intensity)
    {
        return dmAntEnhance(w, h, input, output, intensity);
    }

    public int AntSimplify(int w, int h, byte[] input, byte[] output, int shapeInt, float sensibility, float colorInt)
    {
        return dmAntSimplify(w, h, input, output, shapeInt, sensibility, colorInt);
    }

    public int AntTiltShift(int w, int h, byte[] input, byte[] output, float intensity, float distortion, float x0, float x1, float y0, float y1)
    {
        return dmAntTiltShift(w, h, input, output, intensity, distortion, x0, x1, y0, y1);
    }
    #endregion

    #region Beryl
    /// <summary>
    /// ExactSpelling makes the runtime bind only to the export name as written, without probing for
    /// A or W suffixed variants. The Ant, Parrot and Squid imports and dmJadeInit leave it at its
    /// default.
    /// </summary>
    [DllImport(DllNames.Beryl, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    static extern int dmBerylCorrectEyes(int width, int height, byte[] input, byte[] output, int tolerance_level, int strengh, float intensity);


    [DllImport(DllNames.Beryl, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    static extern int dmBerylDispose();

    /// <summary>
    /// Takes no image and no handle, so the count it returns can only come from state the native
    /// library kept from earlier calls.
    /// </summary>
    [DllImport(DllNames.Beryl, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    static extern int dmBerylEyesNumber();

    [DllImport(DllNames.Beryl, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    static extern int dmBerylFindEyes(int width, int height, byte[] input);

    /// <summary>
    /// The string is marshalled as a null-terminated ANSI copy, which is the C# default for
    /// DllImport when no CharSet is given.
    /// </summary>
    [DllImport(DllNames.Beryl, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    static extern int dmBerylInit(string XmlPath);

    [DllImport(DllNames.Beryl, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    static extern int dmBerylShowEyes(int width, int height, byte[] input, byte[] output, int tolerance_level);


    public int BerylCorrectEyes(int width, int height, byte[] input, byte[] output, int tolerance_level, int strengh, float intensity)
    {
        return dmBerylCorrectEyes(width, height, input, output, tolerance_level, strengh, intensity);
    }

    public int BerylDispose()
    {
        return dmBerylDispose();
    }

    public int BerylEyesNumber()
    {
        return dmBerylEyesNumber();
    }

    public int BerylFindEyes(int width, int height, byte[] input)
    {
        return dmBerylFindEyes(width, height, input);
    }

    public int BerylInit(string XmlPath)
    {
        return dmBerylInit(XmlPath);
    }

    public int BerylShowEyes(int width, int height, byte[] input, byte[] output, int tolerance_level)
    {
        return dmBerylShowEyes(width, height, input, output, tolerance_level);
    }
    #endregion

    #region Jade
    [DllImport(DllNames.Jade, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    static extern int dmJadeDispose();

    /// <summary>
    /// The 21 parameters reach native code only by position and type. Reordering or retyping any of
    /// them here or in JadeEnhance shifts every later argument.
    /// </summary>
    [DllImport(DllNames.Jade, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    static extern int dmJadeEnhance(
        int width, int height,
        byte[] inPixels, byte[] outPixels,
        float transferEnhancementIntensity, float transferEnhancementSigma, int transferEnhancementSensibility,
        int contrastEnhancementMode, float thresholdOfZeroBinInSkinMaskToApplyContrastEnhancement,
        float contrastEnhancementIntensity, float contrastEnhancementWhite, float contrastEnhancementBlack,
        float sharpeningFilterIntensity,
        float skinReductionWeight, float spatialSmoothingSigma, float maxDistanceFromSkinColors,
        float darkNoiseReductionWeight, float minDarkIntensity, float maxDarkIntensity,
        int enableBilateralFilterMethod, int enableNoiseDetectionMethod);

    /// <summary>
    /// Names the library by a literal equal to DllNames.Jade, so renaming the file means changing
    /// both.
    /// </summary>
    [DllImport("JadeWpfWrapx64.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern int dmJadeInit(string facedetector_path, string pathToDistancesVolume);

    public int JadeDispose()
    {
        return dmJadeDispose();
    }

    public int JadeEnhance(
        int width, int height,
        byte[] inPixels, byte[] outPixels,
        float transferEnhancementIntensity, float transferEnhancementSigma, int transferEnhancementSensibility,
        int contrastEnhancementMode,
        float thresholdOfZeroBinInSkinMaskToApplyContrastEnhancement,
        float contrastEnhancementIntensity, float contrastEnhancementWhite, float contrastEnhancementBlack,
        float sharpeningFilterIntensity,
        float skinReductionWeight, float spatialSmoothingSigma, float maxDistanceFromSkinColors,
        float darkNoiseReductionWeight, float minDarkIntensity, float maxDarkIntensity,
        int enableBilateralFilterMethod, int enableNoiseDetectionMethod)
    {
        // Arguments are forwarded in exactly the declared order; the names play no part in the
        // native binding.
        return dmJadeEnhance(width, height,
            inPixels, outPixels,
            transferEnhancementIntensity, transferEnhancementSigma, transferEnhancementSensibility,
            contrastEnhancementMode, thresholdOfZeroBinInSkinMaskToApplyContrastEnhancement,
            contrastEnhancementIntensity, contrastEnhancementWhite, contrastEnhancementBlack,
            sharpeningFilterIntensity,
            skinReductionWeight, spatialSmoothingSigma, maxDistanceFromSkinColors,
            darkNoiseReductionWeight, minDarkIntensity, maxDarkIntensity,
            enableBilateralFilterMethod, enableNoiseDetectionMethod);
    }

    public int JadeInit(string facedetector_path, string pathToDistancesVolume)
    {
        return dmJadeInit(facedetector_path, pathToDistancesVolume);
    }
    #endregion

    #region Parrot
    /// <summary>
    /// Returns nothing, so ParrotDispose and SquidDispose are the only wrappers here that cannot
    /// report a status.
    /// </summary>
    [DllImport(DllNames.Parrot, CallingConvention = CallingConvention.Cdecl)]
    static extern void dmParrotDispose();

    [DllImport(DllNames.Parrot, CallingConvention = CallingConvention.Cdecl)]
    static extern int dmParrotInit();

    /// <summary>
    /// Only one width and height is passed for all three buffers, oriPixels, inPixels and
    /// outPixels.
    /// </summary>
    [DllImport(DllNames.Parrot, CallingConvention = CallingConvention.Cdecl)]
    static extern int dmParrotSmooth(int width, int height, byte[] oriPixels, byte[] inPixels, byte[] outPixels, float alfa, int times);

    /// <summary>
    /// profilePixels is described by its own profWidth and profHeight, separate from the width and
    /// height given for inPixels and outPixels.
    /// </summary>
    [DllImport(DllNames.Parrot, CallingConvention = CallingConvention.Cdecl)]
    static extern int dmParrotTransfer(int width, int height, byte[] inPixels, byte[] outPixels, int profWidth, int profHeight, byte[] profilePixels, float intensity, int enhance, float whiteEnhanceIntensity, float blackEnhanceIntensity, int gradientLimit, float preciseness);

    public void ParrotDispose() 
    {
        dmParrotDispose();
    }

    public int ParrotInit()
    {
        return dmParrotInit();
    }

    public int ParrotSmooth(int width, int height, byte[] oriPixels, byte[] inPixels, byte[] outPixels, float alfa, int times)
    {
        return dmParrotSmooth(width, height, oriPixels, inPixels, outPixels, alfa, times);
    }

    public int ParrotTransfer(int width, int height, byte[] inPixels, byte[] outPixels, int profWidth, int profHeight, byte[] profilePixels, float intensity, int enhance, float whiteEnhanceIntensity, float blackEnhanceIntensity, int gradientLimit, float preciseness)
    {
        return dmParrotTransfer(width, height, inPixels, outPixels, profWidth, profHeight, profilePixels, intensity, enhance, whiteEnhanceIntensity, blackEnhanceIntensity, gradientLimit, preciseness);
    }
    #endregion

    #region Squid
    /// <summary>
    /// level is a byte and so crosses as a single unsigned byte; r, g and b go as 32-bit floats.
    /// </summary>
    [DllImport(DllNames.Squid, CallingConvention = CallingConvention.Cdecl)]
    static extern int dmSquidAddShadowRule(byte level, int method, int reference, float r, float g, float b);

    [DllImport(DllNames.Squid, CallingConvention = CallingConvention.Cdecl)]
    static extern int dmSquidApplyShadows(int width, int height, byte[] inPixels, byte[] outPixels);

    [DllImport(DllNames.Squid, CallingConvention = CallingConvention.Cdecl)]
    static extern void dmSquidDispose();

    [DllImport(DllNames.Squid, CallingConvention = CallingConvention.Cdecl)]
    static extern int dmSquidFilter(int width, int height, byte[] inPixels, byte[] outPixels, float border, float center, float ex);

    [DllImport(DllNames.Squid, CallingConvention = CallingConvention.Cdecl)]
    static extern int dmSquidInit();

    [DllImport(DllNames.Squid, CallingConvention = CallingConvention.Cdecl)]
    static extern int dmSquidResetShadowRules();

    /// <summary>
    /// This class keeps no list of rules; AddShadowRule and ResetShadowRules go straight to the
    /// native library. Since ApplyShadows takes no rules as arguments, any rules it applies are the
    /// ones held on the native side.
    /// </summary>
    public int SquidAddShadowRule(byte level, int method, int reference, float r, float g, float b)
    {
        return dmSquidAddShadowRule(level, method, reference, r, g, b);
    }

    public int SquidApplyShadows(int width, int height, byte[] inPixels, byte[] outPixels)
    {
        return dmSquidApplyShadows(width, height, inPixels, outPixels);
    }

    public void SquidDispose()
    {
        dmSquidDispose();
    }

    /// <summary>
    /// border, center and ex are passed through as floats, with no range check in this method.
    /// </summary>
    public int SquidFilter(int width, int height, byte[] inPixels, byte[] outPixels, float border, float center, float ex)
    {
        return dmSquidFilter(width, height, inPixels, outPixels, border, center, ex);    
    }

    public int SquidInit()
    {
        return dmSquidInit();
    }

    public int SquidResetShadowRules()
    {
        return dmSquidResetShadowRules();
    }
    #endregion Squid

    /// <summary>
    /// A native library is loaded on the first call to one of its imports, so this has to run
    /// before that call for the directory to take part in finding it.
    /// </summary>
    public void ConfigureDirectory(string dirPath)
    {
        // The flag value is handed to WinApi unchanged, and it is set before dirPath is added.
        WinApi.SetDefaultDllDirectories(0x1000u);
        WinApi.AddDllDirectory(dirPath);
    }
}
