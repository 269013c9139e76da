/*
 * Checks the first frame after start-up: GamePage is the page, and of the 384,000 back-buffer
 * pixels more than 38,400 show the scope colour and more than 19,200 show something else.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace C3dKaleidoscope.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartedAppShowsGamePageDrawingTheScopeAndTheShapes()
        {
            var host = TestHost.Shared;
            Assert.IsType<GamePage>(host.Page);
            host.Invoke(() => GamePage.kaleidoscopeType = GamePage.KaleType.Kaleidoscope);

            var pixels = host.BackBuffer();
            var scope = new Color(64, 128, 192);
            Assert.True(pixels.Count(c => c == scope) > 480 * 800 / 10, "the scope shows the background's colour");
            Assert.True(pixels.Count(c => c != scope) > 480 * 800 / 20, "the shapes are drawn over it");
        }
    }
}
