/*
 * Resolves a date-time format string for one user. SetUserId stores the id, and each call to
 * GetDateTimeFormatString reads it again from a new context.
 */
using Core.Db;
using Core.Helpers.Tasks;
using System;
using System.Linq;

namespace Core.Helpers.Formatting
{
    /// <summary>
    /// Gives the date-time format of the user set last: that user's own, else TasksLogHelper.DateFormat.
    /// </summary>
    public class DateFormattingHelper : IDateFormattingHelper
    {
        private readonly Func<TrackerContext> _dbFactory;
        /// <summary>
        /// State shared between the two calls: set it first, or the lookup uses 0.
        /// </summary>
        private long _userId;

        public DateFormattingHelper(Func<TrackerContext> dbFactory)
        {
            _dbFactory = dbFactory;
        }

        public void SetUserId(long userId)
        {
            _userId = userId;
        }

        public string GetDateTimeFormatString()
        {
            using var db = _dbFactory.Invoke();
            // An unknown id gives null here, which falls back the same way an empty format does.
            var format = db.Users.Where(u => u.Id == _userId).Select(u => u.DateTimeFormat).SingleOrDefault();
            return string.IsNullOrEmpty(format) ? TasksLogHelper.DateFormat : format;
        }
    }
}
