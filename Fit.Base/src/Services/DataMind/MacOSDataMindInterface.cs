/*
 * Binds the native effect libraries on macOS through P/Invoke and exposes them through
 * IDataMindInterface. Each public method forwards its arguments unchanged to a private extern with
 * the matching entry point. Each returns the native int, except ParrotDispose and SquidDispose,
 * which return nothing. Five dylibs are used, one per effect family, with their file names in
 * DllNames. Image buffers are passed as byte arrays with no length argument; the native side gets
 * only width and height to size them.
 */
using System.Runtime.InteropServices;

namespace Fit.Base.Services.DataMind
{
    public class MacOSDataMindInterface : IDataMindInterface
    {
        /// <summary>
        /// These are constants because DllImport attribute arguments must be compile-time
        /// constants.
        /// </summary>
        public static class DllNames
        {
            /// <summary>
            /// Every entry point in the Ant region below resolves against this library.
            /// </summary>
            public const string Ant = "libAntWpfWrap.dylib";
            public const string Beryl = "libBerylWpfWrap.dylib";
            public const string Jade = "libJadeWpfWrap.dylib";
            public const string Parrot = "libParrotWpfWrap.dylib";
            public const string Squid = "libSquidWpfWrap.dylib";
        }

        #region DllImports
        /// <summary>
        /// The Ant imports use Cdecl but, unlike Beryl and Jade, do not set ExactSpelling.
        /// DataMindService passes the same array as input and output.
        /// </summary>
        [DllImport(MacOSDataMindInterface.DllNames.Ant, EntryPoint = "dmAntEnhance", CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmAntEnhance(int w, int h, byte[] input, byte[] output, float intensity);

        [DllImport(DllNames.Ant, EntryPoint = "dmAntSimplify", CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmAntSimplify(int w, int h, byte[] input, byte[] output, int shapeInt, float sensibility, float colorInt);

        [DllImport(DllNames.Ant, EntryPoint = "dmAntTiltShift", CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmAntTiltShift(int w, int h, byte[] input, byte[] output, float intensity, float distortion, float x0, float x1, float y0, float y1);

        /// <summary>
        /// ExactSpelling makes the runtime look up only this exact entry point name, without trying
        /// suffixed variants.
        /// </summary>
        [DllImport(DllNames.Beryl, EntryPoint = "dmBerylCorrectEyes", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmBerylCorrectEyes(int width, int height, byte[] input, byte[] output, int tolerance_level, int strengh, float intensity);

        [DllImport(DllNames.Beryl, EntryPoint = "dmBerylDispose", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmBerylDispose();

        [DllImport(DllNames.Beryl, EntryPoint = "dmBerylEyesNumber", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmBerylEyesNumber();

        /// <summary>
        /// Takes only an input buffer. The detection result is read afterwards through
        /// dmBerylEyesNumber, which takes no parameters.
        /// </summary>
        [DllImport(DllNames.Beryl, EntryPoint = "dmBerylFindEyes", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmBerylFindEyes(int width, int height, byte[] input);

        /// <summary>
        /// The string is marshaled to the native side as a null-terminated string.
        /// </summary>
        [DllImport(DllNames.Beryl, EntryPoint = "dmBerylInit", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmBerylInit(string XmlPath);

        [DllImport(DllNames.Beryl, EntryPoint = "dmBerylShowEyes", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmBerylShowEyes(int width, int height, byte[] input, byte[] output, int tolerance_level);

        [DllImport(DllNames.Jade, EntryPoint = "dmJadeDispose", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmJadeDispose();

        /// <summary>
        /// The arguments are positional, so their order and their int or float types must match the
        /// native signature exactly. DataMindService passes the JadeModification values in this
        /// same order.
        /// </summary>
        [DllImport(DllNames.Jade, EntryPoint = "dmJadeEnhance", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmJadeEnhance(int width, int height, byte[] inPixels, byte[] outPixels,
           float transferEnhancementIntensity, float transferEnhancementSigma,
           int transferEnhancementSensibility,
           int contrastEnhancementMode,
           float thresholdOfZeroBinInSkinMaskToApplyContrastEnhancement,
           float contrastEnhancementIntensity, float contrastEnhancementWhite, float contrastEnhancementBlack,
           float sharpeningFilterIntensity,
           float skinReductionWeight,
           float spatialSmoothingSigma,
           float maxDistanceFromSkinColors,
           float darkNoiseReductionWeight,
           float minDarkIntensity, float maxDarkIntensity,
           int enableBilateralFilterMethod,
           int enableNoiseDetectionMethod);

        /// <summary>
        /// DataMindService.Initialize supplies both paths from files in its resource directory.
        /// </summary>
        [DllImport(DllNames.Jade, EntryPoint = "dmJadeInit", CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmJadeInit(string facedetector_path, string pathToDistancesVolume);

        /// <summary>
        /// Parrot and Squid dispose return void, while Beryl and Jade dispose return int.
        /// </summary>
        [DllImport(DllNames.Parrot, EntryPoint = "dmParrotDispose", CallingConvention = CallingConvention.Cdecl)]
        private static extern void dmParrotDispose();

        [DllImport(DllNames.Parrot, EntryPoint = "dmParrotInit", CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmParrotInit();

        [DllImport(DllNames.Parrot, EntryPoint = "dmParrotSmooth", CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmParrotSmooth(int width, int height, byte[] oriPixels, byte[] inPixels, byte[] outPixels, float alfa, int times);

        /// <summary>
        /// The profile buffer comes with its own dimensions. The enhance argument is a bit mask
        /// built in DataMindService.
        /// </summary>
        [DllImport(DllNames.Parrot, EntryPoint = "dmParrotTransfer", CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmParrotTransfer(int width, int height, byte[] inPixels, byte[] outPixels,
            int profWidth, int profHeight, byte[] profilePixels,
            float intensity, int enhance,
            float whiteEnhanceIntensity, float blackEnhanceIntensity,
            int gradientLimit,
            float preciseness);

        /// <summary>
        /// level is a byte, so it can only hold 0 to 255. DataMindService adds rules at levels from
        /// 0 up to 255.
        /// </summary>
        [DllImport(DllNames.Squid, EntryPoint = "dmSquidAddShadowRule", CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmSquidAddShadowRule(byte level, int method, int reference, float r, float g, float b);

        [DllImport(DllNames.Squid, EntryPoint = "dmSquidApplyShadows", CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmSquidApplyShadows(int width, int height, byte[] inPixels, byte[] outPixels);

        [DllImport(DllNames.Squid, EntryPoint = "dmSquidDispose", CallingConvention = CallingConvention.Cdecl)]
        private static extern void dmSquidDispose();

        /// <summary>
        /// DataMindService passes the modification's Intensity as ex.
        /// </summary>
        [DllImport(DllNames.Squid, EntryPoint = "dmSquidFilter", CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmSquidFilter(int width, int height, byte[] inPixels, byte[] outPixels,
            float border, float center, float ex);

        [DllImport(DllNames.Squid, EntryPoint = "dmSquidInit", CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmSquidInit();

        /// <summary>
        /// DataMindService calls this before adding its rules for each image.
        /// </summary>
        [DllImport(DllNames.Squid, EntryPoint = "dmSquidResetShadowRules", CallingConvention = CallingConvention.Cdecl)]
        private static extern int dmSquidResetShadowRules();
        #endregion

        /// <summary>
        /// Forwards the arguments unchanged and returns the native status int. The other wrappers
        /// follow the same pattern.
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

        /// <summary>
        /// DataMindService calls this only after BerylFindEyes, and only when BerylEyesNumber
        /// returns more than zero.
        /// </summary>
        public int BerylCorrectEyes(int width, int height, byte[] input, byte[] output, int tolerance_level, int strengh, float intensity)
        {
            return dmBerylCorrectEyes(width, height, input, output, tolerance_level, strengh, intensity);
        }

        public int BerylDispose()
        {
            return dmBerylDispose();
        }

        /// <summary>
        /// DataMindService uses this return value as a count of eyes and compares it with zero.
        /// </summary>
        public int BerylEyesNumber()
        {
            return dmBerylEyesNumber();
        }

        /// <summary>
        /// DataMindService passes the same BGR buffer here that it later corrects in place.
        /// </summary>
        public int BerylFindEyes(int width, int height, byte[] input)
        {
            return dmBerylFindEyes(width, height, input);
        }

        /// <summary>
        /// Called once from DataMindService.Initialize, after JadeInit.
        /// </summary>
        public int BerylInit(string XmlPath)
        {
            return dmBerylInit(XmlPath);
        }

        public int BerylShowEyes(int width, int height, byte[] input, byte[] output, int tolerance_level)
        {
            return dmBerylShowEyes(width, height, input, output, tolerance_level);
        }

        public void ConfigureDirectory(string dirPath)
        {

        }

        public int JadeDispose()
        {
            return dmJadeDispose();
        }

        /// <summary>
        /// Passes all 21 arguments through in declaration order. Width, height and both buffers
        /// come first, followed by the 17 tuning values.
        /// </summary>
        public int JadeEnhance(int width, int height, byte[] inPixels, byte[] outPixels, float transferEnhancementIntensity, float transferEnhancementSigma, int transferEnhancementSensibility, int contrastEnhancementMode, float thresholdOfZeroBinInSkinMaskToApplyContrastEnhancement, float contrastEnhancementIntensity, float contrastEnhancementWhite, float contrastEnhancementBlack, float sharpeningFilterIntensity, float skinReductionWeight, float spatialSmoothingSigma, float maxDistanceFromSkinColors, float darkNoiseReductionWeight, float minDarkIntensity, float maxDarkIntensity, int enableBilateralFilterMethod, int enableNoiseDetectionMethod)
        {
            return dmJadeEnhance(width, height, inPixels, outPixels,
                    transferEnhancementIntensity, transferEnhancementSigma, transferEnhancementSensibility,
                    contrastEnhancementMode, thresholdOfZeroBinInSkinMaskToApplyContrastEnhancement,
                    contrastEnhancementIntensity, contrastEnhancementWhite, contrastEnhancementBlack,
                    sharpeningFilterIntensity,
                    skinReductionWeight, spatialSmoothingSigma, maxDistanceFromSkinColors,
                    darkNoiseReductionWeight, minDarkIntensity, maxDarkIntensity,
                    enableBilateralFilterMethod, enableNoiseDetectionMethod);
        }

        /// <summary>
        /// The first init called by DataMindService.Initialize, after ConfigureDirectory.
        /// </summary>
        public int JadeInit(string facedetector_path, string pathToDistancesVolume)
        {
            return dmJadeInit(facedetector_path, pathToDistancesVolume);
        }

        /// <summary>
        /// Returns nothing, because the native entry point is declared void.
        /// </summary>
        public void ParrotDispose()
        {
            dmParrotDispose();
        }

        /// <summary>
        /// DataMindService.Initialize calls this last, just before setting its initialized flag.
        /// </summary>
        public int ParrotInit()
        {
            return dmParrotInit();
        }

        public int ParrotSmooth(int width, int height, byte[] oriPixels, byte[] inPixels, byte[] outPixels, float alfa, int times)
        {
            return dmParrotSmooth(width, height, oriPixels, inPixels, outPixels, alfa, times);
        }

        /// <summary>
        /// The profile width and height are forwarded separately from the image's, since the two
        /// buffers can differ in size.
        /// </summary>
        public int ParrotTransfer(int width, int height, byte[] inPixels, byte[] outPixels, int profWidth, int profHeight, byte[] profilePixels, float intensity, int enhance, float whiteEnhanceIntensity, float blackEnhanceIntensity, int gradientLimit, float preciseness)
        {
            return dmParrotTransfer(width, height, inPixels, outPixels, profWidth, profHeight, profilePixels, intensity, enhance, whiteEnhanceIntensity, blackEnhanceIntensity, gradientLimit, preciseness);
        }

        /// <summary>
        /// Forwards the byte level and the rule colour unchanged.
        /// </summary>
        public int SquidAddShadowRule(byte level, int method, int reference, float r, float g, float b)
        {
            return dmSquidAddShadowRule(level, method, reference, r, g, b);
        }

        public int SquidApplyShadows(int width, int height, byte[] inPixels, byte[] outPixels)
        {
            return dmSquidApplyShadows(width, height, inPixels, outPixels);
        }

        /// <summary>
        /// Returns nothing, because the native entry point is declared void.
        /// </summary>
        public void SquidDispose()
        {
            dmSquidDispose();
        }

        /// <summary>
        /// The buffer passed in is already modified by any earlier effects in DataMindService's
        /// chain.
        /// </summary>
        public int SquidFilter(int width, int height, byte[] inPixels, byte[] outPixels, float border, float center, float ex)
        {
            return dmSquidFilter(width, height, inPixels, outPixels, border, center, ex);
        }

        /// <summary>
        /// Called once from DataMindService.Initialize and paired with SquidDispose in
        /// DataMindService.Dispose.
        /// </summary>
        public int SquidInit()
        {
            return dmSquidInit();
        }

        /// <summary>
        /// DataMindService calls this at the start of each Squid application so that earlier rules
        /// are cleared.
        /// </summary>
        public int SquidResetShadowRules()
        {
            return dmSquidResetShadowRules();
        }
    }
}
