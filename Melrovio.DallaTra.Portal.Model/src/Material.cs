/*
 * Names a material as a plain Table row with no extra fields.
 */
namespace Melrovio.DallaTra.Portal.Model
{
    public class Material : Table
    {
    }
}
