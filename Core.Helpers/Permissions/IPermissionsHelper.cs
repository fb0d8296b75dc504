/*
 * Contract for checking an organization access grant, optionally for one office.
 */
using Core.Db.Models;
using Core.Db.Models.Enums;

namespace Core.Helpers.Permissions
{
    public interface IPermissionsHelper
    {
        bool HasAccess<TACL, TModel>(ModelType modelType, AccessType accessType, long organizationId, long officeId, long userId, bool checkOffice) where TACL : ACLOrganizations;
    }
}
