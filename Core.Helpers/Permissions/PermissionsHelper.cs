using Core.Db;
using Core.Db.Models;
using Core.Db.Models.Enums;
using System;
using System.Linq;

namespace Core.Helpers.Permissions
{
    public class PermissionsHelper : IPermissionsHelper
    {
        private readonly Func<TrackerContext> _dbFactory;

        public PermissionsHelper(Func<TrackerContext> dbFactory)
        {
            _dbFactory = dbFactory;
        }

        /// <summary>
        /// True when the user holds an ACL row of the organization granting that access; with
        /// checkOffice the row must be for that office.
        /// </summary>
        public bool HasAccess<TACL, TModel>(ModelType modelType, AccessType accessType, long organizationId, long officeId, long userId, bool checkOffice) where TACL : ACLOrganizations
        {
            using var db = _dbFactory.Invoke();
            return db.Set<TACL>().Any(a => a.UserId == userId && a.OrganizationId == organizationId && a.AccessType == accessType && (!checkOffice || a.OfficeId == officeId));
        }
    }
}
