/*
 * Interface for an entity with a read-only server ID and type, and a settable attack target.
 */
using Assets.Engine.Enums;

internal interface IBasicEntity
{
    int ServerID
    {
        get;
    }

    CHARACTER_TYPE CharacterType
    {
        get;
    }

    int AttackTargetID
    {
        get;
        set;
    }

    CHARACTER_TYPE AttackTargetType
    {
        get;
        set;
    }
}
