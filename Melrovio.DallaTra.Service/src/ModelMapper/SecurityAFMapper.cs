/*
 * Turns AF security data into SecurityAF, either copying the flags and owner of an AFSecurity or
 * evaluating AFSecurityRights for a given kind of security item.
 */
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using OSIsoft.AF;
using OSIsoft.AF.Data;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.PI;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public class SecurityAFMapper
    {
        public static SecurityAF AFSecurityToSecurityAF(AFSecurity aFSecurity)
        {
            // A null AFSecurity gives null rather than an empty SecurityAF, so callers must test
            // the result.
            if (aFSecurity != null)
                return new SecurityAF
                {
                    CanRead = aFSecurity.CanRead,
                    CanWrite = aFSecurity.CanWrite,
                    CanDelete = aFSecurity.CanDelete,
                    CanReadData = aFSecurity.CanReadData,
                    CanWriteData = aFSecurity.CanWriteData,
                    HasAdmin = aFSecurity.HasAdmin,
                    OwnerName = aFSecurity.OwnerName
                };
            else
                return null;
        }

        public static SecurityAF AFSecurityRightsToSecurityAF(AFSecurityRights rights, AFSecurityItem securityItem)
        {
            // OwnerName stays unset because only rights are given. For EventFrameTemplate items,
            // CanReadData and CanWriteData repeat the plain read and write rights; every other
            // item uses the data-specific rights.
            return new SecurityAF
            {
                CanRead = rights.CanRead(),
                CanWrite = rights.CanWrite(),
                CanDelete = rights.CanDelete(),
                CanReadData = securityItem == AFSecurityItem.EventFrameTemplate ? rights.CanRead() : rights.CanReadData(),
                CanWriteData = securityItem == AFSecurityItem.EventFrameTemplate ? rights.CanWrite() : rights.CanWriteData(),
                HasAdmin = rights.HasAdmin()
            };
        }
    }
}
