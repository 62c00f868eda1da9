/*
 * Declares a lookup that returns a string-to-string dictionary for a language identifier.
 */
namespace Fit.Base.Services;

public interface ITranslationServiceProvider
{
    Dictionary<string, string> GetDictionary(string languageId);
}
