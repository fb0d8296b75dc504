/*
 * An organization's custom form; its Columns name the fields that task form data may use.
 */
using System.Collections.Generic;

namespace Core.Db.Models
{
    public class CustomForm
    {
        public long Id { get; set; }
        public long OrganizationId { get; set; }
        public ICollection<CustomFormsColumn> Columns { get; set; }
    }
}
