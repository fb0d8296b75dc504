/*
 * Saves the same note on many tasks in one batch, through a fresh context from the factory.
 */
using Core.Db;
using Core.Db.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Helpers.Tasks
{
    public class NoteTaskHelper : INoteTaskHelper
    {
        private readonly Func<TrackerContext> _dbFactory;

        public NoteTaskHelper(Func<TrackerContext> dbFactory)
        {
            _dbFactory = dbFactory;
        }

        /// <summary>
        /// Stores one note with the same text, author, office and date on each task named.
        /// </summary>
        public async Task PostNoteTask(long userId, long organizationId, IEnumerable<long> taskIds, string text, DateTimeOffset date, long officeId)
        {
            // The context belongs to this call and is disposed when it ends, so the notes never
            // mix with a caller's pending changes.
            using var db = _dbFactory.Invoke();
            // taskIds is walked once; a repeated id gets a note for each occurrence, and an empty
            // sequence adds nothing.
            foreach (var taskId in taskIds)
            {
                db.NoteTasks.Add(new NoteTask
                {
                    TaskId = taskId,
                    UserId = userId,
                    OfficeId = officeId,
                    Date = date,
                    Text = text
                });
            }
            // All notes go in one save, which a relational provider wraps in one transaction, so
            // either every note is written or none is.
            await db.SaveChangesAsync();
        }
    }
}
