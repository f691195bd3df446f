/*
 * Carries only the user name sent with a request.
 */
namespace Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem
{
    public class RequestUser
    {
        public string Name { get; set; }
    }
}
