using Core.Db;
using Core.Db.Models;
using Core.Helpers.Translations;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Core.Helpers.AutoDispo
{
    public class AutoDispoHelper : IAutoDispoHelper
    {
        private readonly Func<TrackerContext> _dbFactory;
        private readonly ITranslationsHelperBase _translationsHelperBase;

        public AutoDispoHelper(Func<TrackerContext> dbFactory, ITranslationsHelperBase translationsHelperBase)
        {
            _dbFactory = dbFactory;
            _translationsHelperBase = translationsHelperBase;
        }

        public async Task<bool> IsAutoDispositionOn(long organizationId)
        {
            using var db = _dbFactory.Invoke();
            return await db.Organizations.Where(o => o.Id == organizationId).Select(o => o.IsAutoDispositionOn).SingleOrDefaultAsync();
        }

        /// <summary>
        /// Returns the translated errors of the case; none when it is valid. A review date in the
        /// past is not valid.
        /// </summary>
        public Task<List<string>> VerifyCase(Case caseToVerify, long organizationId, long languageTemplateId, bool isForReviewDate)
        {
            var errors = new List<string>();
            if (caseToVerify.ReviewDate < DateTimeOffset.UtcNow)
            {
                // The key stands in for a missing translation: an empty error would read as none.
                errors.Add(_translationsHelperBase.GetTranslationOrKey("AUTO_DISPO.ERROR.REVIEW_DATE_IN_PAST", languageTemplateId));
            }
            return Task.FromResult(errors);
        }
    }
}
