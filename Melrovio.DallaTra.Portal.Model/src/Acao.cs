/*
 * Entity type that adds nothing of its own to its Table base.
 */
using System.ComponentModel.DataAnnotations;
using Melrovio.DallaTra.Enum;

namespace Melrovio.DallaTra.Portal.Model
{
    public class Acao : Table
    {
        public Acao()
        {
        }
    }
}
