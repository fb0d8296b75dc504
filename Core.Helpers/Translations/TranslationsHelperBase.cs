/*
 * Resolves a translated string for one template, falling back to an empty string or to the key
 * itself when the template has none.
 */
using Core.Db;
using System;
using System.Linq;

namespace Core.Helpers.Translations
{
    /// <summary>
    /// Reads custom strings: the value that CustomStringValues holds for a name of
    /// CustomStringNames in one language template.
    /// </summary>
    public class TranslationsHelperBase : ITranslationsHelperBase
    {
        private readonly Func<TrackerContext> _dbFactory;

        public TranslationsHelperBase(Func<TrackerContext> dbFactory)
        {
            _dbFactory = dbFactory;
        }

        public string GetTranslationOrEmpty(string key, long languageTemplateId)
        {
            // A missing row and a null value both give "". For example, an unseeded template turns
            // a format key into an empty format.
            return GetTranslation(key, languageTemplateId) ?? string.Empty;
        }

        public string GetTranslationOrKey(string key, long languageTemplateId)
        {
            // Used where the key itself should show when the template lacks the string.
            return GetTranslation(key, languageTemplateId) ?? key;
        }

        private string GetTranslation(string key, long languageTemplateId)
        {
            // Each lookup opens its own context and runs one query. If several rows match, the
            // first one returned wins, in no set order.
            using var db = _dbFactory.Invoke();
            return db.CustomStringValues
                .Where(v => v.CustomStringName.Name == key && v.LanguageTemplateId == languageTemplateId)
                .Select(v => v.Value)
                .FirstOrDefault();
        }
    }
}
