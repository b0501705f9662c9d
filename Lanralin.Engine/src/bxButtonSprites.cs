/*
 * Draws controller-button icons from one shared texture atlas, centred on a screen position and
 * scaled to a requested pixel size. The constructor loads the atlas through bxGame.content and
 * maps eight buttons to 512x512 cells. Both draw methods go through bxGame.spriteBatch, so a batch
 * must already be begun.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Lanralin.Engine
{
    public class bxButtonSprites
    {
        private Texture2D txButtons;
        /// <summary>
        /// Only these eight buttons have cells; drawing any other bxButtons value makes the
        /// dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private Dictionary<bxButtons, Rectangle> rectButtons;

        public bxButtonSprites()
        {
            txButtons = bxGame.content.Load<Texture2D>(@"textures\common\buttons_white");
            rectButtons = new Dictionary<bxButtons, Rectangle>();
            rectButtons.Add(bxButtons.A, new Rectangle(0, 0, 512, 512));
            rectButtons.Add(bxButtons.B, new Rectangle(512, 0, 512, 512));
            rectButtons.Add(bxButtons.X, new Rectangle(1024, 0, 512, 512));
            rectButtons.Add(bxButtons.Y, new Rectangle(1536, 0, 512, 512));

            rectButtons.Add(bxButtons.LT, new Rectangle(0, 1024, 512, 512));
            rectButtons.Add(bxButtons.RT, new Rectangle(512, 1024, 512, 512));
            rectButtons.Add(bxButtons.LB, new Rectangle(1024, 1024, 512, 512));
            rectButtons.Add(bxButtons.RB, new Rectangle(1536, 1024, 512, 512));
        }

        public void Draw(bxButtons button, Vector2 position, float size, Color tint)
        {
            // Cells are 512 pixels wide, so a size of 64 gives a scale of 0.125 and a 64-pixel
            // icon; the origin (256,256) keeps it centred on position.
            float scale = size / 512.0f;

            bxGame.spriteBatch.Draw(txButtons, position, rectButtons[button], tint, 0.0f, new Vector2(256.0f, 256.0f), scale, SpriteEffects.None, 0.0f);
        }

        public void DrawShadowed(bxButtons button, Vector2 position, float size, Color tint)
        {
            float scale = size / 512.0f;
            // The black copy, offset 2 pixels right and down, is submitted before the tinted one
            // so that, with call-order sorting, the tint covers it and only its edge shows.
            bxGame.spriteBatch.Draw(txButtons, position + new Vector2(2.0f, 2.0f), rectButtons[button], Color.Black, 0.0f, new Vector2(256.0f, 256.0f), scale, SpriteEffects.None, 0.0f);
            bxGame.spriteBatch.Draw(txButtons, position, rectButtons[button], tint, 0.0f, new Vector2(256.0f, 256.0f), scale, SpriteEffects.None, 0.0f);
        }
    }
}
