using Core.Db;
using Core.Db.Helpers;
using Core.Db.Models;
using Core.Db.Models.Enums;
using Core.Helpers.Tasks;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;

namespace Core.Helpers.Email
{
    /// <summary>
    /// Mails each assigned user who has an email address, but the one who acted, through the
    /// SmtpClient handed in (an SMTP host, or a pickup folder). A notification carries the task's
    /// message; a formatted one, the change log in the recipient's own date format.
    /// </summary>
    public class GeneralEmailService : IGeneralEmailService
    {
        private readonly Func<TrackerContext> _dbFactory;
        private readonly ITasksLogHelper _tasksLogHelper;
        private readonly SmtpClient _smtpClient;
        private readonly string _fromAddress;

        public GeneralEmailService(Func<TrackerContext> dbFactory, ITasksLogHelper tasksLogHelper, SmtpClient smtpClient, string fromAddress)
        {
            _dbFactory = dbFactory;
            _tasksLogHelper = tasksLogHelper;
            _smtpClient = smtpClient;
            _fromAddress = fromAddress;
        }

        public async Task SendTaskEmailNotifications(Tsk task, long userId, string postNoteContext, string postNoteAttachmentsContext, TskNotificationStatus status)
        {
            foreach (var recipient in GetRecipients(task, userId))
            {
                await Send(recipient, $"{status}: {GetSubject(task)}", task.Message, postNoteContext, postNoteAttachmentsContext);
            }
        }

        /// <summary>
        /// Renders the raw log for each recipient, so that its dates are in that user's format.
        /// </summary>
        public async Task SendTaskEmailFormattedNotifications(Tsk task, long userId, string log, string postNoteAttachmentsContext, EditedTaskBasicInfo oldTaskValues, EditedTaskBasicInfo newTaskValues, TskSource source)
        {
            foreach (var recipient in GetRecipients(task, userId))
            {
                var text = _tasksLogHelper.GetUserFormattedTaskLogMessage(recipient.Id, log, oldTaskValues, newTaskValues);
                await Send(recipient, GetSubject(task), text, postNoteAttachmentsContext);
            }
        }

        private List<User> GetRecipients(Tsk task, long userId)
        {
            var userIds = task.AssignedUsers.Select(u => u.User_Id).Where(id => id != userId).ToList();
            using var db = _dbFactory.Invoke();
            return db.Users.AsNoTracking().Where(u => userIds.Contains(u.Id) && u.Email != null && u.Email != "").ToList();
        }

        private static string GetSubject(Tsk task)
        {
            return $"Task {task.TaskNumber}: {task.Title}";
        }

        private async Task Send(User recipient, string subject, params string[] texts)
        {
            var body = string.Join(Environment.NewLine, texts.Where(t => !string.IsNullOrWhiteSpace(t)));
            using var message = new MailMessage(_fromAddress, recipient.Email, subject, body);
            await _smtpClient.SendMailAsync(message);
        }
    }
}
