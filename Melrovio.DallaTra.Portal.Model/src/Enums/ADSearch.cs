/*
 * Selects the field a search matches on: name, login or email.
 */
namespace Melrovio.DallaTra.Portal.Model.Enums
{
    public enum ADSearch
    {
        Name = 0,
        Login = 1,
        Email = 2
    }
}
