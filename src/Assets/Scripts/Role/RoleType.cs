// The kinds of role on the dungeon map.
namespace Sydavo.Role
{
    public enum RoleType
    {
        Hero,
        Monster,
        Boss
    }
}
