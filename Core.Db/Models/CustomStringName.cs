/*
 * A named custom string, mapped to the CustomStringNames table.
 */
namespace Core.Db.Models
{
    public class CustomStringName
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
