/*
 * Table subtype that adds only a TypeDetail string.
 */
namespace Melrovio.DallaTra.Portal.Model
{
    public class Discipline : Table
    {
        public string TypeDetail { get; set; }
    }
}
