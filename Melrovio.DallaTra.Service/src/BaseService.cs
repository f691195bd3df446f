/*
 * Gives derived services access to the AF database and PI system, both taken from the shared
 * Connection.Instance.
 */
using Melrovio.DallaTra.Configuration.ConnectionAF;
using OSIsoft.AF;
namespace Melrovio.DallaTra.Service
{
    public abstract class BaseService
    {
        protected AFDatabase GetDatabaseAF()
        {
            return Connection.Instance.GetDatabaseAF();
        }

        protected PISystem GetPISystem()
        {
            return Connection.Instance.GetPISystem();
        }

    }
}
