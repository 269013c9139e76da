/*
 * Runs an animated kaleidoscope on a phone page by sampling a triangle of one source texture and
 * mirroring it across a background mesh, with six polyhedra orbiting in front. A GameTimer calls
 * OnUpdate and then OnDraw: OnUpdate reads gestures, drifts the sample point `center`, rewrites
 * the texture coordinates of the mesh and of every shape, and moves the shapes; OnDraw copies the
 * camera viewfinder into a render target, draws the mesh and shapes through DrawScope, and lays
 * the page's controls on top. OnNavigatedTo must run first, because it builds the effect, the
 * camera target, the mesh and the shapes before starting the timer; OnNavigatedFrom stops it.
 * Source, zoom, selection and the shape array are static, so SetImage and ChangeMirror3DFaces can
 * change them from outside the page and the next navigation here picks the change up. Screenshots
 * and pinned tiles reuse DrawScope through CaptureCurrentScreen, and settings are kept in isolated
 * storage.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Devices;
using Microsoft.Phone.Tasks;
using System.IO.IsolatedStorage;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace C3dKaleidoscope
{
    public partial class GamePage : PhoneApplicationPage
    {
        /// <summary>
        /// Camera distance along +Z for the view matrix. Pinch gestures keep it between 1 and 5,
        /// and because it is static a later page instance starts its view at the last zoom.
        /// </summary>
        public static float zoomFactor = 4;

        /// <summary>
        /// While true, and while no finger is pressed or moving, OnUpdate adds `vel` to `center`
        /// each update. A single tap that misses the selected shape flips it.
        /// </summary>
        public static bool animating = true;
        public static bool showFrame = true;

        /// <summary>
        /// The selected polyhedron, or null when none is selected. While it is null, SelectShape
        /// gives every shape half scale and OrbitAllShapes places all of them on the ring.
        /// </summary>
        static PolyObject tappedShape = null;

        /// <summary>
        /// Earliest time OnUpdate may add random jitter to ballRotVel. SelectShape sets it half a
        /// second ahead, and after each jitter it moves five seconds ahead.
        /// </summary>
        public static DateTime rotChangeTimer = DateTime.Now;

        /// <summary>
        /// CreateNewScope builds a mesh only for Kaleidoscope and Teleidoscope, and DrawScope draws
        /// no background mesh for NoBackground. A double tap that hits no shape moves NoBackground
        /// to Teleidoscope, Teleidoscope to Kaleidoscope, and Kaleidoscope back to NoBackground.
        /// </summary>
        public enum KaleType
        {
            NoBackground,
            Kaleidoscope,
            Teleidoscope
        };

        /// <summary>
        /// useNext is a request passed to ShowCamera meaning "advance to the following source";
        /// ShowCamera replaces it with one of the other values before storing anything in
        /// curSource.
        /// </summary>
        public enum inputSource
        {
            backCamera,
            frontCamera,
            useNext,
            image,
            loadedTexture
        }
        /// <summary>
        /// Static so that SetImage can switch it to loadedTexture before the page is shown;
        /// OnNavigatedTo then passes it to ShowCamera.
        /// </summary>
        public static inputSource curSource = inputSource.image;

        // ContentManager loads the managed content
        ContentManager contentManager;
        // SpriteBatch provides batching of 2D drawables
        private SpriteBatch spriteBatch;
        // GameTimer provides the options to update and draw at a maximum framerate
        private GameTimer gameTimer;

        // RenderTarget to hold screen draw
        public RenderTarget2D CaptureRenderTarget;

        // massive static accesses, just because I wasn't smart enough to figure
        // out how to share variables with other classes otherwise
        public static Texture2D loadedTexture;
        /// <summary>
        /// Set in the constructor and set again in SetImage, which may run before any page has been
        /// constructed.
        /// </summary>
        public static GraphicsDevice graphicsDevice;
        /// <summary>
        /// Recreated on every OnNavigatedTo. Its Texture is the current source, and its View and
        /// Projection are handed to each shape's Draw, so zoom changes reach the shapes too.
        /// </summary>
        BasicEffect basicEffect;

        /// <summary>
        /// The background mesh. The Kaleidoscope layout is drawn as a plain triangle list from
        /// `vertices` alone; the Teleidoscope grid is drawn through `indices`.
        /// </summary>
        VertexPositionColorTexture[] vertices;
        short[] indices;

        /// <summary>
        /// The PhotoCamera feeding viewFinder; it is disposed before any replacement is created.
        /// </summary>
        PhotoCamera cameraInput;

        /// <summary>
        /// Renders the cameraView element into a 256 by 256 texture, which OnDraw then copies into
        /// cameraRenderTarget.
        /// </summary>
        UIElementRenderer slCameraRenderer;
        /// <summary>
        /// Renders the VisibleControls overlay so OnDraw can draw it over the 3D scene.
        /// </summary>
        UIElementRenderer visibleControlRenderer;
        /// <summary>
        /// 256 by 256, matching slCameraRenderer. ShowCamera binds it as the effect texture for
        /// either camera source.
        /// </summary>
        RenderTarget2D cameraRenderTarget;

        /// <summary>
        /// Spin velocity of the selected shape; X and Y feed sphereRollingMatrix. Z is not used for
        /// rotation, but SelectShape sets it to 0.001 so the vector is non-zero and OnUpdate's
        /// random jitter can start.
        /// </summary>
        static Vector3 ballRotVel = Vector3.Zero;

        // which one is currently being displayed
        public static KaleType kaleidoscopeType;

        /// <summary>
        /// Mirror addressing reflects texture coordinates outside 0..1, so `center` can roam from
        /// -1.2 to 1.2 and the sampled triangle still lands on reflected copies of the image.
        /// </summary>
        SamplerState linearMirror;

        /// <summary>
        /// Drift of `center` per update in texture units. OnUpdate reverses an axis at the bounds,
        /// and a no-hit double tap restores this starting value.
        /// </summary>
        Vector2 vel = new Vector2(0.001f, 0.003f);
        /// <summary>
        /// Texture-space corner of the sampled triangle; SetupTextureCoords builds the three
        /// corners from it.
        /// </summary>
        Vector2 center = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Set by the mesh builders: the wedge count for the Kaleidoscope layout, and both the row
        /// and column count for the Teleidoscope grid. SetupTextureCoords uses it as the grid size.
        /// </summary>
        short numSides = 9;
        /// <summary>
        /// Read as (minX, minY, maxY, maxX): OnUpdate tests center.X against X and W, and center.Y
        /// against Y and Z. Here both ranges are -1.2 to 1.2.
        /// </summary>
        Vector4 bounds = new Vector4(-1.2f, -1.2f, 1.2f, 1.2f);

        /// <summary>
        /// Scale of the sampled triangle when a camera is the source; vertical drags change it, and
        /// ShowCamera resets it to 1 when leaving a camera.
        /// </summary>
        float cameraScaleFactor = 1.0f;
        /// <summary>
        /// Horizontal drags adjust this for camera sources; OnUpdate clamps it to ±0.5 and adds it
        /// to center.Y.
        /// </summary>
        float cameraPanFactor;

        /// <summary>
        /// Hit-test result for the current drag: null until the first FreeDrag sample tests the
        /// selected shape, then true or false until DragComplete sets it back to null.
        /// </summary>
        bool? draggingShape = null;

        float sphereFacingDirection = 0.0f;
        /// <summary>
        /// Accumulates the selected shape's rolling rotation; each update multiplies in the
        /// rotations from ballRotVel.X and ballRotVel.Y.
        /// </summary>
        Matrix sphereRollingMatrix = Matrix.Identity;

        /// <summary>
        /// Static so it survives new page instances; ChangeMirror3DFaces sets it to null and the
        /// next OnNavigatedTo rebuilds it.
        /// </summary>
        static PolyObject[] shapes = null;

        Vector3 curAngle;

        public static bool Mirror3DFaces = true;

        /// <summary>
        /// Index into SettingsPage.Features, which ShowNextTip reads as consecutive triples, so it
        /// moves in steps of three.
        /// </summary>
        static int tipCurIndex = 0;

        /// <summary>
        /// Null until a stored value is loaded or OnNavigatedTo defaults it to true;
        /// tipShowMore_Click stores it.
        /// </summary>
        public static bool? ShowMoreTips = null;
        Random r = new Random();

        /// <summary>
        /// Static guard so the tip control is set up and defaulted only once.
        /// </summary>
        public static bool TipControlInitialized = false;

        Vector2 backPos = new Vector2(220, 400);
        /// <summary>
        /// When the next automatic tip appears. DateTime.MaxValue means none is scheduled, which is
        /// the state after the back key closes a tip.
        /// </summary>
        DateTime tipNextTime = DateTime.MaxValue;
        /// <summary>
        /// Seconds to wait after navigation before the first automatic tip.
        /// </summary>
        int tipWaitTime = 5;

        public GamePage()
        {
            InitializeComponent();

            // Get the content manager from the application
            contentManager = (Application.Current as App).Content;

            // Fetched once and kept in the static field that SetImage and the draw code share.
            graphicsDevice = SharedGraphicsDeviceManager.Current.GraphicsDevice;

            // Linear filtering with mirrored wrap on all three axes; see linearMirror.
            linearMirror = new SamplerState() { 
                AddressU = TextureAddressMode.Mirror, 
                AddressV = TextureAddressMode.Mirror, 
                AddressW = TextureAddressMode.Mirror, 
                Filter = TextureFilter.Linear 
            };
            // Set here for the first draw; DrawScope sets it again each frame because it switches
            // to LinearClamp before drawing the shapes.
            graphicsDevice.SamplerStates[0] = linearMirror;

            kaleidoscopeType = KaleType.Kaleidoscope;

            // Create a timer for the game
            gameTimer = new GameTimer();
            // A tick is 100 ns, so 333,333 ticks is about 33.3 ms per update.
            gameTimer.UpdateInterval = TimeSpan.FromTicks(333333); // target 30fps
            gameTimer.Update += OnUpdate;
            gameTimer.Draw += OnDraw;

            // The UIElementRenderers need real element sizes, and those are only known after
            // layout, so they are created and resized here.
            LayoutUpdated += GamePage_LayoutUpdated;

            // With user idle detection disabled, the phone does not lock for lack of input while
            // the animation runs.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;

            for (int i = 0; i < SettingsPage.Features.Length; i++)
            {
                SettingsPage.Features[i] = SettingsPage.Features[i].Replace("\n", "\n");
            }

            // Returns null when nothing has been stored yet; OnNavigatedTo then defaults it to
            // true.
            ShowMoreTips = LoadSettingBool("ShowMoreTips", null);
        }

        void GamePage_LayoutUpdated(object sender, EventArgs e)
        {
            // Returns only when both sizes are non-positive.
            if (ActualWidth <= 0 && ActualHeight <= 0) return;

            // Rebuilding is skipped while the camera renderer's texture already matches
            // cameraView's current size.
            int slBackgroundWidth = (int)cameraView.ActualWidth;
            int slBackgroundHeight = (int)cameraView.ActualHeight;
            if (slCameraRenderer != null && 
                slCameraRenderer.Texture != null &&
                slCameraRenderer.Texture.Width == slBackgroundWidth &&
                slCameraRenderer.Texture.Height == slBackgroundHeight) 
            {
                return;
            }

            if (slCameraRenderer != null) slCameraRenderer.Dispose();
            // The camera renderer is fixed at 256 by 256 to match cameraRenderTarget, whatever
            // size the element has on the page.
            slBackgroundWidth = slBackgroundHeight = 256;
            slCameraRenderer = new UIElementRenderer(cameraView, slBackgroundWidth, slBackgroundHeight);
            slBackgroundWidth = (int)VisibleControls.ActualWidth;
            slBackgroundHeight = (int)VisibleControls.ActualHeight;
            if (visibleControlRenderer != null) visibleControlRenderer.Dispose();
            // The overlay renderer takes VisibleControls' actual size; OnDraw draws it at (0, 0)
            // over the scene.
            visibleControlRenderer = new UIElementRenderer(VisibleControls, slBackgroundWidth, slBackgroundHeight);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Only the gesture types HandleInputs reacts to are enabled.
            TouchPanel.EnabledGestures = GestureType.Tap | GestureType.DoubleTap | GestureType.Hold | 
                GestureType.FreeDrag | GestureType.Pinch | GestureType.DragComplete;

            // Sharing mode lets XNA draw on this page; OnNavigatedFrom turns it off again.
            graphicsDevice.SetSharingMode(true);

            // Each graphics object is disposed before it is replaced, because this method runs on
            // every navigation to the page.
            if (spriteBatch != null) spriteBatch.Dispose();
            spriteBatch = new SpriteBatch(SharedGraphicsDeviceManager.Current.GraphicsDevice);

            if (basicEffect != null) basicEffect.Dispose();
            // The view is rebuilt from zoomFactor so a zoom set earlier carries over, and the
            // projection uses the viewport's aspect ratio. The Background texture is the starting
            // point; ShowCamera may replace it below.
            basicEffect = new BasicEffect(graphicsDevice)
            {
                VertexColorEnabled = true,
                TextureEnabled = true,
                Texture = contentManager.Load<Texture2D>("Background"),
                World = Matrix.Identity,
                View = Matrix.CreateLookAt(new Vector3(0, 0, zoomFactor), Vector3.Zero, Vector3.Up),
                Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, graphicsDevice.Viewport.AspectRatio, 0.1f, 500.0f)
            };

            if (cameraRenderTarget != null) cameraRenderTarget.Dispose();
            cameraRenderTarget = new RenderTarget2D(
                graphicsDevice,
                256, 256,
                false,
                SurfaceFormat.Color, DepthFormat.Depth24Stencil8
            );

            // With the image source, the back camera is still created and attached to viewFinder
            // here, because ShowCamera's image case only sets the texture.
            if (curSource == inputSource.image)
            {
                if (cameraInput != null) cameraInput.Dispose();
                cameraInput = new PhotoCamera(CameraType.Primary);
                viewFinder.SetSource(cameraInput);
            }

            // Re-applies the stored source, not useNext, so the texture matches any change
            // SetImage made while the page was away.
            ShowCamera(curSource);

            // The mesh is rebuilt on every visit. The shapes are built only when the array is
            // null: on first use or after ChangeMirror3DFaces.
            CreateNewScope();
            if (shapes == null)
            {
                Setup3dShapes(Mirror3DFaces);
            }

            // potentially select a shape, if it was pinned
            if (NavigationContext.QueryString.ContainsKey("ID"))
            {
                foreach (var sh in shapes)
                {
                    if (sh.Shape.Name == NavigationContext.QueryString["ID"])
                    {
                        SelectShape(sh);
                        break;
                    }
                }
            }

            // The ad control is visible only in trial mode.
            adControl1.Visibility = Guide.IsTrialMode ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            Guide.IsScreenSaverEnabled = true;

            // The shutter key also saves a screenshot; OnNavigatedFrom unsubscribes so handlers do
            // not pile up over repeated visits.
            CameraButtons.ShutterKeyPressed += captureButton_Click;


            // On first setup, tips default to on when no stored value exists, and the click
            // handlers are attached once.
            if (!TipControlInitialized)
            {
                TipControlInitialized = true;
                if (!ShowMoreTips.HasValue)
                {
                    ShowMoreTips = true;
                }
                tipControl.tipNextHint.Click += tipNextHint_Click;
                tipControl.tipShowMore.Click += tipShowMore_Click;
                tipControl.tipShowMore.IsChecked = ShowMoreTips;
                tipControl.Visibility = Visibility.Collapsed;
            }
            // A tip is scheduled tipWaitTime seconds after arrival only when tips are enabled.
            if(ShowMoreTips == true)
            {
                tipNextTime = DateTime.Now.AddSeconds(tipWaitTime);
            }
            tipControl.tipShowMore.IsChecked = ShowMoreTips == true;

            // Started last, after the effect, target, mesh and shapes exist, because OnUpdate and
            // OnDraw use all of them.
            gameTimer.Start();

            base.OnNavigatedTo(e);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // While a tip is showing, Back closes it and cancels the pending tip instead of
            // leaving the page.
            if (tipControl.Visibility == Visibility.Visible)
            {
                tipNextTime = DateTime.MaxValue;
                tipControl.Visibility = Visibility.Collapsed;
                e.Cancel = true;
            }
            base.OnBackKeyPress(e);
        }

        void tipShowMore_Click(object sender, RoutedEventArgs e)
        {
            // An unset (null) checkbox state counts as false, so only true or false is ever
            // stored.
            ShowMoreTips = tipControl.tipShowMore.IsChecked == true;
            SaveSetting("ShowMoreTips", ShowMoreTips);
        }

        void tipNextHint_Click(object sender, RoutedEventArgs e)
        {
            ShowNextTip();
        }

        private void CreateNewScope()
        {
            // NoBackground builds nothing and leaves the previous arrays in place; DrawScope skips
            // the mesh for that type.
            switch(kaleidoscopeType)
            {
                case KaleType.Kaleidoscope:
                    CreateCenteredKaleidoscope(6);
                    break;
                case KaleType.Teleidoscope:
                    CreateTeleidoscopeScope(8);
                    break;
            }
        }

        /// <summary>
        /// Builds a numItems by numItems triangular lattice. Points in a row are dx = cos 60° = 0.5
        /// apart, rows are |dy|/2 ≈ 0.433 apart (the height of an equilateral triangle with side
        /// 0.5), and odd rows are shifted right by half a step. For 8 items: 64 points, even rows
        /// spanning x -2 to 1.5 (odd rows -1.75 to 1.75), y from 1.5 down to about -1.53.
        /// </summary>
        private void CreateTeleidoscopeScope(short numItems)
        {
            numSides = numItems;

            float dx = (float)(Math.Cos(Math.PI / 3));
            float dy = (float)(-Math.Sin(Math.PI / 3));
            float y = 1.5f;

            int k = 0;
            vertices = new VertexPositionColorTexture[numItems * numItems];
            bool evenRow;
            for (int i = 0; i < numItems; i++)
            {
                // An even row starts without the half-step offset.
                evenRow = i / 2 * 2 == i;
                float x = evenRow ? 0 : (dx / 2);
                x -= 2f;
                for (int j = 0; j < numItems; j++)
                {
                    vertices[k] = new VertexPositionColorTexture(
                        new Vector3(x, y, 0),
                        Color.White,
                        Vector2.Zero
                    );
                    k++;
                    x += dx;
                }
                y += (dy / 2);
            }

            short l = 0;
            // Each interior row contributes n-1 triangles pointing down to the next row and n-1
            // pointing up to the previous one, so there are 2(n-1)² triangles and 6(n-1)² indices;
            // for n = 8, that is 98 triangles and 294 indices.
            indices = new short[(numItems - 1) * (numItems - 1) * 6];
            for (short i = 0; i < numItems; i++)
            {
                for (short j = 0; j < numItems - 1; j++)
                {
                    evenRow = (i / 2) * 2 == i;
                    short m = (short)(i * numItems + j);
                    if (i < numItems - 1)
                    {
                        indices[l++] = m;
                        indices[l++] = (short)(m + 1);
                        // Because of the half-step offset, the point in the next row that lies
                        // between columns j and j+1 is column j below an even row and column j+1
                        // below an odd row.
                        indices[l++] = (short)(m + numItems + (evenRow ? 0 : 1));
                    }

                    if (i > 0)
                    {
                        indices[l++] = m;
                        indices[l++] = (short)(m + 1);
                        // Same rule going to the previous row, which has the opposite parity.
                        indices[l++] = (short)(m - numItems + (evenRow ? 0 : 1));
                    }
                }
            }
        }

        /// <summary>
        /// Builds cnt wedges of 8 triangles each as a plain triangle list, so cnt * 24 vertices;
        /// for cnt = 6 that is 144 vertices and 48 triangles. In each wedge, v1 and v2 are unit
        /// vectors on its edges, v3 is the midpoint of the chord between them, and v4 = v1 + v2
        /// lies beyond the chord at length 2·cos(segmentAngle/2), about 1.73 for 60° wedges.
        /// </summary>
        private void CreateCenteredKaleidoscope(short cnt)
        {
            numSides = cnt;
            vertices = new VertexPositionColorTexture[cnt * 8 * 3];

            int curIndex = 0;

            // Angles are in radians. Each segment spans segmentAngle = 2π / cnt and is centred on
            // angle, which starts at π / 6 and advances by segmentAngle at the end of every pass.
            double angle = MathHelper.Pi / 6;
            double segmentAngle = MathHelper.TwoPi / cnt;

            for (int i = 0; i < cnt; i++)
            {
                // The wedge apex at the origin.
                Vector3 v = Vector3.Zero;
                // we need to create 8 triangles for each segment
                // in order to wrap them automatically

                Vector3 v1 = CalcVect(0, 0, (angle + segmentAngle / 2));
                Vector3 v2 = CalcVect(0, 0, (angle - segmentAngle / 2));
                Vector3 v3 = (v1 + v2) / 2;
                Vector3 v4 = v1 + v2;

                // front part
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v,
                    Color.White,
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v1,
                    Color.White, 
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v3,
                    Color.White,
                    Vector2.Zero);

                vertices[curIndex++] = new VertexPositionColorTexture(
                    v2,
                    Color.White,
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v,
                    Color.White,
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v3,
                    Color.White,
                    Vector2.Zero);

                vertices[curIndex++] = new VertexPositionColorTexture(
                    v4,
                    Color.White,
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v1,
                    Color.White,
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v3,
                    Color.White,
                    Vector2.Zero);

                vertices[curIndex++] = new VertexPositionColorTexture(
                    v2,
                    Color.White,
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v4,
                    Color.White,
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v3,
                    Color.White,
                    Vector2.Zero);

                // back part
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v4,
                    Color.White,
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v1 * 2,
                    Color.White,
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v1 * 1.5f,
                    Color.White,
                    Vector2.Zero);

                vertices[curIndex++] = new VertexPositionColorTexture(
                    v1,
                    Color.White,
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v4,
                    Color.White,
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v1 * 1.5f,
                    Color.White,
                    Vector2.Zero);

                vertices[curIndex++] = new VertexPositionColorTexture(
                    v4,
                    Color.White, 
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v2 * 2, 
                    Color.White,
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v2 * 1.5f, 
                    Color.White,
                    Vector2.Zero);

                vertices[curIndex++] = new VertexPositionColorTexture(
                    v2,
                    Color.White,
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v4,
                    Color.White,
                    Vector2.Zero);
                vertices[curIndex++] = new VertexPositionColorTexture(
                    v2 * 1.5f,
                    Color.White,
                    Vector2.Zero);

                angle += segmentAngle;
            }
        }

        /// <summary>
        /// Update the texture coordinates of our triangle arrays to show the
        /// parts of the input texture that will be mirrored onto our final triangles.
        /// </summary>
        /// <param name="numItems">number of slices to divide up a circle into</param>
        private void SetupTextureCoords(short numItems, float scale)
        {
            // helper variable
            float tx = (float)Math.Cos(Math.PI / 3) * scale;
            float ty = (float)-Math.Sin(Math.PI / 3) * scale;

            // u,v coordinates
            Vector2[] uv = new Vector2[3];

            int k = 0;

            uv[0] = new Vector2(center.X, center.Y);
            uv[1] = new Vector2(center.X+tx, center.Y);
            uv[2] = new Vector2(center.X + tx / 2, center.Y + ty / 2);

            // The Teleidoscope and Kaleidoscope cases walk the vertex layouts built by
            // CreateTeleidoscopeScope and CreateCenteredKaleidoscope, so kaleidoscopeType and the
            // current arrays must come from the same CreateNewScope call.
            switch (kaleidoscopeType)
            {
                case KaleType.Teleidoscope:
                    for (int i = 0; i < numItems; i++)
                    {
                        // Each row cycles through the three corners, with odd rows starting at
                        // corner 2. Row j takes j mod 3 on even rows and (j+2) mod 3 on odd rows,
                        // so every lattice triangle gets each corner once and neighbouring
                        // triangles mirror the sample.
                        bool evenRow = i / 2 * 2 == i;
                        short l = (short)(evenRow ? 0 : 2);
                        for (int j = 0; j < numItems; j++)
                        {
                            vertices[k].TextureCoordinate = uv[l++];
                            if (l > 2)
                            {
                                l = 0;
                            }
                            k++;
                        }
                    }
                    break;
                case KaleType.Kaleidoscope:
                    uv[0] = new Vector2(center.X, center.Y);
                    uv[1] = new Vector2(center.X + tx, center.Y);
                    // The third corner becomes the midpoint between corner 1 and the triangle's
                    // apex; with scale 1.5 that is center + (0.5625, -0.325).
                    uv[2] = (uv[1] + uv[2])/2;

                    k = 0;

                    // Six vertices per pass, listed as (0,1,2) then (1,0,2), so the second
                    // triangle of each pair is the mirror of the first; for 144 vertices that is
                    // 24 passes.
                    for (int i = 0; i < vertices.Length/6; i++)
                    {
                        vertices[k++].TextureCoordinate = uv[0];
                        vertices[k++].TextureCoordinate = uv[1];
                        vertices[k++].TextureCoordinate = uv[2];

                        vertices[k++].TextureCoordinate = uv[1];
                        vertices[k++].TextureCoordinate = uv[0];
                        vertices[k++].TextureCoordinate = uv[2];
                    }
                    break;
                
            }

            // The shapes receive the same sample triangle, so shapes must already be built;
            // OnNavigatedTo makes sure of that before the timer starts.
            foreach (var shape in shapes)
            {
                shape.Shape.UpdateVerts(uv, center, tx, ty);
            }
        }

        private static Vector3 CalcVect(int x, int y, double angle)
        {
            // With x and y at 0, as every caller passes, this is the unit vector at the given
            // angle in the XY plane.
            return new Vector3(
                (float)(x + Math.Cos(angle)),
                (float)(y + Math.Sin(angle)),
                0
            );
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // The timer stops first so no update or draw runs after sharing mode is switched off.
            gameTimer.Stop();
            CameraButtons.ShutterKeyPressed -= captureButton_Click;
            graphicsDevice.SetSharingMode(false);
            base.OnNavigatedFrom(e);
        }


        /// <summary>
        /// select a shape and create animations to make it show up
        /// </summary>
        /// <param name="poly">shape that should become active, or null to unselect</param>
        private void SelectShape(PolyObject poly)
        {
            tappedShape = poly;
            // The tiny Z component makes the velocity non-zero, which lets OnUpdate's random
            // jitter begin half a second later.
            ballRotVel = new Vector3(0, 0, 0.001f);
            rotChangeTimer = DateTime.Now.AddSeconds(0.5);
            // The pin button depends on the new selection, so it is refreshed here.
            SetPinIcon();
            // Target scales: 0.5 for all when nothing is selected, otherwise 1 for the chosen
            // shape and 0.01 for the rest. Shapes that shrink below 0.02 stop being drawn in
            // DrawScope.
            foreach (var shape in shapes)
            {
                if (tappedShape == null)
                {
                    shape.TargetScale = 0.5f;
                }
                else if (shape == tappedShape)
                {
                    shape.TargetScale = 1;
                } else
                {
                    shape.TargetScale = 0.01f;
                }
            }
        }

        private void ShowNextTip()
        {
            // Features is read as triples of name, controls text and details. When the controls
            // entry is empty, the details appear without the fixed controls prefix.
            tipControl.tipName.Text = SettingsPage.Features[tipCurIndex];
            if(SettingsPage.Features[tipCurIndex + 1].Length > 0)
            {
                tipControl.tipDetails.Text = "控制: " + SettingsPage.Features[tipCurIndex + 1] + ".\n\n" + SettingsPage.Features[tipCurIndex + 2];
            } else
            {
                tipControl.tipDetails.Text = SettingsPage.Features[tipCurIndex + 2];
            }
            tipControl.Visibility = Visibility.Visible;
            // Moves to the next triple and wraps to the first one after the last.
            tipCurIndex += 3;
            if (tipCurIndex >= SettingsPage.Features.Length)
            {
                tipCurIndex = 0;
            } 
        }

        /// <summary>
        /// Allows the page to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        private void OnUpdate(object sender, GameTimerEventArgs e)
        {
            bool isCameraSource = curSource == inputSource.backCamera || curSource == inputSource.frontCamera;

            // While a tip is visible, queued gestures are read and discarded, so taps made on the
            // tip are not handled once it closes.
            if (tipControl.Visibility == Visibility.Visible)
            {
                while (TouchPanel.IsGestureAvailable)
                {
                    TouchPanel.ReadGesture();
                }
            } else if(DateTime.Now > tipNextTime)
            {
                ShowNextTip();
            } else 
            {
                HandleInputs(isCameraSource);
            }

            // Every five seconds, each axis of a non-zero spin gets a random change in [-0.025,
            // 0.025).
            if (tappedShape != null && DateTime.Now > rotChangeTimer)
            {
                if(ballRotVel != Vector3.Zero)
                {
                    ballRotVel.X += (float)(r.NextDouble() - 0.5) * 0.05f;
                    ballRotVel.Y += (float)(r.NextDouble() - 0.5) * 0.05f;
                    ballRotVel.Z += (float)(r.NextDouble() - 0.5) * 0.05f;
                }
                rotChangeTimer = DateTime.Now.AddSeconds(5.0);
            }

            TouchCollection tc = TouchPanel.GetState();
            // The drift pauses while any finger is down or moving, so manual drags are not fought
            // by the animation.
            if (!tc.Any(t => t.State == TouchLocationState.Pressed || t.State == TouchLocationState.Moved) && animating)
            {
                center += vel;
            }

            // Past a bound, the axis velocity reverses and the clamp below pulls the point back
            // inside. For example, center.X = 1.2005 with vel.X = 0.001 flips vel.X to -0.001 and
            // clamps center.X to 1.2.
            if (center.X > bounds.W || center.X < bounds.X)
            {
                vel.X = -vel.X;
            }
            if (center.Y > bounds.Z || center.Y < bounds.Y)
            {
                vel.Y = -vel.Y;
            }
            center.X = MathHelper.Clamp(center.X, bounds.X, bounds.W);
            center.Y = MathHelper.Clamp(center.Y, bounds.Y, bounds.Z);
            
            // For camera sources, the sample is pinned to the middle column, with Y = 0.5 + pan in
            // 0..1, so drift and bounds have no visible effect.
            if(isCameraSource)
            {
                cameraPanFactor = MathHelper.Clamp(cameraPanFactor, -0.5f, 0.5f);
                center.Y = 0.5f + cameraPanFactor;
                center.X = 0.5f;
            }

            // Texture coordinates are rebuilt every update because `center` and the scale can
            // change every update.
            SetupTextureCoords(numSides, isCameraSource ? cameraScaleFactor : 1.5f);

            curAngle.X += 0.01f;
            curAngle.Y += 0.007f;

            // Damping by 1% per update applies only above 0.02, so a slow spin continues. For
            // example, a length of 0.1 drops to 0.099 after one update.
            if(ballRotVel.Length() > 0.02f)
            {
                ballRotVel *= 0.99f;
            }

            // With sphereFacingDirection at 0, Right is the X axis and Up is the Y axis:
            // ballRotVel.Y rolls the shape about X and ballRotVel.X rolls it about Y.
            Matrix cameraRotation = Matrix.CreateRotationY(sphereFacingDirection);
            sphereRollingMatrix *= 
                Matrix.CreateFromAxisAngle(cameraRotation.Right, ballRotVel.Y) *
                Matrix.CreateFromAxisAngle(cameraRotation.Up, ballRotVel.X);

            // Called last, so shapes use this update's scale targets and rolling matrix.
            OrbitAllShapes(e);
        }

        private void HandleInputs(bool isCameraSource)
        {
            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample gs = TouchPanel.ReadGesture();
                switch (gs.GestureType)
                {
                    // check for a "pinch" gesture which will update the
                    // zoom
                    case GestureType.Pinch:
                        // Subtracting each touch's delta gives the previous positions. Spreading
                        // the fingers from 100 to 120 pixels gives (100 - 120) × 0.01 = -0.2,
                        // which moves the camera closer.
                        Vector2 p1Last = gs.Position - gs.Delta;
                        Vector2 p2Last = gs.Position2 - gs.Delta2;

                        float oldD = Vector2.Distance(p1Last, p2Last);
                        float newD = Vector2.Distance(gs.Position, gs.Position2);
                        float changeF = (oldD - newD) * 0.01f;

                        zoomFactor += changeF;
                        zoomFactor = MathHelper.Clamp(zoomFactor, 1f, 5f);
                        basicEffect.View = Matrix.CreateLookAt(new Vector3(0, 0, zoomFactor), Vector3.Zero, Vector3.Up);
                        break;

                    case GestureType.DragComplete:
                        draggingShape = null;
                        break;

                    case GestureType.FreeDrag:
                        // Only the first FreeDrag sample after DragComplete runs the hit test; the
                        // rest of the drag reuses that result.
                        if (tappedShape != null && draggingShape == null)
                        {
                            draggingShape = tappedShape.CheckSelected(basicEffect, gs.Position);
                        }
                        if (draggingShape == true)
                        {
                            // The shape turns by 0.01 per pixel and also gains spin, so it keeps
                            // rolling after release.
                            tappedShape.Angle.X += gs.Delta.Y * 0.01f;
                            tappedShape.Angle.Y += gs.Delta.X * 0.01f;

                            ballRotVel.X += gs.Delta.X * 0.0007f;
                            ballRotVel.Y += gs.Delta.Y * 0.0007f;
                        }
                        else if (isCameraSource)
                        {
                            // Vertical drags change the sample scale and horizontal drags pan,
                            // both of which OnUpdate applies for cameras.
                            cameraScaleFactor += gs.Delta.Y * 0.01f;
                            cameraPanFactor += gs.Delta.X * 0.001f;
                        }
                        else
                        {
                            // The sample moves against the finger at 0.001 texture units per
                            // pixel.
                            center += new Vector2(-gs.Delta.X, -gs.Delta.Y) * 0.001f;
                        }
                        break;

                    case GestureType.Hold:
                        // The position goes on to FindIntersectingVert only when the hold lands on
                        // the selected shape.
                        if (tappedShape != null)
                        {
                            var isSelected = tappedShape.CheckSelected(basicEffect, gs.Position);
                            if (isSelected)
                            {
                                tappedShape.FindIntersectingVert(basicEffect, gs.Position);
                            }
                        }
                        
                        break;

                    case GestureType.Tap:
                        if (tappedShape != null)
                        {
                            var isSelected = tappedShape.CheckSelected(basicEffect, gs.Position);
                            if (isSelected)
                            {
                                tappedShape.FindIntersectingVert(basicEffect, gs.Position);
                                ballRotVel = Vector3.Zero;

                            }
                            else
                            {
                                animating = !animating;
                            }
                        } else
                        {
                            animating = !animating;
                        }

                        break;

                    case GestureType.DoubleTap:
                        bool didHit = false;
                        // The loop does not stop at a hit, so each shape hit, in array order, runs
                        // the selection again against the tappedShape left by the previous hit. A
                        // hit on the selected shape clears the selection.
                        foreach (var shape in shapes)
                        {
                            if (shape.CheckSelected(basicEffect, gs.Position))
                            {
                                tappedShape = shape == tappedShape ? null : shape;
                                SelectShape(tappedShape);
                                draggingShape = null;
                                didHit = true;
                            }
                        }

                        // A double tap on empty space restarts the drift at its starting velocity
                        // and switches to the next background type.
                        if (!didHit)
                        {
                            vel = new Vector2(0.001f, 0.003f);
                            animating = true;
                            switch (kaleidoscopeType)
                            {
                                case KaleType.NoBackground:
                                    kaleidoscopeType = KaleType.Teleidoscope;
                                    break;
                                case KaleType.Teleidoscope:
                                    kaleidoscopeType = KaleType.Kaleidoscope;
                                    break;
                                case KaleType.Kaleidoscope:
                                    kaleidoscopeType = KaleType.NoBackground;
                                    break;
                            }
                            CreateNewScope();
                        }
                        break;
                }
            }
        }

        private void OrbitAllShapes(GameTimerEventArgs e)
        {
            // All shapes spin about the same normalized tilted axis at one radian per second of
            // total game time.
            var axis = new Vector3(-0.5f, 1f, -0.5f);
            axis.Normalize();
            Matrix rot = Matrix.CreateFromQuaternion(
                Quaternion.CreateFromAxisAngle(axis, (float)e.TotalTime.TotalSeconds)
            );

            // The spinning shape is then moved one unit out along X and rotated about Z to its
            // slot on the ring.
            Matrix posShift = Matrix.CreateTranslation(1, 0, 0);

            int shapeCnt = shapes.Length;
            // The selected shape leaves the ring, so the remaining shapes share the circle. For
            // example, 5 shapes are spaced 72° apart, and the ring turns a third of a radian per
            // second.
            if (tappedShape != null) shapeCnt--;
            int i = 0;
            float positionPhase = (float)(e.TotalTime.TotalSeconds / 3);
            foreach (PolyObject shape in shapes)
            {
                if (shape == tappedShape && tappedShape != null)
                {
                    // The selected shape stays at the origin, turned only by the accumulated
                    // rolling matrix.
                    shape.Shape.World = Matrix.CreateScale(shape.Scale) * sphereRollingMatrix;
                }
                else
                {
                    Matrix cycleMove = Matrix.CreateRotationZ(i * MathHelper.TwoPi / shapeCnt + positionPhase);
                    shape.Shape.World = Matrix.CreateScale(shape.Scale) * rot * posShift * cycleMove;
                    i++;
                }

                if (shape.Scale != shape.TargetScale)
                {
                    // The scale closes a tenth of the remaining gap per update, so 0.5 heading to
                    // 1 goes to 0.55, then 0.595, and so on.
                    shape.Scale += (shape.TargetScale - shape.Scale) / 10.0f;
                }

                // Shapes take the current source texture, so switching source changes their faces
                // as well.
                shape.Shape.texture = basicEffect.Texture;
                shape.Shape.AlphaAmt = 1.0f;
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        private void OnDraw(object sender, GameTimerEventArgs e)
        {
            // Both Silverlight elements are rendered to textures before any XNA drawing this
            // frame.
            slCameraRenderer.Render();
            visibleControlRenderer.Render();

            // Set main graphics device to the render target. That means that all drawing
            // in the next block will go to the render target instead of the backbuffer, or 
            // the display of our phone. So, you can think of it as just drawing to memory.
            graphicsDevice.SetRenderTarget(cameraRenderTarget);
            {
                spriteBatch.Begin();
                {
                    // The viewfinder texture is copied into cameraRenderTarget, which ShowCamera
                    // has set as the effect texture when a camera is the source.
                    spriteBatch.Draw(slCameraRenderer.Texture, Vector2.Zero, Color.White);
                }
                spriteBatch.End();
            }

            // Switch drawing back to the backbuffer.
            graphicsDevice.SetRenderTarget(null);

            // The scene goes to the back buffer first and the control overlay is drawn over it
            // afterwards.
            DrawScope();

            spriteBatch.Begin();
            {
                spriteBatch.Draw(visibleControlRenderer.Texture, Vector2.Zero, Color.White);
            }
            spriteBatch.End();
        }

        private void DrawScope()
        {
            graphicsDevice.Clear(Color.DarkSlateGray);

            // Culling is off for the background mesh so its triangles draw whichever way they
            // wind.
            graphicsDevice.RasterizerState = RasterizerState.CullNone;
            graphicsDevice.SamplerStates[0] = linearMirror;

            basicEffect.CurrentTechnique.Passes[0].Apply();
            basicEffect.World = Matrix.Identity;

            // create a blank background
            graphicsDevice.Clear(Color.Black);
            // The Teleidoscope grid needs its index list; the Kaleidoscope layout is already an
            // expanded triangle list. NoBackground draws nothing here.
            switch (kaleidoscopeType)
            {
                case KaleType.Teleidoscope:
                    graphicsDevice.DrawUserIndexedPrimitives<VertexPositionColorTexture>(
                        PrimitiveType.TriangleList,
                        vertices,
                        0,                  // vertex buffer offset to add to each element of the index buffer
                        vertices.Length,    // number of vertices to draw
                        indices,
                        0,                  // first index element to read
                        indices.Length / 3  // number of primitives to draw
                    );
                    break;
                case KaleType.Kaleidoscope:
                    graphicsDevice.DrawUserPrimitives(
                        PrimitiveType.TriangleList,
                        vertices,
                        0,                      // offset of the first vertex to draw
                        vertices.Length / 3     // number of primitives to draw
                    );
                    break;
            }

            // Shapes use clamped sampling and clockwise culling, the state that the next frame's
            // mirrored sampler assignment above replaces.
            graphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
            graphicsDevice.RasterizerState = RasterizerState.CullClockwise;

            // draw 3D objects
            foreach (PolyObject shape in shapes)
            {
                // Shapes shrunk toward their 0.01 target are skipped once they drop to 0.02 or
                // below.
                if (shape.Scale > 0.02f)
                    shape.Shape.Draw(basicEffect.View, basicEffect.Projection, graphicsDevice);
            }
        }

        private void ShowCamera(inputSource source)
        {
            try
            {
                // move to a new one if not requested
                if (source == inputSource.useNext)
                {
                    // The cycle is back camera → front camera if the device has one, else loaded
                    // photo if present, else image; front camera → loaded photo or image; loaded
                    // photo → image; image → back camera. Leaving a camera resets its scale.
                    switch (curSource)
                    {
                        case inputSource.backCamera:
                            cameraScaleFactor = 1.0f;
                            curSource = PhotoCamera.IsCameraTypeSupported(CameraType.FrontFacing) ? inputSource.frontCamera :
                                (loadedTexture != null ? inputSource.loadedTexture : inputSource.image);
                            break;
                        case inputSource.frontCamera:
                            cameraScaleFactor = 1.0f;
                            curSource = loadedTexture != null ? inputSource.loadedTexture : inputSource.image;
                            break;
                        case inputSource.loadedTexture:
                            curSource = inputSource.image;
                            break;
                        case inputSource.image:
                            curSource = inputSource.backCamera;
                            break;
                    }
                }
                else
                {
                    // curSource is assigned before the switch below, so if that switch throws,
                    // curSource keeps the new value while the texture may still be the old one.
                    curSource = source;
                }

                switch (curSource)
                {
                    case inputSource.backCamera:
                        // Either camera replaces the previous PhotoCamera and samples from
                        // cameraRenderTarget, which OnDraw fills from the viewfinder.
                        if (cameraInput != null) cameraInput.Dispose();
                        cameraInput = new PhotoCamera(CameraType.Primary);
                        viewFinder.SetSource(cameraInput);
                        basicEffect.Texture = cameraRenderTarget;
                        break;
                    case inputSource.frontCamera:
                        if (cameraInput != null) cameraInput.Dispose();
                        cameraInput = new PhotoCamera(CameraType.FrontFacing);
                        viewFinder.SetSource(cameraInput);
                        basicEffect.Texture = cameraRenderTarget;
                        break;
                    case inputSource.loadedTexture:
                        // With no loaded photo, the texture is left as it was.
                        if (loadedTexture != null)
                        {
                            basicEffect.Texture = loadedTexture;
                        }
                        break;
                    case inputSource.image:
                        basicEffect.Texture = contentManager.Load<Texture2D>("Background");
                        break;
                }
            }
            catch(Exception e)
            {
                // nothing to do  here, changes not completed
            }
        }

        private void viewButton_Click(object sender, EventArgs e)
        {
            string iconUrl = "";
            // The first application bar button's icon reflects the source that ShowCamera chose.
            ShowCamera(inputSource.useNext);

            switch (curSource)
            {
                case inputSource.frontCamera:
                    iconUrl = "/icons/appbar.front.rest.png";
                    break;
                case inputSource.backCamera:
                    iconUrl = "/icons/appbar.back.rest.png";
                    break;
                case inputSource.loadedTexture:
                case inputSource.image:
                    iconUrl = "/icons/appbar.landscape.rest.png";
                    break;
                default:
                    break;
            }

            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = new Uri(iconUrl, UriKind.Relative);

        }

        private void CaptureCurrentScreen()
        {
            PresentationParameters pp = graphicsDevice.PresentationParameters;

            // A new target matching the back buffer is made on each capture and the previous one
            // is disposed. Callers read the result from CaptureRenderTarget.
            if (CaptureRenderTarget != null) CaptureRenderTarget.Dispose();
            CaptureRenderTarget = new RenderTarget2D(
                graphicsDevice,
                pp.BackBufferWidth,
                pp.BackBufferHeight,
                false,
                SurfaceFormat.Color, DepthFormat.Depth24Stencil8
            );

            // Set the capture-target to the main graphics device as render target. That means 
            // that all drawing  in the next block will go to our capture-target instead, 
            // or display of our phone. So, you can think of it as just drawing to memory.
            graphicsDevice.SetRenderTarget(CaptureRenderTarget);
            {
                // Only the background and shapes are drawn; the control overlay is not part of the
                // capture.
                DrawScope();
            }

            // Switch drawing back to the backbuffer.
            graphicsDevice.SetRenderTarget(null);
        }


        bool savingScreen = false;

        private void captureButton_Click(object sender, EventArgs e)
        {
            // The flag blocks re-entry while a save is running. It is cleared even when the save
            // throws, and the saved message shows only when the save succeeds.
            if (!savingScreen)
            {
                savingScreen = true;

                CaptureCurrentScreen();
                try
                {
                    // The capture is converted at back-buffer size and then saved as a JPEG
                    // picture.
                    WriteableBitmap pic = ConvertTextureToWriteableBitmap(CaptureRenderTarget);
                    pic.SaveToMediaLibrary("Kaleidoscope.jpg", false);
                    ShowSavedMessage.Begin();
                }
                catch { }
                savingScreen = false;
            }
        }

        private void shareButton_Click(object sender, EventArgs e)
        {
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();

            ShareLinkTask shareLinkTask = new ShareLinkTask();

            shareLinkTask.Title = "3D Kaleidoscope";

            // The link is a fixed store address followed by the marketplace task's
            // ContentIdentifier.
            shareLinkTask.LinkUri = new Uri("http://windowsphone.com/s?appid=00000000-0000-0000-0000-000000000000" +
                marketplaceDetailTask.ContentIdentifier, UriKind.Absolute);

            shareLinkTask.Message =
                "To see cool Kaleidoscopes, get the 3D Kaleidoscope app from the WP MarketPlace!!!";

            shareLinkTask.Show();
        }

        private void settingsButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/SettingsPage.xaml", UriKind.Relative));
        }

        internal static void SetImage(PhotoResult e)
        {
            // Called from outside the page, so sharing mode is switched on just long enough to
            // create the texture. The photo is loaded at 256 by 256. The device is fetched here
            // too: after a tombstone no GamePage has been made yet to set it.
            graphicsDevice = SharedGraphicsDeviceManager.Current.GraphicsDevice;
            graphicsDevice.SetSharingMode(true);
            if (e.TaskResult == TaskResult.OK)
            {
                // The chosen photo is decoded at 256 by 256. A cancelled chooser leaves the
                // previous texture and source unchanged.
                loadedTexture = Texture2D.FromStream(graphicsDevice, e.ChosenPhoto, 256, 256, false);
                curSource = inputSource.loadedTexture;
            }
            graphicsDevice.SetSharingMode(false);
        }

        private void adControl1_ErrorOccurred(object sender, Microsoft.Advertising.AdErrorEventArgs e)
        {
        }

        internal void Setup3dShapes(bool isMirrored)
        {
            // Six shapes in a fixed order. Their names double as tile IDs and are matched against
            // the query string in OnNavigatedTo.
            shapes = new PolyObject[]
                {
                    new PolyObject{ 
                        Shape = new Polyhedron(
                            "Cube",
                            Polyhedra.CubeCorners,
                            Polyhedra.CubeFaces,
                            Polyhedra.CubeFaceDir,
                            new Color(0, 0, 1.0f),
                            graphicsDevice,
                            isMirrored
                            )                        
                    },
                    new PolyObject{ 
                        Shape = new Polyhedron(
                            "Tetrahedron",
                            Polyhedra.TetrahedronCorners,
                            Polyhedra.TetrahedronFaces,
                            Polyhedra.TetrahedronFaceDir,
                            new Color(1.0f, 1.0f, 0),
                            graphicsDevice,
                            isMirrored
                            )                        
                    },
                    new PolyObject { 
                        Shape = new Polyhedron(
                            "Octahedron",
                            Polyhedra.OctahedronCorners,
                            Polyhedra.OctahedronFaces,
                            Polyhedra.OctahedronFaceDir,
                            new Color(0, 1.0f, 1.0f),
                            graphicsDevice,
                            isMirrored
                            )                        
                    },
                    new PolyObject { 
                        Shape = new Polyhedron(
                            "Decahedron",
                            Polyhedra.DecahedronCorners,
                            Polyhedra.DecahedronFaces,
                            Polyhedra.DecahedronFaceDir,
                            new Color(0, 1.0f, 1.0f),
                            graphicsDevice,
                            isMirrored
                            )                        
                    },
                    new PolyObject { 
                        Shape = new Polyhedron(
                            "Dodecahedron",
                            Polyhedra.DodecahedronCorners,
                            Polyhedra.DodecahedronFaces,
                            Polyhedra.DodecahedronFaceDir,
                            new Color(0, 1, 0),
                            graphicsDevice,
                            isMirrored
                            )                        
                    },
                    new PolyObject { 
                        Shape = new Polyhedron(
                            "Icosahedron",
                            Polyhedra.IcosahedronCorners,
                            Polyhedra.IcosahedronFaces,
                            Polyhedra.IcosahedronFaceDir,
                            new Color(1, 0, 0),
                            graphicsDevice,
                            isMirrored
                            )                        
                    }
                };
            // Clears any selection, which also refreshes the pin button and sets every shape's
            // target scale to 0.5.
            SelectShape(null);
        }

        public static void ChangeMirror3DFaces(bool newValue)
        {
            // Only stores the flag and drops the shapes; the next OnNavigatedTo rebuilds them with
            // the new value.
            Mirror3DFaces = newValue;
            shapes = null;
        }

        /// <summary>
        /// Copies a texture into a bitmap of the same size by swapping the two outer colour bytes
        /// of each pixel. GetData returns the packed value with red in the low byte (0xAABBGGRR),
        /// while the bitmap's Pixels expect 0xAARRGGBB. The locals named r and b hold bits 16–23
        /// and 0–7 as read. For example, 0xFF0000FF (opaque red) becomes 0xFFFF0000.
        /// </summary>
        public static WriteableBitmap ConvertTextureToWriteableBitmap(Texture2D texture2D)
        {
            WriteableBitmap writeableBitmap = new WriteableBitmap(texture2D.Width, texture2D.Height);
            int pixelCount = texture2D.Width * texture2D.Height;
            int[] pic = new int[pixelCount];
            texture2D.GetData(pic);

            for(int i = 0; i < pixelCount; i++)
            {
                byte a = (byte)((pic[i] >> 24) & 0xFF);
                byte r = (byte)((pic[i] >> 16) & 0xFF);
                byte g = (byte)((pic[i] >> 8) & 0xFF);
                byte b = (byte)((pic[i] >> 0) & 0xFF);

                writeableBitmap.Pixels[i] = a << 24 | b << 16 | g << 8 | r;
            }

            return writeableBitmap;
        }


        private void favoriteButton_Click(object sender, EventArgs e)
        {
            if (tappedShape != null)
            {
                var shapeName = tappedShape.Shape.Name;
                // The true branch creates a tile and the false branch deletes the existing one,
                // following CheckShapeIsUnpinned's return value.
                if (CheckShapeIsUnpinned(shapeName))
                {
                    // Tile images are written under /Shared/ShellContent in isolated storage,
                    // where the shell can read them; angle brackets are removed from the shape
                    // name first.
                    string isostoreLocation = "/Shared/ShellContent/Tile_" + shapeName + ".jpg";
                    isostoreLocation = isostoreLocation.Replace("<", "").Replace(">", "");

                    CaptureCurrentScreen();
                    using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        string dirName = Path.GetDirectoryName(isostoreLocation);
                        if (!isoStore.DirectoryExists(dirName))
                        {
                            isoStore.CreateDirectory(dirName);
                        }

                        using (var isoStream = isoStore.OpenFile(isostoreLocation, FileMode.Create))
                        {
                            WriteableBitmap writeableBitmap = ConvertTextureToWriteableBitmap(CaptureRenderTarget);

                            // Builds an 80 by 80 thumbnail on a dark grey fill. Its top 60 rows
                            // (80 minus two 10-pixel borders) sample every sixth pixel of the
                            // capture, starting at row 180: source rows 180 to 534 and columns 0
                            // to 474. The bottom 20 rows stay grey.
                            int border = 10;
                            int w = 80;
                            var wb = new WriteableBitmap(w, w);
                            wb.FillRectangle(0, 0, wb.PixelWidth, wb.PixelHeight, System.Windows.Media.Color.FromArgb(255, 32, 32, 32));
                            for (int i = 0; i < w - border * 2; i++)
                            {
                                for (int j = 0; j < w; j++)
                                {
                                    wb.Pixels[(i) * wb.PixelWidth + j] 
                                        = writeableBitmap.Pixels[(i + 30) * 6 * writeableBitmap.PixelWidth + j * 6];
                                }
                            }

                            // The thumbnail is saved as a JPEG at quality 90.
                            wb.SaveJpeg(isoStream, wb.PixelWidth, wb.PixelHeight, 0, 90);
                        }
                    }

                    StandardTileData td = new StandardTileData();
                    td.BackgroundImage = new Uri("isostore:" + isostoreLocation);
                    td.BackBackgroundImage = new Uri("", UriKind.Relative);
                    td.Title = shapeName;

                    // The tile's link carries ID=shapeName, which OnNavigatedTo uses to select the
                    // shape and CheckShapeIsUnpinned searches for.
                    ShellTile.Create(new Uri("/GamePage.xaml?ID=" + shapeName, UriKind.RelativeOrAbsolute), td);
                } else
                {
                    // Only reached when CheckShapeIsUnpinned returned false, so a matching tile
                    // existed at that check.
                    var tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("ID=" + shapeName));
                    // remove it
                    tile.Delete();
                }
            }
            // Runs after either branch, so the icon shows the new pin state.
            SetPinIcon();
        }

        private bool CheckShapeIsUnpinned(string shapeName)
        {
            // A shape counts as pinned when any active tile's link contains "ID=" followed by its
            // name.
            return ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("ID=" + shapeName)) == null;
        }

        private void SetPinIcon()
        {
            // The third application bar button is the pin button: disabled with the unpin icon
            // when no shape is selected, otherwise showing pin or unpin depending on the tile
            // state.
            var pinButton = ((IApplicationBarIconButton)ApplicationBar.Buttons[2]);
            if (tappedShape == null)
            {
                pinButton.IconUri = new Uri("/icons/appbar.unpin.rest.png", UriKind.Relative);
                pinButton.IsEnabled = false;
            }
            else
            {
                pinButton.IsEnabled = true;
                pinButton.IconUri = CheckShapeIsUnpinned(tappedShape.Shape.Name) ? new Uri("/icons/appbar.pin.rest.png", UriKind.Relative) :
                    new Uri("/icons/appbar.unpin.rest.png", UriKind.Relative);
            }
        }

        public static void SaveSetting(string name, object value)
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

            // If the key exists
            if (!settings.Contains(name))
            {
                // Adds the key on first save and overwrites it afterwards.
                settings.Add(name, value);
            }
            else
            {
                settings[name] = value;
            }
        }

        private static bool? LoadSettingBool(string name, bool? def)
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            bool? ret = def;
            // If the key exists
            if (settings.Contains(name))
            {
                // Stored values come from tipShowMore_Click as true or false, so the cast gets a
                // plain bool; when the key is absent, the given default is returned.
                ret = (bool)settings[name];
            }
            return ret;
        }
    }
}
