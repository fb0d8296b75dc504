/*
 * Contract for reading an organization's auto-disposition flag and for checking a case, which
 * returns its translated errors.
 */
using Core.Db.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Helpers.AutoDispo
{
    public interface IAutoDispoHelper
    {
        Task<bool> IsAutoDispositionOn(long organizationId);
        Task<List<string>> VerifyCase(Case caseToVerify, long organizationId, long languageTemplateId, bool isForReviewDate);
    }
}
