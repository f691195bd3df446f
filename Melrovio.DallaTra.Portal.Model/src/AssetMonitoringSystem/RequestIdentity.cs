/*
 * Carries only the identity name sent with a request.
 */
namespace Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem
{
    public class RequestIdentity
    {
        public string Name { get; set; }
    }
}
