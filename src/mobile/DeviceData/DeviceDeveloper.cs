/*
 * Holds the phone's developer-option values as plain fields behind get/set pairs. No property
 * checks its input or raises change notification, and no attributes are applied. Most entries are
 * bool flags. The animation scale is kept as text and the background process limit as an int.
 */
namespace IXSALIA.mobile.DeviceData
{
    public class DeviceDeveloper
    {        
        /// <summary>
         /// USB调试
         /// </summary>
        private bool usbDebug;

        /// <summary>
        /// The property names are cased differently from the fields, for example USBDebug over
        /// usbDebug. Anything binding by name must use the property form.
        /// </summary>
        public bool USBDebug
        {
            get { return usbDebug; }
            set { usbDebug = value; }
        }

        /// <summary>
        /// 不锁定屏幕
        /// </summary>
        private bool stayAwake;

        public bool StayAwake
        {
            get { return stayAwake; }
            set { stayAwake = value; }
        }

        /// <summary>
        /// 允许模拟地点
        /// </summary>
        private bool isMockLocation;

        public bool IsMockLocation
        {
            get { return isMockLocation; }
            set { isMockLocation = value; }
        }


         /// <summary>
        /// 严格模式开启
         /// </summary>
        private bool isStrictMode;

        public bool IsStrictMode
        {
            get { return isStrictMode; }
            set { isStrictMode = value; }
        }


        /// <summary>
        /// 指针位置
        /// </summary>
        private bool pointerLocation;

        public bool PointerLocation
        {
            get { return pointerLocation; }
            set { pointerLocation = value; }
        }


        /// <summary>
        /// 显示触摸点
        /// </summary>
        private bool showTouch;

        public bool ShowTouch
        {
            get { return showTouch; }
            set { showTouch = value; }
        }

        /// <summary>
        /// 显示CPU使用量
        /// </summary>
        private bool showCPU;

        public bool ShowCPU
        {
            get { return showCPU; }
            set { showCPU = value; }
        }

        /// <summary>
        /// 强制GPU呈现
        /// </summary>
        private bool gpuRenderForce;

        public bool GPURenderForce
        {
            get { return gpuRenderForce; }
            set { gpuRenderForce = value; }
        }


         /// <summary>
         /// 窗口动画缩放
         /// </summary>
        private string animationScale;

        /// <summary>
        /// Kept as a string, so the value is passed along as it is, without parsing or any range
        /// check.
        /// </summary>
        public string AnimationScale
        {
            get { return animationScale; }
            set { animationScale = value; }
        }

        /// <summary>
        /// 不保留活动
        /// </summary>
        private bool notKeepActivity;

        public bool NotKeepActivity
        {
            get { return notKeepActivity; }
            set { notKeepActivity = value; }
        }

        /// <summary>
        /// 后台进程数
        /// </summary>
        private int bgProcessLimit;

        /// <summary>
        /// Any int, including zero or a negative number, is stored as it is.
        /// </summary>
        public int BgProcessLimit
        {
            get { return bgProcessLimit; }
            set { bgProcessLimit = value; }
        }
    }
}
