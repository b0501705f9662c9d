// Stand-in for a post-process pass of the render manager; the passes need HLSL effects that
// cannot be compiled on these machines.
namespace Lanralin.Engine
{
    public class bxPostProcess
    {
    }
}
