// Stand-in for the bloom pass: it keeps the settings the game picks and draws nothing.
namespace Lanralin.Engine
{
    public class bxPostProcessBloom : bxPostProcess
    {
        public bxPostProcessBloomSettings Settings;
    }
}
