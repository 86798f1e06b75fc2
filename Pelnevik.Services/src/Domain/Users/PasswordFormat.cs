/*
 * Password formats a User can record; only Clear exists.
 */
namespace Pelnevik.Domain.Users
{
    public enum PasswordFormat
    {
        Clear = 0
    }
}
