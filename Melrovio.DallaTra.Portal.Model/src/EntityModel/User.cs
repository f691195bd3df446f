/*
 * Holds a user's name, password, email and login.
 */
namespace Melrovio.DallaTra.Portal.Model.EntityModel
{
    public class User
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string Login { get; set; }
    }
}
