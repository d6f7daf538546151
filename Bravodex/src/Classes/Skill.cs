/*
 * Five skill levels from Novice to Master, numbered 0 through 4.
 */
namespace Bravodex.Classes
{
    public enum SkillEnum { Novice, Apprentice, Journeyman, Expert, Master }
}
