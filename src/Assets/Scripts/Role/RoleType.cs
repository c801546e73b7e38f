/*
 * Role kinds; RoleController picks one from RoleID.
 */
namespace Sydavo.Role
{
    public enum RoleType
    {
        Hero,
        Monster,
        Boss
    }
}
