/*
 * Drives the game and settings pages through the shared host's console: each test opens a page
 * with OnGamePage or OnSettingsPage, types taps, Back presses and slider moves, then reads page
 * controls, GamePage's static fields and private fields through reflection. GamePage keeps its
 * state in statics that last for the whole run, so tests that change the scope type, mirroring,
 * trial mode or the photo source set them back before they end. Tips come from
 * SettingsPage.Features in runs of three entries (name, label, details), so tip n starts at index
 * 3n.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using Microsoft.Devices;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace C3dKaleidoscope.Tests
{
    /// <summary>The Silverlight side: tips, the app bar, the hardware Back key and the settings page.</summary>
    public class PageTests
    {
        /// <summary>
        /// Every test class takes the same host; steps that touch pages, controls or statics run on
        /// the host's thread through Invoke.
        /// </summary>
        readonly TestHost host = TestHost.Shared;

        static string[] Tips => SettingsPage.Features;

        [Fact]
        public void TipComesFiveSecondsAfterArrivingNextShowsTheFollowingShowMoreIsSavedBackClosesIt()
        {
            host.OnGamePage();
            host.Invoke(() =>
            {
                GamePage.ShowMoreTips = true;
                // tipCurIndex is the index of the next tip to show: with 0 the timed tip is
                // Tips[0], and Next then moves on by three entries to Tips[3].
                TestHost.SetField(typeof(GamePage), "tipCurIndex", 0);
            });
            // Leaving for settings and coming back arrives on the page again, which starts the
            // wait for the tip; OnGamePage had pushed tipNextTime to MaxValue.
            host.Console("tap settings", "back");
            var page = (GamePage)host.Page;
            // After 4 s the tip is still hidden, and after 5.5 s in all it is shown, which
            // brackets the five-second delay.
            host.Wait(4000);
            Assert.Equal(Visibility.Collapsed, page.tipControl.Visibility);
            host.Wait(1500);
            Assert.Equal(Visibility.Visible, page.tipControl.Visibility);
            Assert.Equal(Tips[0], page.tipControl.tipName.Text);

            host.Console("tap tipNextHint");
            Assert.Equal(Tips[3], page.tipControl.tipName.Text);

            // Show more toggles the setting and saves it at once: the first tap stores false, the
            // second stores true.
            host.Console("tap tipShowMore");
            Assert.False((bool)IsolatedStorageSettings.ApplicationSettings["ShowMoreTips"]);
            host.Console("tap tipShowMore");
            Assert.True((bool)IsolatedStorageSettings.ApplicationSettings["ShowMoreTips"]);

            // Back with a tip open only closes it: the same page stays, and no further tip is
            // scheduled.
            host.Console("back");
            Assert.Same(page, host.Page);
            Assert.Equal(Visibility.Collapsed, page.tipControl.Visibility);
            Assert.Equal(DateTime.MaxValue, TestHost.Field(page, "tipNextTime"));
        }

        [Fact]
        public void TipsWrapAndOnlyAGestureLabelIsPrefixed()
        {
            var page = host.OnGamePage();
            host.Invoke(() =>
            {
                // Starting at the last tip (Length - 3), Next shows that tip, whose details are
                // its third entry alone; two more Next presses wrap through Tips[0] to Tips[3].
                TestHost.SetField(typeof(GamePage), "tipCurIndex", Tips.Length - 3);
                page.tipControl.Visibility = Visibility.Visible;
            });
            host.Console("tap tipNextHint");
            Assert.Equal(Tips[^1], page.tipControl.tipDetails.Text);
            host.Console("tap tipNextHint", "tap tipNextHint");
            Assert.Equal(Tips[3], page.tipControl.tipName.Text);
            // A tip whose label is a gesture gets the prefix before that label, then a period, a
            // blank line and its details.
            Assert.Equal("控制: " + Tips[4] + ".\n\n" + Tips[5], page.tipControl.tipDetails.Text);
        }

        [Fact]
        public void BackClosesAShownTipElseLeavesTheAppFromTheFirstPage()
        {
            var page = host.OnGamePage();
            int closings = 0;
            // The Closing handler counts how often the app service reports closing; host.Quits
            // counts the host's Quit calls, which end nothing in this host.
            host.Invoke(() => PhoneApplicationService.Current.Closing += (s, e) => closings++);
            var quits = host.Quits;
            host.Invoke(() => page.tipControl.Visibility = Visibility.Visible);
            host.Console("back");
            // With a tip shown, Back neither quits nor raises Closing.
            Assert.Equal((quits, 0), (host.Quits, closings));
            Assert.Equal(Visibility.Collapsed, page.tipControl.Visibility);

            // With nothing open on the first page, Back raises Closing once and quits once.
            host.Console("back");
            Assert.Equal((quits + 1, 1), (host.Quits, closings));
        }

        [Fact]
        public void SourceButtonCyclesImageCamerasAndLoadedPhotoAndItsIconFollows()
        {
            var page = host.OnGamePage();
            // Presses the source button and returns the new source together with the icon of the
            // app bar's first button.
            string Tap()
            {
                host.Console("tap source");
                return GamePage.curSource + " " + page.ApplicationBar.Buttons.OfType<ApplicationBarIconButton>().First().IconUri;
            }
            host.Invoke(() =>
            {
                GamePage.curSource = GamePage.inputSource.image;
                // A 1x1 texture is enough to count as a loaded photo, which adds loadedTexture to
                // the cycle after the two cameras.
                GamePage.loadedTexture = new Texture2D(host.GraphicsDevice, 1, 1);
            });
            Assert.Equal("backCamera /icons/appbar.back.rest.png", Tap());
            // PhotoCamera.Open is read while the back camera is the source; after the full cycle
            // and a trip to settings it must read the same.
            var cameras = PhotoCamera.Open;
            Assert.Equal("frontCamera /icons/appbar.front.rest.png", Tap());
            Assert.Equal("loadedTexture /icons/appbar.landscape.rest.png", Tap());
            Assert.Equal("image /icons/appbar.landscape.rest.png", Tap());
            // Without a loaded photo the cycle skips it: back camera, front camera, then image
            // again.
            host.Invoke(() => GamePage.loadedTexture = null);
            Tap();
            Tap();
            Assert.Equal("image /icons/appbar.landscape.rest.png", Tap());
            host.Console("tap settings", "back");
            Assert.Equal(cameras, PhotoCamera.Open);
        }

        [Fact]
        public void AdIsShownOnlyInTrial()
        {
            var page = host.OnGamePage();
            Assert.Equal(Visibility.Visible, page.adControl1.Visibility);
            try
            {
                // Guide is static and shared by the whole run, so trial mode is set back in
                // finally even if the assert fails; the page checks it again when it is arrived
                // at.
                host.Invoke(() => Guide.IsTrialMode = false);
                host.Console("tap settings", "back");
                Assert.Equal(Visibility.Collapsed, page.adControl1.Visibility);
            }
            finally
            {
                host.Invoke(() => Guide.IsTrialMode = true);
            }
        }

        [Fact]
        public void SettingsShowTheGameStateAndBackReturnsToTheDrawingGame()
        {
            var game = host.OnGamePage();
            host.Invoke(() =>
            {
                GamePage.kaleidoscopeType = GamePage.KaleType.Teleidoscope;
                GamePage.zoomFactor = 3;
                GamePage.ShowMoreTips = true;
            });
            var settings = host.OnSettingsPage();
            Assert.Equal(GamePage.Mirror3DFaces, settings.mirrored.IsChecked);
            // Only the radio button of the current scope type is checked.
            Assert.Equal(new bool?[] { false, false, true }, new[] { settings.radNoBackground, settings.radKaleidoscope, settings.radTeleidoscope }.Select(r => r.IsChecked));
            Assert.Equal(3, settings.ZoomLevel.Value);
            Assert.True(settings.showMoreTips.IsChecked);
            var tips = settings.featureList.Children.Cast<FeatureItemControl>().ToList();
            // Each feature gets one item, sixteen in all, and every item starts collapsed.
            Assert.Equal(16, tips.Count);
            Assert.All(tips, t => Assert.Equal(Visibility.Collapsed, t.itemDetail.Visibility));

            host.Console("back");
            Assert.Same(game, host.Page);
            // The colour (64, 128, 192) is the one StartTests takes for the scope's background, so
            // finding it shows the game drew again after Back.
            Assert.Contains(host.BackBuffer(), c => c == new Color(64, 128, 192));
            // Sets the kaleidoscope back for later tests; the trip to settings makes the page
            // apply it.
            host.Invoke(() => GamePage.kaleidoscopeType = GamePage.KaleType.Kaleidoscope);
            host.Console("tap settings", "back");
        }

        [Fact]
        public void TappingATipTitleOpensItAndClosesTheOpenOne()
        {
            var settings = host.OnSettingsPage();
            // Items are tapped by their title text, name then ':' and label; opening the second
            // closes the first, so only Tips[17], the details of the item at 15, stays open.
            host.Console("tap " + Tips[3] + ": " + Tips[4], "tap " + Tips[15] + ": " + Tips[16]);
            var open = settings.featureList.Children.Cast<FeatureItemControl>().Where(t => t.itemDetail.Visibility == Visibility.Visible);
            Assert.Equal(new[] { Tips[17] }, open.Select(t => t.itemDetail.Text));
        }

        [Fact]
        public void UncheckedMirrorRebuildsTheShapesOnReturn()
        {
            host.Invoke(() => GamePage.ChangeMirror3DFaces(true));
            host.OnSettingsPage();
            // Unticking the box takes effect on Back, when GamePage rebuilds every shape
            // uncentred.
            host.Console("tap mirrored", "back");
            var shapes = (PolyObject[])TestHost.Field(typeof(GamePage), "shapes");
            Assert.All(shapes, s => Assert.False(s.Shape.isCentered));
            // Mirroring is turned back on for the tests that follow.
            host.Invoke(() => GamePage.ChangeMirror3DFaces(true));
        }

        [Fact]
        public void ChosenScopeTypeIsShownOnReturn()
        {
            host.Invoke(() => GamePage.kaleidoscopeType = GamePage.KaleType.Kaleidoscope);
            var game = host.OnGamePage();
            host.OnSettingsPage();
            host.Console("tap radTeleidoscope", "back");
            Assert.Equal(GamePage.KaleType.Teleidoscope, GamePage.kaleidoscopeType);
            // The vertex array read here must have the size the teleidoscope build gives; the
            // kaleidoscope is chosen again afterwards.
            Assert.Equal(64, ((Array)TestHost.Field(game, "vertices")).Length);
            host.OnSettingsPage();
            host.Console("tap radKaleidoscope", "back");
        }

        [Fact]
        public void ZoomSliderMovesTheEyeOnReturn()
        {
            var game = host.OnGamePage();
            host.Invoke(() => GamePage.zoomFactor = 4);
            host.OnSettingsPage();
            host.Console("slide ZoomLevel 2", "back");
            Assert.Equal(2, GamePage.zoomFactor);
            // The view's Z translation is minus the zoom factor: slider 2 gives zoomFactor 2 and Z
            // = -2, compared to three decimal places.
            Assert.Equal(-2, ((BasicEffect)TestHost.Field(game, "basicEffect")).View.Translation.Z, 3);
        }

        [Fact]
        public void SettingsPageDoesNotWriteBackWhileItLoads()
        {
            host.OnGamePage();
            host.Invoke(() =>
            {
                GamePage.zoomFactor = 4.5f;
                GamePage.ChangeMirror3DFaces(true);
            });
            var shapes = TestHost.Field(typeof(GamePage), "shapes");
            var settings = host.OnSettingsPage();
            // The slider shows 4 for a factor of 4.5, yet the factor stays 4.5 and the shapes
            // array is the same object, so filling in the controls while the page loads writes
            // nothing back and rebuilds nothing.
            Assert.Equal(4, settings.ZoomLevel.Value);
            Assert.Equal(4.5f, GamePage.zoomFactor);
            Assert.Same(shapes, TestHost.Field(typeof(GamePage), "shapes"));
        }

        [Fact]
        public void UncheckedShowMoreTipsIsSavedAndNoTipComesAfterARestart()
        {
            host.Invoke(() => GamePage.ShowMoreTips = true);
            host.OnSettingsPage();
            host.Console("tap showMoreTips");
            // Nulling the static settings field drops the cached settings before a new GamePage is
            // made, so the values the page reads come from what was saved.
            host.Invoke(() => TestHost.SetField(typeof(IsolatedStorageSettings), "applicationSettings", null));
            host.Invoke(() => ((App)Application.Current).RootFrame.Navigate(new Uri("/GamePage.xaml", UriKind.Relative)));
            var restarted = (GamePage)host.Page;
            Assert.False(GamePage.ShowMoreTips);
            // The new page reads the saved false and schedules no tip.
            Assert.Equal(DateTime.MaxValue, TestHost.Field(restarted, "tipNextTime"));
            // Two Backs leave the new GamePage and then the settings page, returning to the first
            // GamePage.
            host.Console("back", "back");
        }
    }
}
