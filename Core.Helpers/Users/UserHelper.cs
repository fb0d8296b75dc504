using Core.Db;
using Core.Db.Models;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;

namespace Core.Helpers.Users
{
    public class UserHelper : IUserHelper
    {
        /// <summary>
        /// A user of another organization may work in this one as a global admin, with an office
        /// permission here, or as one of its org admins; anyone else gives null.
        /// </summary>
        public Task<User> GetExternalUser(TrackerContext db, long userId, long organizationId)
        {
            return db.Users.SingleOrDefaultAsync(u => u.Id == userId && (u.IsAdmin || u.UserOfficePermissions.Any(uop => uop.Office.OrganizationId == organizationId) || u.OrgAdmins.Any(oa => oa.OrganizationId == organizationId)));
        }
    }
}
