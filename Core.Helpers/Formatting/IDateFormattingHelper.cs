
/*
 * Contract: set a user id, then ask for that user's date-time format.
 */
namespace Core.Helpers.Formatting
{
    public interface IDateFormattingHelper
    {
        void SetUserId(long userId);
        string GetDateTimeFormatString();
    }
}
