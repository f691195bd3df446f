/*
 * Carries an email's text with the user name, discipline and area it concerns.
 */
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Portal.Model.TableModel
{
    public class Email
    {
        public string UserName { get; set; }
        public string TextEmail { get; set; }
        public string Discipline { get; set; }
        public string Area { get; set; }
    }
}
