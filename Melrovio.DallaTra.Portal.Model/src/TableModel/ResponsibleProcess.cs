/*
 * Names a process responsible as a plain Table row with no extra fields.
 */
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Portal.Model.TableModel
{
    public class ResponsibleProcess:Table
    {
    }
}
