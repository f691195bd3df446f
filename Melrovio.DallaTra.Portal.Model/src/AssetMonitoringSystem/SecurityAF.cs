/*
 * Holds the permission flags on an AF item: read, write, delete, read and write data, and admin,
 * plus the owner's name.
 */
namespace Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem
{
    public class SecurityAF
    {
        public bool CanRead { get; set; }
        public bool CanWrite { get; set; }
        public bool CanDelete { get; set; }
        public bool CanReadData { get; set; }
        public bool CanWriteData { get; set; }
        public bool HasAdmin { get; set; }
        public string OwnerName { get; set; }
    }
}
