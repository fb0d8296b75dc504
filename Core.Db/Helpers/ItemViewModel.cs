/*
 * An empty class, used as the element type of the unmapped Tsk.Items.
 */
namespace Core.Db.Helpers
{
    public class ItemViewModel
    {
    }
}
