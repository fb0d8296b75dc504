/*
 * Finds a user allowed into an organization, using the caller's context.
 */
using Core.Db;
using Core.Db.Models;
using System.Threading.Tasks;

namespace Core.Helpers.Users
{
    public interface IUserHelper
    {
        Task<User> GetExternalUser(TrackerContext db, long userId, long organizationId);
    }
}
