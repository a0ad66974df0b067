/*
 * Holds the shared enums and delegates of the board game: bottle, piece, item, package, power-up,
 * super-item and tile kinds, eight-way directions, what caused a collection, and the callback
 * types used when a piece is collected or a plain action finishes.
 */
namespace Baklava
{
    public enum BottleType
    {
        SmallHorizontal,
        SmallVertical,
    }

    //what caused a collection
    public enum CollectionType
    {
        UserMove,
        SuperItem,
        SpecialItemCollect,
        PowerUp,
        ProductExplosion,
    }

    /// <summary>
    /// The eight real directions run clockwise from Left at 0 to BottomLeft at 7, so opposite
    /// directions differ by 4, as with Left 0 and Right 4. None at -1 lies outside that range.
    /// </summary>
    public enum Direction
    {
        None = -1,
        Left = 0,
        TopLeft = 1,
        Top = 2,
        TopRight = 3,
        Right = 4,
        BottomRight = 5,
        Bottom = 6,
        BottomLeft = 7,
    }

    /// <summary>
    /// The seven real items take the values 0 to 6, and None at -1 stays outside that range.
    /// </summary>
    public enum ItemType
    {
        None = -1,
        Coffee = 0,
        Tea = 1,
        Donut = 2,
        Popsicle = 3,
        Sandwich = 4,
        Tomato = 5,
        Lemon = 6,
    }

    public enum PackageType
    {
        None,
        WrapPackage,
        CoverPackage,
    }

    //called when a game item got collected
    public delegate void PieceCollected(GameItem gameItem);

    public enum PieceType
    {
        ItemPiece,
        ProductPiece,
        IcePiece,
        JellyPiece,
        CookiePiece,
        ToasterPiece,
        CupcakePiece,
        ToGoPiece,
        PizzaPiece,
    }

    public enum PowerUpType
    {
        None,
        Glove,
        Sponge,
        Spatula,
        Knife,
        Mixer,
    }

    public delegate void SimpleCallback();

    public enum SuperItemType
    {
        None,
        DiagonalPositiveSlope,
        DiagonalNegativeSlope,
        DiagonalFull,
        StraightHorizontal,
        StraightVertical,
        StraightFull,
        Full,
        ProductExplosion,
    }

    public enum TileType
    {
        TortillaTile,
    }
}
