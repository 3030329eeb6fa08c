/*
 * Carries a name, user and password as three public string fields.
 */
namespace ObleNex.IQPhoenix
{
    public class Authentication
    {
        public string name;
        public string user;
        public string password;
    }
}
