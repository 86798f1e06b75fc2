/*
 * The role names Database makes sure exist at every start.
 */
namespace Pelnevik.Domain.Users
{
    public static class UserRoleNames
    {
        public const string Administrators = "Administrators";
        public const string Members = "Members";
    }
}
