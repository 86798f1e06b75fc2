/*
 * A named role that users share; an inactive role is passed over by IsInUserRole.
 */
namespace Pelnevik.Domain.Users
{
    public class UserRole : BaseEntity
    {
        public string Name { get; set; }
        public bool Active { get; set; }
    }
}
