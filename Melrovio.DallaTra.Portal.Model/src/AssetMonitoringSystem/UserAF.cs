/*
 * Describes a signed-in user: the user's display and account names, the menus the user can reach,
 * an admin flag and group names. Both lists stay null until they are set.
 */
using System.Collections.Generic;

namespace Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem
{
    public class UserAF 
    {
        public string Name { get; set; }
        public string AccountName { get; set; }
        public List<MenuAF> Menus { get; set; }
        public bool HasAdmin { get; set; }

        public List<string> Groups { get; set; }
    }
}
