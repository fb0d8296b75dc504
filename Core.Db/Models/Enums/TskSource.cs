/*
 * The source a task came from; ECMS is the only value defined.
 */
namespace Core.Db.Models.Enums
{
    public enum TskSource
    {
        ECMS
    }
}
