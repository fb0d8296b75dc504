/*
 * An organization with its flags; the auto-disposition helper reads IsAutoDispositionOn.
 */
namespace Core.Db.Models
{
    public class Organization
    {
        public long Id { get; set; }
        public bool AddUserSupervisor { get; set; }
        public bool IsAutoDispositionOn { get; set; }
    }
}
