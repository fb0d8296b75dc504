/*
 * An empty class, used as the element type of the unmapped Tsk.AssignedGroups.
 */
namespace Core.Db.Models
{
    public class TskGroup
    {
    }
}
