/*
 * The text of a named custom string under one language template.
 */
namespace Core.Db.Models
{
    public class CustomStringValue
    {
        public long Id { get; set; }
        public long CustomStringNameId { get; set; }
        public CustomStringName CustomStringName { get; set; }
        public string Value { get; set; }
        public long LanguageTemplateId { get; set; }
    }
}
