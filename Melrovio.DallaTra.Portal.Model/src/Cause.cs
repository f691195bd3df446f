/*
 * Declares Cause as a Table subtype adding no members.
 */
namespace Melrovio.DallaTra.Portal.Model
{
    public class Cause : Table
    {
    }
}
