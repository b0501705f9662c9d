// Stand-in for the bloom pass's settings: the seven presets the game picks from, with no tuning
// of their own since the stand-in pass draws nothing.
namespace Lanralin.Engine
{
    public class bxPostProcessBloomSettings
    {
        public static bxPostProcessBloomSettings[] PresetSettings =
        {
            new bxPostProcessBloomSettings(),
            new bxPostProcessBloomSettings(),
            new bxPostProcessBloomSettings(),
            new bxPostProcessBloomSettings(),
            new bxPostProcessBloomSettings(),
            new bxPostProcessBloomSettings(),
            new bxPostProcessBloomSettings()
        };
    }
}
