namespace Lanralin.Engine
{
    /// <summary>
    /// Controller buttons that bxButtonSprites has icons for.
    /// </summary>
    public enum bxButtons
    {
        A,
        B,
        X,
        Y,
        LT,
        RT,
        LB,
        RB
    }
}
