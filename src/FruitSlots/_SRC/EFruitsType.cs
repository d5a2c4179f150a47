/*
 * Nine symbol kinds; their integer values follow declaration order, starting at zero.
 */
namespace FruitSlots._SRC
{
    public enum EFruitsType
    {
        Cherry,
        Lemon,
        Orange,
        Plum,
        Grape,
        Watermelon,
        Seven,
        LuckyBlue,
        LuckyPurple,
    }
}
