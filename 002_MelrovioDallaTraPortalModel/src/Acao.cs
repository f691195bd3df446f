using System.ComponentModel.DataAnnotations;

namespace Melrovio.DallaTra.Portal.Model
{
    /// <summary>
    /// Adds no members of its own; everything comes from Table.
    /// </summary>
    public class Acao : Table
    {
        public Acao()
        {
        }
    }
}
