namespace Lanralin.Engine
{
    /// <summary>
    /// The renderer the render manager is built as.
    /// </summary>
    public enum bxRendererType
    {
        deferred,
        forward,
        shape
    }
}
