// Stand-in for the deferred renderer's spot light.
namespace Lanralin.Engine
{
    public class bxDeferredSpotLight : bxDeferredLight
    {
    }
}
