/*
 * Enumerations of the client library's models.
 */
namespace Garveno.Client.Models
{
    public enum ProgramComponentType
    {
        Desktop,
        Web,
        Service,
        Other,
    }

    public enum AccessSecurityLevel
    {
        Anonymous,
        Authorized,
        Forbidden,
    }

    public enum FileUpdatePrinciple
    {
        Default,
        IfNotExists,
        Ignore,
    }

    public enum ColumnOrderDirection
    {
        Ascending,
        Descending,
    }
}
