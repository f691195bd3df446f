/*
 * Names a direct cause as a plain Table row with no extra fields.
 */
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Portal.Model.TableModel
{
    public class CauseDirect:Table
    {
    }
}
