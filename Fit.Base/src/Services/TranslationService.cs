/*
 * Resolves localized strings for the current language. A provider supplies the language's
 * dictionary, and custom values fill only the keys the provider lacks. A lookup can prefer an
 * inch-specific variant and formats arguments with SmartFormat. Get and SetLanguage both lock on
 * the instance, so a lookup never sees a half-switched language.
 */
using Fit.Base.Utils;

namespace Fit.Base.Services;

public class TranslationRequest
{
    public TranslationRequest(string key, object args = null)
    {
        this.Args = args;
        this.Key = key;
    }

    public object Args { get; }

    public string DefaultValue { get; set; } // Value is key if none is set

    public string Key { get; }

    /// <summary>
    /// A bare string becomes a request whose default is the key itself, so a missing translation
    /// shows the key. A request built with the constructor falls back to an empty string instead.
    /// </summary>
    public static implicit operator TranslationRequest(string str)
    {
        return new TranslationRequest(str)
        {
            DefaultValue = str
        };
    }
}

public class TranslationService
{
    private ITranslationServiceProvider provider;

    private Dictionary<string, string> customValues;

    private Dictionary<string, string> values;

    public TranslationService(ITranslationServiceProvider provider)
    {
        this.provider = provider;
        this.customValues = new();
        this.values = new();
    }

    public string CurrentLanguage { get; private set; }

    public bool Inches { get; set; }

    public string this[TranslationRequest request]
    {
        get
        {
            return Get(request);
        }
    }

    /// <summary>
    /// Kept apart and merged into the loaded dictionary on the next Get or SetLanguage. A custom
    /// value never replaces a key the provider already supplied.
    /// </summary>
    public void AddCustomValue(string key, string value)
    {
        customValues[key] = value;
    }

    public string Get(TranslationRequest request)
    {
        lock (this)
        {
            CopyCustomValues();

            // With Inches on, key "Page size" first looks up "Page_size+Inches"; if that is
            // absent, the plain key is tried.
            if (Inches
                && values.TryGetValue(request.Key.Replace(" ", "_") + "+Inches", out var inches))
            {
                return request.Args == null
                    ? inches
                    : SmartFormat.Smart.Format(inches, request.Args);
            }

            if (values.TryGetValue(request.Key, out var result))
            {
                return request.Args == null
                    ? result
                    : SmartFormat.Smart.Format(result, request.Args);
            }

            if (request.DefaultValue.HasContent())
            {
                return request.DefaultValue;
            }

            return string.Empty;
        }
    }

    public Task SetLanguage(string languageId)
    {
        lock (this)
        {
            CurrentLanguage = languageId;
            // Replaces the dictionary rather than merging, so custom values must be copied in
            // again straight after.
            values = provider.GetDictionary(languageId);
            CopyCustomValues();
        }

        // The work is synchronous; the returned task is already complete.
        return Task.CompletedTask;
    }

    private void CopyCustomValues()
    {
        foreach (var item in customValues)
        {
            if (!values.ContainsKey(item.Key))
            {
                values[item.Key] = item.Value;
            }
        }
    }
}
