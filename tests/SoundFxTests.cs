/*
 * Tests the started game's audio cues and shader effects. The cue tests play a cue at an emitter,
 * and they also scan the source tree for cue names passed as literals and look each one up in the
 * sound bank. Each effect test sets its effect's parameters and then calls DrawThrough.
 * DrawThrough draws a one-row texture through that effect into a render target of the same size
 * and reads the pixels back, so each test can check them against numbers worked out by hand.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Audio;
using Xunit;
using TheGame = SpaceGame.SpaceGame;

namespace SpaceGame.Tests
{
    /// <summary>
    /// Audio and effects of the started game: its Initialize has run AudioHandler.Initialize on the
    /// XACT files of Content/Audio, ContentHandler.Initialize and Graphics.Initialize.
    /// </summary>
    [Collection(StartedGameCollection.Name)]
    public class SoundFxTests
    {
        [Fact]
        public void ACuePlaysOnTheStartMenu()
        {
            Cue cue = AudioHandler.GetCue("LaserScanner");
            AudioHandler.PlayPositionalSoundFX(cue, new AudioEmitter());

            Assert.True(cue.IsPlaying);
        }

        [Fact]
        public void EveryCueThatTheCodeNamesIsInTheSoundBank()
        {
            // CallerFilePath fills in this file's path at compile time, so src is found next to
            // the tests folder whatever the working directory is.
            string src = Path.Combine(Path.GetDirectoryName(ThisFile()), "..", "src");
            // Group 1 captures only a string literal given as the first argument, so names passed
            // in variables or constants are not collected.
            Regex call = new Regex(@"\b(?:PlaySoundFX|PlayPositionalSoundFX|GetCue)\(\s*""([^""]+)""");
            string[] names = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
                .SelectMany(file => call.Matches(File.ReadAllText(file)).Select(m => m.Groups[1].Value))
                .Distinct().ToArray();

            // This fails the test if the scan finds nothing at all, since an empty list would let
            // the loop below pass without checking anything.
            Assert.Contains("FootstepSand", names);
            foreach (string name in names)
            {
                Assert.NotNull(AudioHandler.GetCue(name));
            }
        }

        [Fact]
        public void ColorMapsFromColorToToColor()
        {
            // As GrabLaser sets it: half-intensity white becomes three-quarter cyan.
            Effect effect = ContentHandler.GetEffect("FX/Color");
            effect.Parameters["FromColor"].SetValue(Color.White.ToVector4() * 0.5f);
            effect.Parameters["ToColor"].SetValue(Color.Cyan.ToVector4() * 0.75f);

            // The input 128/255 ≈ 0.5 matches FromColor, and ToColor's 0.75 × 255 ≈ 191 is the
            // expected output for each channel except red, which is 0 in cyan; the window allows
            // for rounding.
            Color result = DrawThrough(effect, new Color(128, 128, 128, 128))[0];

            Assert.Equal(0, result.R);
            Assert.InRange(result.G, 189, 193);
            Assert.InRange(result.B, 189, 193);
            Assert.InRange(result.A, 189, 193);
        }

        [Fact]
        public void BrightnessAndContrastDarkensAndFlattens()
        {
            // As GameState draws the background tiles: mid-grey and white move towards a darker grey.
            Effect effect = Graphics.BrightnessAndContrastFX;
            effect.Parameters["Brightness"].SetValue(-0.2f);
            effect.Parameters["Contrast"].SetValue(0.5f);

            // The expected ranges fit (c − 0.5)·Contrast + 0.5 + Brightness: grey 0.502 gives
            // 0.301 ≈ 77, and white 1.0 gives 0.55 ≈ 140.
            Color[] result = DrawThrough(effect, new Color(128, 128, 128), Color.White);

            Assert.InRange(result[0].R, 75, 79);
            Assert.InRange(result[1].R, 138, 142);
            Assert.Equal(255, result[1].A);
        }

        [Fact]
        public void GaussianBlurSumsTheWeightedTaps()
        {
            Effect effect = ContentHandler.GetEffect("GaussianBlur");
            int taps = effect.Parameters["SampleWeights"].Elements.Count;
            float[] weights = new float[taps];
            Vector2[] offsets = new Vector2[taps];
            // Half of the centre and half of the texel to the right, in a 4-texel row.
            weights[0] = 0.5f;
            weights[1] = 0.5f;
            // In a texture four texels wide, a u offset of 0.25 is exactly one texel. The
            // remaining taps keep their zero weights from array initialisation. Texel 1 is then
            // 0.5·black + 0.5·white ≈ 127, and texel 2 is 0.5·white + 0.5·black.
            offsets[1] = new Vector2(0.25f, 0);
            effect.Parameters["SampleWeights"].SetValue(weights);
            effect.Parameters["SampleOffsets"].SetValue(offsets);

            Color[] result = DrawThrough(effect, Color.Black, Color.Black, Color.White, Color.Black);

            Assert.Equal(0, result[0].R);
            Assert.InRange(result[1].R, 126, 129);
            Assert.InRange(result[2].R, 126, 129);
        }

        /// <summary>
        /// Draws a row of texels through the effect, with SpriteBatch as the game does, and reads
        /// back what lands in a render target of the same size.
        /// </summary>
        private static Color[] DrawThrough(Effect effect, params Color[] texels)
        {
            GraphicsDevice device = TheGame.GetGraphicsDevice();
            using (Texture2D texture = new Texture2D(device, texels.Length, 1))
            using (RenderTarget2D target = new RenderTarget2D(device, texels.Length, 1))
            using (SpriteBatch spriteBatch = new SpriteBatch(device))
            {
                texture.SetData(texels);
                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);
                // Opaque blending writes the effect's output as it is, without mixing it with the
                // cleared target. Point sampling keeps neighbouring texels from being interpolated
                // together.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp, null, null, effect);
                spriteBatch.Draw(texture, Vector2.Zero, Color.White);
                spriteBatch.End();
                // The target is unbound before its data is read, which also sends later drawing
                // back to the back buffer.
                device.SetRenderTarget(null);

                Color[] result = new Color[texels.Length];
                target.GetData(result);
                return result;
            }
        }

        private static string ThisFile([CallerFilePath] string path = "")
        {
            return path;
        }
    }
}
