/*
 * Kinds of model passed to permission checks; only Organization is defined.
 */
namespace Core.Db.Models.Enums
{
    public enum ModelType
    {
        Organization
    }
}
