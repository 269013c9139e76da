/*
 * This is the settings and help page. On load it builds a list of tips from Features, where
 * tapping one shows only that tip's detail. It also copies current values from GamePage's static
 * fields into the check boxes, radio buttons and zoom slider. Its handlers write user changes
 * straight back to those static fields, and isLoaded stops the slider and check-box handlers from
 * writing during the initial copy. Choosing a photo hands the result to GamePage.SetImage and sets
 * a static flag, so the next OnNavigatedTo returns to the previous page at once. Other buttons
 * launch phone tasks for email, rating and game invites.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System;
using System.Windows;
using System.Windows.Controls;

namespace C3dKaleidoscope
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        /// <summary>
        /// Set by photoTask_Completed, then read and cleared by the next OnNavigatedTo; being
        /// static, it is shared by every SettingsPage instance.
        /// </summary>
        private static bool leaveOnNextLoad = false;
        /// <summary>
        /// False until SettingsPage_Loaded has filled the controls; ZoomLevel_ValueChanged,
        /// mirrored_Click and showMoreTips_Click write nothing before then.
        /// </summary>
        private bool isLoaded = false;
        private GamePage srcPage = null;
        // Made and subscribed in the constructor, so that a page made again after the app was
        // tombstoned while the chooser was open still receives the picked photo.
        PhotoChooserTask photoTask = new PhotoChooserTask();
        public SettingsPage()
        {
            this.InitializeComponent();
            photoTask.Completed += new EventHandler<PhotoResult>(photoTask_Completed);
            this.Loaded += new RoutedEventHandler(SettingsPage_Loaded);
            radKaleidoscope.Visibility = System.Windows.Visibility.Visible;
            radTeleidoscope.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Read in groups of three: title, gesture (may be empty), then detail text. The length
        /// must stay a multiple of three, or SettingsPage_Loaded reads past the end at Features[I +
        /// 2].
        /// </summary>
        public static String[] Features = 
        { 
            "欢迎",
            "",
            "欢迎来到Renrovio Software开发的3D万花筒. 这个应用程序有许多功能. 请阅读这些提示, 找到使用这些功能的方法.\n\n单击下一条按钮显示另一个提示, 或点击返回按钮开始使用万花筒.\n\n如果您想看到以后的提示, 请勾选显示更多提示的选项.",

            "3D图形",
            "双击",
            "双击一个图形选定.\n\n选择六个图形中的其中一个查看更多详细信息.\n\n图形有:  四面体 (4个面), 立方体或六面体 (6个面),  八棱柱 (8 个面), 十面体 (10个面), 十二面体 (12个面) 和二十面体 (20个面)",

            "万花筒",
            "双击",
            "万花筒由大卫·布鲁斯特爵士于1817年发明.\n\n万花筒有层出不穷的美以及对称的设计.\n\n双击背景可更改万花筒的类型",

            "望远万花一体型",
            "双击",
            "这种万花筒类型由约翰·利昂伯恩赛德三世于1972年发明.\n\n望远万花一体型集中于6个等边三角形, 而万花筒有12个.\n\n双击背景可更改万花筒的类型",

            "平移图片",
            "拖动",
            "用手指拖动图片.\n\n这会使图片到处移动.\n\n如果选择了一个3D图形, 那么您可以旋转它.\n\n这样, 您可以看到许多很酷的设计.",

            "缩放",
            "夹住 & 缩放",
            "放大和缩小可以看到万花筒的更多细节.",

            "固定到开始屏幕",
            "",
            "如果您选择了一个3D图形, 请按工具栏上的'固定'按钮.\n\n这将固定(或取消固定)所选的3D万花筒到开始屏幕.",

            "拍照",
            "相机按钮",
            "按下手机侧面的相机按钮.\n\n这将保存当前图片到您媒体库的保存的图片中.",

            "共享信息",
            "共享按钮",
            "按下工具栏上的'共享'按钮.\n\n这将允许您发送一个关于3D万花筒的状态更新到Windows Live, FaceBook, Twitter or LinkedIn.",

            "宝石图片",
            "资源",
            "按下工具栏的'资源'按钮, 直到带有小山的图标出现.\n\n3D万花筒将使用炫酷的宝石图片.",

            "后置摄像头",
            "资源",
            "按下工具栏的'资源'按钮, 直到'Bk'出现.\n\n3D万花筒将使用手机背面的摄像头作为其来源.",

            "前置摄像头",
            "资源",
            "(如果可用) 按下工具栏的'资源'按钮, 直到'Fr'出现.\n\n3D万花筒将使用手机正面的摄像头作为其来源.",

            "加载图片",
            "",
            "在设置页面点击'加载图片'按钮.\n\n您可以从媒体库加载一张图片到万花筒.",

            "3D镜像",
            "",
            "在设置页面勾选'3D镜像万花筒'复选框.\n\n这将切换图片在3d图形上显示的方式.\n\n它们可以围绕中心成像或在每个面上显示一个较大的图片.",

            "renrovio",
            "",
            "在设置页面选择'renrovio'选项卡.\n\n这里列出了Renrovio Software所有的应用程序.",

            "信息",
            "",
            "在设置页面选择'信息'选项卡, 可找到该应用和Renrovio的更多信息."
                  
            
        };

        private void SettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first keeps a repeated Loaded event from adding every tip a second time.
            featureList.Children.Clear();
            // Steps by three, making one FeatureItemControl per group, with its detail collapsed
            // until tapped.
            for (int I = 0; I < Features.Length; I += 3)
            {
                FeatureItemControl item = new FeatureItemControl();
                item.itemName.Text = Features[I];
                item.itemDetail.Text = Features[I + 2];
                item.itemDetail.Visibility = System.Windows.Visibility.Collapsed;
                // The gesture is appended only when non-empty. "3D图形" with "双击" shows "3D图形: 双击",
                // while the first group, whose gesture is empty, shows its title alone.
                if (Features[I + 1].Length > 0) item.itemName.Text = item.itemName.Text + ": " + Features[I + 1];
                item.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(item_Tap);
                featureList.Children.Add(item);
            }

            mirrored.IsChecked = GamePage.Mirror3DFaces;
            showMoreTips.IsChecked = GamePage.ShowMoreTips;
         
            // There is no case for NoBackground, so for that type no radio button is checked by
            // this code.
            switch (GamePage.kaleidoscopeType)
            {
                case GamePage.KaleType.Teleidoscope:
                    radTeleidoscope.IsChecked = true;
                    break; 
                case GamePage.KaleType.Kaleidoscope:
                    radKaleidoscope.IsChecked = true;
                    break; 
            }
            // Runs before isLoaded is set, so the ValueChanged this raises is ignored by
            // ZoomLevel_ValueChanged.
            ZoomLevel.Value = GamePage.zoomFactor;
            isLoaded = true;
        }

        void item_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            FeatureItemControl item = (FeatureItemControl)sender;
            // Collapses any other open detail before showing the tapped one, so at most one tip is
            // expanded; tapping the open tip leaves it open.
            foreach (FeatureItemControl other in featureList.Children)
                if (item!=other && other.itemDetail.Visibility == System.Windows.Visibility.Visible)
                    other.itemDetail.Visibility = System.Windows.Visibility.Collapsed;
            item.itemDetail.Visibility = System.Windows.Visibility.Visible;            
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Once a photo has been chosen, the page goes straight back instead of showing
            // settings again. The flag is cleared first, so a later visit shows the page normally.
            if (leaveOnNextLoad)
            {
                leaveOnNextLoad = false;
                NavigationService.GoBack();
            }
            base.OnNavigatedTo(e);

        }
        private void Email_Click(object sender, RoutedEventArgs e)
        {
            EmailComposeTask em = new EmailComposeTask();
            em.To = "support@kaleidoscope-app.example";
            em.Subject = "3d Kaleidoscope";
            em.Show();
        }

        private void RateApp_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }
        private void loadImage_Click(object sender, RoutedEventArgs e)
        {
            // Asks the chooser for a 480×480 crop of the chosen photo.
            photoTask.PixelHeight = 480;
            photoTask.PixelWidth = 480;
            photoTask.Show();
        }
        void photoTask_Completed(object sender, PhotoResult e)
        {
            // The flag is set on every completion, whatever e.TaskResult holds, and the whole
            // PhotoResult goes to GamePage.SetImage.
            leaveOnNextLoad = true;
            GamePage.SetImage(e);
        }

        private void radKaleidoscope_Click(object sender, RoutedEventArgs e)
        {
            // The radio handlers write GamePage.kaleidoscopeType with no isLoaded check; Click
            // comes from user input, not from SettingsPage_Loaded setting IsChecked.
            GamePage.kaleidoscopeType = GamePage.KaleType.Kaleidoscope;
        }

        private void radTeleidoscope_Click(object sender, RoutedEventArgs e)
        {
            GamePage.kaleidoscopeType = GamePage.KaleType.Teleidoscope;
        }
        private void radNoBackground_Click(object sender, RoutedEventArgs e)
        {
            GamePage.kaleidoscopeType = GamePage.KaleType.NoBackground;
        }

        private void ZoomLevel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider's double is narrowed to float. Values raised while the XAML or the Loaded
            // handler set the slider are dropped by the isLoaded check.
            if (isLoaded) GamePage.zoomFactor = (float)e.NewValue;
        }

        private void btnInvite_Click(object sender, RoutedEventArgs e)
        {
            GameInviteTask inviteTask;
            inviteTask = new GameInviteTask();
            inviteTask.Completed += new EventHandler<TaskEventArgs>(inviteTask_Completed);
            inviteTask.Show();
        }

        void inviteTask_Completed(object sender, TaskEventArgs e)
        {

        }

        private void mirrored_Click(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                // IsChecked is a nullable bool; comparing with true turns null into false.
                GamePage.ChangeMirror3DFaces(mirrored.IsChecked == true);
            }
        }
 
        private void showMoreTips_Click(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                GamePage.ShowMoreTips = showMoreTips.IsChecked == true;
                // Kept in the static field for this run, and also stored through
                // GamePage.SaveSetting under the key "ShowMoreTips".
                GamePage.SaveSetting("ShowMoreTips", GamePage.ShowMoreTips);
            }
        }
    }
}
