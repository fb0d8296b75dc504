/*
 * One named field of a custom form, matched by exact name.
 */
namespace Core.Db.Models
{
    public class CustomFormsColumn
    {
        public long Id { get; set; }
        public long CustomFormId { get; set; }
        public string Name { get; set; }
    }
}
