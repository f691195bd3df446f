/*
 * Names a maintenance responsible as a plain Table row with no extra fields.
 */
namespace Melrovio.DallaTra.Portal.Model.TableModel
{
    public class ResponsibleMaintenance : Table
    {
    }
}
