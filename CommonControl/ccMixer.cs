/*
 * Exposes, as WPF dependency properties, what a template needs to draw three machine views: switch
 * states as bools, one picture per view, and Rect values that place each view's picture and
 * markers. Callers or bindings write these values and the template reads them. Nothing in the
 * class reacts to a change. No property has validation or a change callback, so any value of the
 * registered type is stored as given. The static constructor points WPF at the default style keyed
 * to this type, and the template has to be defined in that style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;


namespace CommonControl
{
    /// <summary>
    /// Holds state only and has no drawing code or logic. Every visual, including which machine
    /// picture is shown and where each marker sits, comes from the template that binds to these
    /// dependency properties, so a renamed property breaks the template binding without a compile
    /// error.
    /// </summary>
    public class ccMixer : Control
    {
        #region 上辅机依赖属性

        /// <summary>
        /// T_Image and F_Image default to null. A template that shows them draws nothing until they
        /// are set.
        /// </summary>
        public static readonly DependencyProperty T_ImageProperty = DependencyProperty.Register(
      "T_Image", typeof(BitmapSource), typeof(ccMixer), new UIPropertyMetadata(null));

        /// <summary>
        /// The CLR wrapper only forwards to GetValue and SetValue. XAML and bindings call those
        /// directly, so code added to this getter or setter would not run on a bound update.
        /// </summary>
        public BitmapSource T_Image
        {
            // GetValue returns object. The cast holds because the property is registered as
            // BitmapSource, and the null default passes through as null.
            get { return (BitmapSource)GetValue(T_ImageProperty); }
            set { SetValue(T_ImageProperty, value); }
        }

        // 文字源
        public static readonly DependencyProperty F_ImageProperty = DependencyProperty.Register(
      "F_Image", typeof(BitmapSource), typeof(ccMixer), new UIPropertyMetadata(null));

        /// <summary>
        /// Same pattern as T_Image with its own key. The two images are stored independently, so
        /// setting one leaves the other at null.
        /// </summary>
        public BitmapSource F_Image
        {
            get { return (BitmapSource)GetValue(F_ImageProperty); }
            set { SetValue(F_ImageProperty, value); }
        }

        /// <summary>
        /// Typed as a string with default "0", not as a bool or an enum. Any value the template
        /// compares against must match its text exactly, and a null or unexpected string matches no
        /// case.
        /// </summary>
        public static readonly DependencyProperty PicSwitchProperty = DependencyProperty.Register(
      "PicSwitch", typeof(string), typeof(ccMixer), new UIPropertyMetadata("0"));

        /// <summary>
        /// The setter is written before the getter here, unlike the image properties. The order has
        /// no effect.
        /// </summary>
        public string PicSwitch
        {
            // Setting null stores null and does not fall back to "0". Only ClearValue restores the
            // registered default.
            set { this.SetValue(PicSwitchProperty, value); }
            get { return (string)this.GetValue(PicSwitchProperty); }
        }

        // 气缸位置开关信息
        public static readonly DependencyProperty TopRamProperty = DependencyProperty.Register(
      "TopRam", typeof(bool), typeof(ccMixer), new UIPropertyMetadata(false));

        /// <summary>
        /// Every position and motor flag defaults to false, so before the first write the template
        /// sees all switches off.
        /// </summary>
        public bool TopRam
        {
            set
            {
                // WPF raises no change notification when the new value equals the stored one, so a
                // template trigger only fires on an actual switch between true and false.
                SetValue(TopRamProperty, value);
            }
            get
            {
                // Unboxing to bool cannot fail, because a bool property cannot hold null.
                return (bool)this.GetValue(TopRamProperty);
            }
        }

        // 气缸位置开关信息
        public static readonly DependencyProperty DownRamProperty = DependencyProperty.Register(
      "DownRam", typeof(bool), typeof(ccMixer), new UIPropertyMetadata(false));

        /// <summary>
        /// TopRam and DownRam are separate flags and nothing here keeps them exclusive. Both true
        /// or both false can be stored, and the template receives that pair as it is.
        /// </summary>
        public bool DownRam
        {
            set
            {
                SetValue(DownRamProperty, value);
            }
            get
            {
                return (bool)this.GetValue(DownRamProperty);
            }
        }

        // 加料门位置开关信息
        public static readonly DependencyProperty FeedingDoorProperty = DependencyProperty.Register(
      "FeedingDoor", typeof(bool), typeof(ccMixer), new UIPropertyMetadata(false));

        /// <summary>
        /// This flag is the only feeding-door state the class holds. The FeedingRect properties
        /// below carry positions only, one per machine view.
        /// </summary>
        public bool FeedingDoor
        {
            set
            {
                SetValue(FeedingDoorProperty, value);
            }
            get
            {
                return (bool)this.GetValue(FeedingDoorProperty);
            }
        }



        // 卸料门位置开关信息
        public static readonly DependencyProperty DischargeDoorProperty = DependencyProperty.Register(
      "DischargeDoor", typeof(bool), typeof(ccMixer), new UIPropertyMetadata(false));

        /// <summary>
        /// Same split as FeedingDoor. The state lives here and the marker positions live in the
        /// three DischargeRect properties.
        /// </summary>
        public bool DischargeDoor
        {
            set
            {
                SetValue(DischargeDoorProperty, value);
            }
            get
            {
                return (bool)this.GetValue(DischargeDoorProperty);
            }
        }

        // 主电机运转开关信息
        public static readonly DependencyProperty HostMotorRunProperty = DependencyProperty.Register(
      "HostMotorRun", typeof(bool), typeof(ccMixer), new UIPropertyMetadata(false));

        /// <summary>
        /// This flag is the running state. HighMixerHostMotorRunRect and HostMotorRunRect only say
        /// where the running indicator is placed.
        /// </summary>
        public bool HostMotorRun
        {
            set
            {
                SetValue(HostMotorRunProperty, value);
            }
            get
            {
                return (bool)this.GetValue(HostMotorRunProperty);
            }
        }

        // 主电机转速开关信息
        public static readonly DependencyProperty HighLowSpeedProperty = DependencyProperty.Register(
      "HighLowSpeed", typeof(bool), typeof(ccMixer), new UIPropertyMetadata(false));

        /// <summary>
        /// A single bool stands for both speeds. The class holds no mapping of true or false to
        /// high or low, so that mapping sits wholly in the template.
        /// </summary>
        public bool HighLowSpeed
        {
            set
            {
                SetValue(HighLowSpeedProperty, value);
            }
            get
            {
                return (bool)this.GetValue(HighLowSpeedProperty);
            }
        }

        // 主电机转速开关信息
        public static readonly DependencyProperty HighLowSpeedShowProperty = DependencyProperty.Register(
      "HighLowSpeedShow", typeof(bool), typeof(ccMixer), new UIPropertyMetadata(false));

        /// <summary>
        /// This is kept apart from HighLowSpeed, so a speed value can be held while its display
        /// flag is off. Both default to false.
        /// </summary>
        public bool HighLowSpeedShow
        {
            set
            {
                SetValue(HighLowSpeedShowProperty, value);
            }
            get
            {
                return (bool)this.GetValue(HighLowSpeedShowProperty);
            }
        }

        // 运料车翻转开关信息
        public static readonly DependencyProperty HighMixerCoverProperty = DependencyProperty.Register(
      "HighMixerCover", typeof(bool), typeof(ccMixer), new UIPropertyMetadata(false));

        /// <summary>
        /// The cover state is paired with HighMixerCoverRect for its position and
        /// HighMixerCoverUnShowRect for its hidden position. This flag is the only state among the
        /// three.
        /// </summary>
        public bool HighMixerCover
        {
            set
            {
                SetValue(HighMixerCoverProperty, value);
            }
            get
            {
                return (bool)this.GetValue(HighMixerCoverProperty);
            }
        }

        // 密炼机单机联机计算
        public static readonly DependencyProperty MixerControlModeProperty = DependencyProperty.Register(
      "MixerControlMode", typeof(bool), typeof(ccMixer), new UIPropertyMetadata(false));

        /// <summary>
        /// This is a bool, so only two modes can be expressed. Its default of false is the mode
        /// shown before any write.
        /// </summary>
        public bool MixerControlMode
        {
            set
            {
                SetValue(MixerControlModeProperty, value);
            }
            get
            {
                return (bool)this.GetValue(MixerControlModeProperty);
            }
        }


        #region 设备状态图片/位置
        // 图片源
        public static readonly DependencyProperty Mixer_ImageProperty = DependencyProperty.Register(
      "Mixer_Image", typeof(BitmapSource), typeof(ccMixer), new UIPropertyMetadata(null));

        /// <summary>
        /// The default is null, so this view draws no machine picture until one is assigned.
        /// </summary>
        public BitmapSource Mixer_Image
        {
            get { return (BitmapSource)GetValue(Mixer_ImageProperty); }
            set { SetValue(Mixer_ImageProperty, value); }
        }

        // 图片定位
        public static readonly DependencyProperty MixerPicRectProperty = DependencyProperty.Register(
      "MixerPicRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(0, 0, 250, 295)));

        /// <summary>
        /// The default (0, 0, 250, 295) gives Right 250 and Bottom 295. The marker defaults below
        /// sit inside that box. For example, MixerDischargeRect ends at 235 + 60 = 295, exactly on
        /// the bottom edge.
        /// </summary>
        public Rect MixerPicRect
        {
            get { return (Rect)GetValue(MixerPicRectProperty); }
            set { SetValue(MixerPicRectProperty, value); }
        }

        // 气缸上位置
        public static readonly DependencyProperty MixerUpRectProperty = DependencyProperty.Register(
      "MixerUpRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(60, 40, 60, 60)));

        /// <summary>
        /// The 60 by 60 marker spans x 60 to 120 and y 40 to 100 in the picture's coordinates.
        /// </summary>
        public Rect MixerUpRect
        {
            get { return (Rect)GetValue(MixerUpRectProperty); }
            set { SetValue(MixerUpRectProperty, value); }
        }

        // 气缸下位置
        public static readonly DependencyProperty MixerDownRectProperty = DependencyProperty.Register(
      "MixerDownRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(95, 60, 0, 0)));

        /// <summary>
        /// Unlike its neighbours, the default has zero width and height. Only X = 95 and Y = 60
        /// carry a position until a caller sets a size.
        /// </summary>
        public Rect MixerDownRect
        {
            get { return (Rect)GetValue(MixerDownRectProperty); }
            set { SetValue(MixerDownRectProperty, value); }
        }

        // 加料门进料位置
        public static readonly DependencyProperty MixerFeedingRectProperty = DependencyProperty.Register(
      "MixerFeedingRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(150, 120, 60, 60)));

        /// <summary>
        /// The default spans x 150 to 210, which lies within the 250 width of MixerPicRect.
        /// </summary>
        public Rect MixerFeedingRect
        {
            get { return (Rect)GetValue(MixerFeedingRectProperty); }
            set { SetValue(MixerFeedingRectProperty, value); }
        }

        // 卸料门位置
        public static readonly DependencyProperty MixerDischargeRectProperty = DependencyProperty.Register(
      "MixerDischargeRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(60, 235, 60, 60)));

        /// <summary>
        /// The default starts at y 235 and ends on the picture's bottom edge at 295.
        /// </summary>
        public Rect MixerDischargeRect
        {
            get { return (Rect)GetValue(MixerDischargeRectProperty); }
            set { SetValue(MixerDischargeRectProperty, value); }
        }



        #endregion

        #endregion

        #region 密炼机依赖属性

        #region 设备状态图片/位置
        // 图片源
        public static readonly DependencyProperty BanburyMixer_ImageProperty = DependencyProperty.Register(
      "BanburyMixer_Image", typeof(BitmapSource), typeof(ccMixer), new UIPropertyMetadata(null));

        /// <summary>
        /// This is a separate image from Mixer_Image and HighMixer_Image, so each view needs its
        /// own picture assigned.
        /// </summary>
        public BitmapSource BanburyMixer_Image
        {
            get { return (BitmapSource)GetValue(BanburyMixer_ImageProperty); }
            set { SetValue(BanburyMixer_ImageProperty, value); }
        }

        // 图片定位
        public static readonly DependencyProperty BanburyMixerPicRectProperty = DependencyProperty.Register(
      "BanburyMixerPicRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(0, 0, 207, 350)));

        /// <summary>
        /// The default box is 207 wide and 350 tall, narrower and taller than the 250 by 295 of the
        /// other two views.
        /// </summary>
        public Rect BanburyMixerPicRect
        {
            get { return (Rect)GetValue(BanburyMixerPicRectProperty); }
            set { SetValue(BanburyMixerPicRectProperty, value); }
        }

        // 气缸上位置
        public static readonly DependencyProperty BanburyMixerUpRectProperty = DependencyProperty.Register(
      "BanburyMixerUpRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(105, 0, 60, 60)));

        /// <summary>
        /// The default spans x 105 to 165 and starts at the top edge, y 0.
        /// </summary>
        public Rect BanburyMixerUpRect
        {
            get { return (Rect)GetValue(BanburyMixerUpRectProperty); }
            set { SetValue(BanburyMixerUpRectProperty, value); }
        }

        // 气缸下位置
        public static readonly DependencyProperty BanburyMixerDownRectProperty = DependencyProperty.Register(
      "BanburyMixerDownRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(95, 60, 60, 60)));

        /// <summary>
        /// Unlike MixerDownRect, this default has a full 60 by 60 size, starting at (95, 60).
        /// </summary>
        public Rect BanburyMixerDownRect
        {
            get { return (Rect)GetValue(BanburyMixerDownRectProperty); }
            set { SetValue(BanburyMixerDownRectProperty, value); }
        }

        // 加料门进料位置
        public static readonly DependencyProperty BanburyMixerFeedingRectProperty = DependencyProperty.Register(
      "BanburyMixerFeedingRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(150, 130, 60, 60)));

        /// <summary>
        /// The default spans y 130 to 190, 10 lower than the feeding marker of the first view.
        /// </summary>
        public Rect BanburyMixerFeedingRect
        {
            get { return (Rect)GetValue(BanburyMixerFeedingRectProperty); }
            set { SetValue(BanburyMixerFeedingRectProperty, value); }
        }

        // 卸料门位置
        public static readonly DependencyProperty BanburyMixerDischargeRectProperty = DependencyProperty.Register(
      "BanburyMixerDischargeRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(105, 295, 60, 60)));

        /// <summary>
        /// The bottom edge is 295 + 60 = 355, which is 5 past the 350 height of
        /// BanburyMixerPicRect.
        /// </summary>
        public Rect BanburyMixerDischargeRect
        {
            get { return (Rect)GetValue(BanburyMixerDischargeRectProperty); }
            set { SetValue(BanburyMixerDischargeRectProperty, value); }
        }

        #endregion
        #endregion

        #region 高速密炼机依赖属性

        #region 设备状态图片/位置
        // 图片源
        public static readonly DependencyProperty HighMixer_ImageProperty = DependencyProperty.Register(
      "HighMixer_Image", typeof(BitmapSource), typeof(ccMixer), new UIPropertyMetadata(null));

        /// <summary>
        /// This has no up or down Rect of its own. The view places its feeding, discharge, motor
        /// and cover markers through the Rect properties that follow.
        /// </summary>
        public BitmapSource HighMixer_Image
        {
            get { return (BitmapSource)GetValue(HighMixer_ImageProperty); }
            set { SetValue(HighMixer_ImageProperty, value); }
        }

        // 图片定位
        public static readonly DependencyProperty HighMixerPicRectProperty = DependencyProperty.Register(
      "HighMixerPicRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(0, 0, 250, 295)));

        /// <summary>
        /// The default matches MixerPicRect at 250 by 295.
        /// </summary>
        public Rect HighMixerPicRect
        {
            get { return (Rect)GetValue(HighMixerPicRectProperty); }
            set { SetValue(HighMixerPicRectProperty, value); }
        }

        // 加料门进料位置
        public static readonly DependencyProperty HighMixerFeedingRectProperty = DependencyProperty.Register(
      "HighMixerFeedingRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(200, -5, 60, 60)));

        /// <summary>
        /// Y = -5 puts the top 5 units above the picture's origin, and X 200 + 60 = 260 runs 10
        /// past its 250 width.
        /// </summary>
        public Rect HighMixerFeedingRect
        {
            get { return (Rect)GetValue(HighMixerFeedingRectProperty); }
            set { SetValue(HighMixerFeedingRectProperty, value); }
        }

        // 卸料门位置
        public static readonly DependencyProperty HighMixerDischargeRectProperty = DependencyProperty.Register(
      "HighMixerDischargeRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(160, 235, 60, 60)));

        /// <summary>
        /// The default spans x 160 to 220 and ends at y 295, on the bottom edge of
        /// HighMixerPicRect.
        /// </summary>
        public Rect HighMixerDischargeRect
        {
            get { return (Rect)GetValue(HighMixerDischargeRectProperty); }
            set { SetValue(HighMixerDischargeRectProperty, value); }
        }

        // 主机旋转方向
        public static readonly DependencyProperty HighMixerHostMotorRunRectProperty = DependencyProperty.Register(
      "HighMixerHostMotorRunRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(40, 150, 60, 60)));

        /// <summary>
        /// The default puts the indicator at (40, 150) with a 60 by 60 size.
        /// </summary>
        public Rect HighMixerHostMotorRunRect
        {
            get { return (Rect)GetValue(HighMixerHostMotorRunRectProperty); }
            set { SetValue(HighMixerHostMotorRunRectProperty, value); }
        }

        // 主机的位置，主要看他的旋转中心，因为他也是靠旋转方式来实现左右摆动
        public static readonly DependencyProperty HostMotorRunRectProperty = DependencyProperty.Register(
      "HostMotorRunRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(0, 0, 0, 0)));

        /// <summary>
        /// The default is all zeros, so until a caller sets it, any rotation the template derives
        /// from this Rect starts at the origin.
        /// </summary>
        public Rect HostMotorRunRect
        {
            get { return (Rect)GetValue(HostMotorRunRectProperty); }
            set { SetValue(HostMotorRunRectProperty, value); }
        }

        // 保持正常后，隐藏阴影的初始位置
        public static readonly DependencyProperty HighMixerCoverUnShowRectProperty = DependencyProperty.Register(
      "HighMixerCoverUnShowRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect()));

        /// <summary>
        /// new Rect() is X, Y, Width and Height all 0. This is not Rect.Empty, which has
        /// negative-infinity size.
        /// </summary>
        public Rect HighMixerCoverUnShowRect
        {
            get { return (Rect)GetValue(HighMixerCoverUnShowRectProperty); }
            set { SetValue(HighMixerCoverUnShowRectProperty, value); }
        }

        // 盖子位置
        public static readonly DependencyProperty HighMixerCoverRectProperty = DependencyProperty.Register(
      "HighMixerCoverRect", typeof(Rect), typeof(ccMixer), new UIPropertyMetadata(new Rect(100, 30, 60, 60)));

        /// <summary>
        /// The default is 60 by 60 at (100, 30), which spans y 30 to 90 near the top of the view.
        /// </summary>
        public Rect HighMixerCoverRect
        {
            get { return (Rect)GetValue(HighMixerCoverRectProperty); }
            set { SetValue(HighMixerCoverRectProperty, value); }
        }

        // 主机高速信号算法
        public static readonly DependencyProperty HighMixerHighSpeedProperty = DependencyProperty.Register(
      "HighMixerHighSpeed", typeof(string), typeof(ccMixer), new UIPropertyMetadata("高速"));

        /// <summary>
        /// This is a string property, so the template can show it or compare it as text. A caller
        /// can replace the default text, and setting null stores null.
        /// </summary>
        public string HighMixerHighSpeed
        {
            set { this.SetValue(HighMixerHighSpeedProperty, value); }
            get { return (string)this.GetValue(HighMixerHighSpeedProperty); }
        }

        // 主机低速信号算法
        public static readonly DependencyProperty HighMixerLowSpeedProperty = DependencyProperty.Register(
      "HighMixerLowSpeed", typeof(string), typeof(ccMixer), new UIPropertyMetadata("低速"));

        /// <summary>
        /// This is paired with HighMixerHighSpeed. Both are plain strings with independent defaults
        /// and no link to the HighLowSpeed flag inside this class.
        /// </summary>
        public string HighMixerLowSpeed
        {
            set { this.SetValue(HighMixerLowSpeedProperty, value); }
            get { return (string)this.GetValue(HighMixerLowSpeedProperty); }
        }

        #endregion

        #endregion


        /// <summary>
        /// A static constructor runs once per type before first use, so the override is in place
        /// before any instance resolves its style.
        /// </summary>
        static ccMixer()
        {
            // Without this override the control would use the base Control style and show nothing;
            // it makes WPF look up a default style keyed to ccMixer, where the template draws the
            // mixer from these properties.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ccMixer), new FrameworkPropertyMetadata(typeof(ccMixer)));
        }
    }
}
