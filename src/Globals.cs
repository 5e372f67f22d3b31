/*
 * Shared enums: controller kinds, item kinds, screen modes, and directions whose order up, down,
 * left, right also indexes sprite-sheet rows.
 */
namespace Bomberman
{
    public enum controllertype
    {
        user, guardian, virus, binome, scuzzy
    }

    public enum direction
    {
        up, down, left, right, all, none
    }

    
    public enum items
    {
        upBomb, upFire, upSpeed, downBomb, downFire, downSpeed
    }

    public enum mode
    {
        menu, menuin,
        game1p, game1in, game2p, game2in,
        end1pwin, end1plose, end2pwin, end2plose
    }
}
