/*
 * Runs the photo chooser, the camera key, tile pinning and the launchers through the shared host's
 * console, then checks what the app printed, the files it wrote and GamePage's statics. Images the
 * app saves are decoded back into textures with Decode and compared with the page's
 * CaptureRenderTarget by channel means, because JPEG output does not keep exact pixels. Work that
 * touches textures runs inside Invoke on the host's thread.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WindowsPhone;
using Xunit;

namespace C3dKaleidoscope.Tests
{
    /// <summary>The photo chooser, the launchers, saved pictures and pinned tiles.</summary>
    public class TaskTests
    {
        readonly TestHost host = TestHost.Shared;

        /// <summary>
        /// Copies a texture's pixels into one array of width x height, row by row.
        /// </summary>
        Color[] Pixels(Texture2D texture)
        {
            var colors = new Color[texture.Width * texture.Height];
            texture.GetData(colors);
            return colors;
        }

        Color[] Decode(Stream stream)
        {
            using var image = Texture2D.FromStream(host.GraphicsDevice, stream);
            return Pixels(image);
        }

        /// <summary>
        /// Averages one channel over all pixels, so a lossy image can be compared with what was
        /// drawn.
        /// </summary>
        static double Mean(Color[] colors, Func<Color, int> channel) => colors.Average(c => channel(c));

        [Fact]
        public void ChosenPhotoBecomesTheSourceAndTheAppGoesBackToTheGame()
        {
            // The photo is a 64x32 all-red PNG written to the temp folder.
            var path = Path.Combine(Path.GetTempPath(), "kaleidoscope-red.png");
            host.Invoke(() =>
            {
                using var photo = new Texture2D(host.GraphicsDevice, 64, 32);
                photo.SetData(Enumerable.Repeat(Color.Red, 64 * 32).ToArray());
                using var file = File.Create(path);
                photo.SaveAsPng(file, 64, 32);
                GamePage.curSource = GamePage.inputSource.image;
            });
            host.OnSettingsPage();
            // An empty line answers the chooser with no file: the app returns to the game and the
            // source stays image.
            host.Console("tap loadImage", "");
            Assert.IsType<GamePage>(host.Page);
            Assert.Equal(GamePage.inputSource.image, GamePage.curSource);

            host.OnSettingsPage();
            host.Console("tap loadImage", path);
            Assert.IsType<GamePage>(host.Page);
            Assert.Equal(GamePage.inputSource.loadedTexture, GamePage.curSource);
            // The 64x32 photo is loaded as a 256x256 texture, and its red reaches the screen.
            Assert.Equal((256, 256), (GamePage.loadedTexture.Width, GamePage.loadedTexture.Height));
            Assert.Contains(host.BackBuffer(), c => c == Color.Red);

            // Tombstoned while choosing: the page is made again, and, as in the new process, no GamePage has set the device.
            host.OnSettingsPage();
            host.Invoke(() => (GamePage.curSource, GamePage.graphicsDevice) = (GamePage.inputSource.image, null));
            PhoneHost.TombstoneWhileChoosing = true;
            host.Console("tap loadImage", path);
            PhoneHost.TombstoneWhileChoosing = false;
            Assert.IsType<GamePage>(host.Page);
            Assert.Equal(GamePage.inputSource.loadedTexture, GamePage.curSource);
            // From loadedTexture the source button moves on to image, which leaves the source at
            // image.
            host.Console("tap source");
        }

        [Fact]
        public void CameraKeySavesTheScopeAsAJpegAndSaysSoForTwoSeconds()
        {
            var game = host.OnGamePage();
            // The 'screen' line prints the text shown on the page, and the saved file's path is
            // taken from the 'Picture saved:' line.
            var printed = host.Console("camera", "screen");
            Assert.Contains("TextBlock textBlock \"Image saved\"", printed);
            var path = Regex.Match(printed, "Picture saved: (.*)").Groups[1].Value.Trim();
            var (saved, drawn) = host.Invoke(() =>
            {
                using var file = File.OpenRead(path);
                return (Decode(file), Pixels(game.CaptureRenderTarget));
            });
            // The saved JPEG is full screen, 480 x 800, and its red and blue means must lie within
            // 3 of the render target's.
            Assert.Equal(480 * 800, saved.Length);
            Assert.InRange(Mean(saved, c => c.R) - Mean(drawn, c => c.R), -3, 3);
            Assert.InRange(Mean(saved, c => c.B) - Mean(drawn, c => c.B), -3, 3);

            // After 2.2 s the message is hidden again.
            host.Wait(2200);
            Assert.Equal(Visibility.Collapsed, game.ImageSavedMessage.Visibility);
        }

        [Fact]
        public void PinMakesATileOfTheSelectedShapeThatStartsOnItAndUnpinDeletesIt()
        {
            var game = host.OnGamePage();
            host.Invoke(() => game.Setup3dShapes(GamePage.Mirror3DFaces));
            // With shapes set up but none chosen, the pin button (third on the bar) is disabled.
            Assert.False(((ApplicationBarIconButton)game.ApplicationBar.Buttons[2]).IsEnabled);

            // Arriving with ID=Cube, the same link the tile is given, selects the cube and offers
            // pin.
            host.Invoke(() => ((App)Application.Current).RootFrame.Navigate(new Uri("/GamePage.xaml?ID=Cube", UriKind.Relative)));
            var onCube = host.OnGamePage();
            var pin = (ApplicationBarIconButton)onCube.ApplicationBar.Buttons[2];
            // Calls the page's private CheckShapeIsUnpinned on the host thread.
            bool Unpinned(string shape) => host.Invoke(() => (bool)typeof(GamePage)
                .GetMethod("CheckShapeIsUnpinned", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(onCube, new object[] { shape }));
            Assert.Equal("Cube", ((PolyObject)TestHost.Field(typeof(GamePage), "tappedShape")).Shape.Name);
            Assert.Equal("/icons/appbar.pin.rest.png", pin.IconUri.OriginalString);

            var printed = host.Console("tap pin");
            Assert.Contains("Tile created: /GamePage.xaml?ID=Cube \"Cube\" isostore:/Shared/ShellContent/Tile_Cube.jpg", printed);
            Assert.Equal("/icons/appbar.unpin.rest.png", pin.IconUri.OriginalString);
            Assert.False(Unpinned("Cube"));
            Assert.True(Unpinned("Tetrahedron"));

            var (tile, drawn) = host.Invoke(() =>
            {
                using var store = IsolatedStorageFile.GetUserStoreForApplication();
                using var file = store.OpenFile("/Shared/ShellContent/Tile_Cube.jpg", FileMode.Open);
                return (Decode(file), Pixels(onCube.CaptureRenderTarget));
            });
            Assert.Equal(80 * 80, tile.Length);
            // The tile's top 60 rows are the render target sampled every 6th pixel from row 180:
            // tile pixel k = 85 (row 1, column 5) is compared with drawn row 186, column 30, and
            // the mean green difference must be at most 6.
            var sampled = Enumerable.Range(0, 60 * 80).Average(k => Math.Abs(tile[k].G - drawn[(k / 80 + 30) * 6 * 480 + k % 80 * 6].G));
            Assert.InRange(sampled, 0, 6);
            // The last 20 rows, from pixel 4800, hold a band whose mean green lies between 28 and
            // 36.
            Assert.InRange(Mean(tile[(60 * 80)..], c => c.G), 28, 36);

            // Tapping pin again unpins: the icon returns to pin and the cube counts as unpinned.
            host.Console("tap pin");
            Assert.Equal("/icons/appbar.pin.rest.png", pin.IconUri.OriginalString);
            Assert.True(Unpinned("Cube"));
            host.Console("back");
        }

        [Fact]
        public void ShareLaunchesTheLinkTheAppSet()
        {
            host.OnGamePage();
            // The share button prints the ShareLinkTask with its title, link and message.
            Assert.Contains("ShareLinkTask: Title=3D Kaleidoscope, LinkUri=http://windowsphone.com/s?appid=00000000-0000-0000-0000-000000000000, " +
                "Message=To see cool Kaleidoscopes, get the 3D Kaleidoscope app from the WP MarketPlace!!!", host.Console("tap share"));
        }

        [Fact]
        public void SettingsPageLaunchesInviteEmailAndReview()
        {
            host.OnSettingsPage();
            // Output lines are trimmed and blank ones dropped, so exactly the three launchers must
            // print, in the order they were tapped.
            var printed = host.Console("tap btnInvite", "tap Email", "tap RateApp").Split('\n').Select(l => l.Trim());
            Assert.Equal(new[] { "GameInviteTask:", "EmailComposeTask: To=support@kaleidoscope-app.example, Subject=3d Kaleidoscope", "MarketplaceReviewTask:" },
                printed.Where(l => l.Length > 0));
        }

        [Fact]
        public void CopyToBitmapSwapsRedAndBlueAndKeepsAlphaAndGreen()
        {
            var pixels = host.Invoke(() =>
            {
                using var texture = new Texture2D(host.GraphicsDevice, 2, 1);
                // The second pixel's alpha 0x80 comes through unchanged, and its colour is not
                // premultiplied by it.
                texture.SetData(new[] { new Color(0x11, 0x22, 0x33, 0xFF), new Color(0x01, 0x02, 0x03, 0x80) });
                return GamePage.ConvertTextureToWriteableBitmap(texture).Pixels;
            });
            // Color(0x11, 0x22, 0x33, 0xFF) becomes 0xFF112233: alpha in the top byte, then red,
            // green and blue, which is red and blue swapped from how Color packs them; unchecked
            // is needed because the values exceed int.MaxValue.
            Assert.Equal(new[] { unchecked((int)0xFF112233), unchecked((int)0x80010203) }, pixels);
        }
    }
}
