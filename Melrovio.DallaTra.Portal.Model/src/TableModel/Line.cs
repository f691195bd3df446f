
/*
 * A line row with a code, a goal, a tag and a forecast tag.
 */
namespace Melrovio.DallaTra.Portal.Model.TableModel
{
    public class Line : Table
    {
        public string Code { get; set; }
        public double Goal { get; set; }
        public string Tag { get;  set; }
        public string Tag_Forecast { get; set; }
    }
}
