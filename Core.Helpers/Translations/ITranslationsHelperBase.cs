
/*
 * Looks up a string per language template, with empty or key fallback.
 */
namespace Core.Helpers.Translations
{
    public interface ITranslationsHelperBase
    {
        string GetTranslationOrEmpty(string key, long languageTemplateId);
        string GetTranslationOrKey(string key, long languageTemplateId);
    }
}
