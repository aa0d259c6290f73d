/*
 * One folder or file of a version package. Items from the server are linked by Id and ParentId
 * (0 for the top level); items read from a local manifest nest folders through Items.
 */
namespace Garveno.Client.Models
{
    public class VersionPackageItem : IEntity, IEntity<int>
    {
        public int Id { get; set; }

        public int ParentId { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public bool IsFolder { get; set; }

        public string HashCode { get; set; }

        public FileUpdatePrinciple UpdatePrinciple { get; set; }

        public VersionPackageItem[] Items { get; set; }
    }
}
