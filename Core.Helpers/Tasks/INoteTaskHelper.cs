/*
 * Posts one free-text note, with author, office and date, onto several tasks at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Helpers.Tasks
{
    public interface INoteTaskHelper
    {
        Task PostNoteTask(long userId, long organizationId, IEnumerable<long> taskIds, string text, DateTimeOffset date, long officeId);
    }
}
