/*
 * Entry point that creates the game, runs its loop, and disposes of it once Run returns.
 */
using Microsoft.Xna.Framework;
using Lanralin.Engine;

namespace Lanralin.Game {
    static class Program {
        static void Main(string[] args) {
            using (bxGameExtension g = new bxGameExtension()) {
                g.Run();
            }
        }
    }
}
