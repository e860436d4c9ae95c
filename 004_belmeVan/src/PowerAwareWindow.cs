/*
 * Turns Windows power notifications and a private window message into WPF routed events and
 * read-only dependency properties on a window. Once the window has loaded, it hooks the message
 * loop of its HWND and registers for five power-setting notifications, and it unregisters them
 * when the window closes. MessageProc copies each power broadcast out of the message parameters
 * and hands it to OnPowerBroadcast through the dispatcher at idle priority. There, suspend and
 * resume raise a preview event and then a bubbling event, and setting changes update PowerPlan,
 * MonitorOn, RemainingBattery, RunningOnBattery and VideoTimeout. Message 0x0703 is handled at
 * once: its wParam code chooses which of four routed events to raise after the lParam value is
 * stored.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace belmeVan
{
    /// <summary>
    /// 检测系统电源信息。
    /// </summary>
    public class PowerAwareWindow : Window
    {
        /// <summary>
        /// Matches the signature of OnPowerBroadcast, so the method group can be cast to a concrete
        /// delegate type. Dispatcher.BeginInvoke needs that type to pass the copied setting as its
        /// single argument.
        /// </summary>
        private delegate void VoidDelegate(Win32Methods.my_POWERBROADCAST_SETTING myPBS);

        #region Routed Events

        /// <summary>
        /// 当需要在前台显示UI时，将会触发。
        /// </summary>
        public static readonly RoutedEvent ShowUIEvent =
                EventManager.RegisterRoutedEvent("ShowUIEvent", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(PowerAwareWindow));
        /// <summary>
        /// 当需要在前台显示UI时，将会触发。
        /// </summary>
        public event RoutedEventHandler ShowUI
        {
            // Handlers go into the element's routed-event handler store, keyed by ShowUIEvent,
            // rather than into a delegate field; the other routed events below follow the same
            // pattern.
            add { AddHandler(ShowUIEvent, value); }
            remove { RemoveHandler(ShowUIEvent, value); }
        }
        /// <summary>
        /// 激发<see cref="ShowUI" />事件。
        /// </summary>
        private void RaiseShowUIEvent()
        {
            // Each raise builds new args with the window as source. The route covers only the
            // window and its ancestors, so handlers attached to child elements of the window are
            // not reached.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ShowUIEvent, this);
            RaiseEvent(newEventArgs);
        }
        /// <summary>
        /// 当收到显卡是否支持DDCCI的通知时，将会触发。
        /// </summary>
        public static readonly RoutedEvent SupportDDCCIEvent =
                EventManager.RegisterRoutedEvent("SupportDDCCIEvent", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(PowerAwareWindow));
        /// <summary>
        /// 当收到显卡是否支持DDCCI的通知时，将会触发。
        /// </summary>
        public event RoutedEventHandler SupportDDCCI
        {
            add { AddHandler(SupportDDCCIEvent, value); }
            remove { RemoveHandler(SupportDDCCIEvent, value); }
        }
        /// <summary>
        /// 激发<see cref="SupportDDCCI" />事件。
        /// </summary>
        private void RaiseSupportDDCCIEvent()
        {
            // Raised after MessageProc has updated IsSupportDDCCI, so handlers can read the new
            // value from the window.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SupportDDCCIEvent, this);
            RaiseEvent(newEventArgs);
        }
        /// <summary>
        /// 判断当前显卡是否支持DDCCI。
        /// </summary>
        public bool IsSupportDDCCI { get; private set; }


        /// <summary>
        /// 当电源管理计划被修改时，将会触发。
        /// </summary>
        public static readonly RoutedEvent PowerPlanModifiedEvent =
                EventManager.RegisterRoutedEvent("PowerPlanModifiedEvent", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(PowerAwareWindow));
        /// <summary>
        /// 当电源管理计划被修改时，将会触发。
        /// </summary>
        public event RoutedEventHandler PowerPlanModified
        {
            add { AddHandler(PowerPlanModifiedEvent, value); }
            remove { RemoveHandler(PowerPlanModifiedEvent, value); }
        }
        /// <summary>
        /// 激发<see cref="PowerPlanModified" />事件。
        /// </summary>
        private void RaisePowerPlanModifiedEvent()
        {
            // Handlers read ModifiedPowerPlan, which MessageProc assigns just before calling this.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(PowerPlanModifiedEvent, this);
            RaiseEvent(newEventArgs);
        }
        /// <summary>
        /// 获取被修改后的电源管理计划。
        /// </summary>
        public int ModifiedPowerPlan { get; private set; }

        /// <summary>
        /// 当收到注销通知时，将会触发。
        /// </summary>
        public static readonly RoutedEvent LoggedEvent =
                EventManager.RegisterRoutedEvent("LoggedEvent", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(PowerAwareWindow));
        /// <summary>
        /// 当收到注销通知时，将会触发。
        /// </summary>
        public event RoutedEventHandler Logged
        {
            add { AddHandler(LoggedEvent, value); }
            remove { RemoveHandler(LoggedEvent, value); }
        }
        /// <summary>
        /// 激发<see cref="Logged" />事件。
        /// </summary>
        private void RaiseLoggedEvent()
        {
            // IsLogged is assigned before this runs, so handlers see the value carried by the
            // message.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(LoggedEvent, this);
            RaiseEvent(newEventArgs);
        }
        /// <summary>
        /// 判断是否注销。
        /// </summary>
        public bool IsLogged { get; private set; }
        /// <summary>
        /// 当系统即将从睡眠状态恢复时，将会触发。
        /// </summary>
        public static readonly RoutedEvent PreviewSystemResumingEvent =
                EventManager.RegisterRoutedEvent("PreviewSystemResumingEvent", RoutingStrategy.Tunnel,
                typeof(RoutedEventHandler), typeof(PowerAwareWindow));
        /// <summary>
        /// 当系统即将从睡眠状态恢复时，将会触发。
        /// </summary>
        public event RoutedEventHandler PreviewSystemResuming
        {
            add { AddHandler(PreviewSystemResumingEvent, value); }
            remove { RemoveHandler(PreviewSystemResumingEvent, value); }
        }
        /// <summary>
        /// 激发<see cref="PreviewSystemResuming" />事件。
        /// </summary>
        private void RaisePreviewSystemResumingEvent()
        {
            // OnPowerBroadcast raises this just before SystemResuming, with separate args, so
            // marking this preview handled does not stop the bubbling event.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(PreviewSystemResumingEvent, this);
            RaiseEvent(newEventArgs);
        }
        /// <summary>
        /// 当系统正在睡眠状态唤醒时，将会触发。
        /// 这意味着系统完全恢复运行，应用程序应该从休眠状态完全唤醒。
        /// 如果需要，我们鼓励任何应用程序优化当前应用程序状态。
        /// </summary>
        public static readonly RoutedEvent SystemResumingEvent =
                EventManager.RegisterRoutedEvent("SystemResumingEvent", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(PowerAwareWindow));
        /// <summary>
        /// 当系统正在睡眠状态唤醒时，将会触发。
        /// 这意味着系统完全恢复运行，应用程序应该从休眠状态完全唤醒。
        /// 如果需要，我们鼓励任何应用程序优化当前应用程序状态。
        /// </summary>
        public event RoutedEventHandler SystemResuming
        {
            add { AddHandler(SystemResumingEvent, value); }
            remove { RemoveHandler(SystemResumingEvent, value); }
        }
        /// <summary>
        /// 激发<see cref="SystemResuming" />事件。
        /// </summary>
        private void RaiseSystemResumingEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SystemResumingEvent, this);
            RaiseEvent(newEventArgs);
        }
        /// <summary>
        /// 当系统已使用最小电量模式进入睡眠（休眠，省电等）状态时，将会触发。
        /// 此时应用程序应用准备关闭文件，关闭所有私有对话框。
        /// </summary>
        public static readonly RoutedEvent SystemSuspendingEvent =
                EventManager.RegisterRoutedEvent("SystemSuspendingEvent", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(PowerAwareWindow));
        /// <summary>
        /// 当系统已使用最小电量模式进入睡眠（休眠，省电等）状态时，将会触发。
        /// 此时应用程序应用准备关闭文件，关闭所有私有对话框。
        /// </summary>
        public event RoutedEventHandler SystemSuspending
        {
            add { AddHandler(SystemSuspendingEvent, value); }
            remove { RemoveHandler(SystemSuspendingEvent, value); }
        }
        /// <summary>
        /// 激发<see cref="SystemSuspending" />事件。
        /// </summary>
        private void RaiseSystemSuspendingEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SystemSuspendingEvent, this);
            RaiseEvent(newEventArgs);
        }
        /// <summary>
        /// 当系统即将用最小电量模式进入睡眠（休眠，省电等）状态时，将会触发。
        /// </summary>
        public static readonly RoutedEvent PreviewSystemSuspendingEvent =
                EventManager.RegisterRoutedEvent("PreviewSystemSuspendingEvent", RoutingStrategy.Tunnel,
                typeof(RoutedEventHandler), typeof(PowerAwareWindow));
        /// <summary>
        /// 当系统即将用最小电量模式进入睡眠（休眠，省电等）状态时，将会触发。
        /// </summary>
        public event RoutedEventHandler PreviewSystemSuspending
        {
            add { AddHandler(PreviewSystemSuspendingEvent, value); }
            remove { RemoveHandler(PreviewSystemSuspendingEvent, value); }
        }
        /// <summary>
        /// 激发<see cref="PreviewSystemSuspending" />事件。
        /// </summary>
        private void RaisePreviewSystemSuspendingEvent()
        {
            // Raised ahead of SystemSuspending from the same suspend broadcast, with separate
            // args, so handlers here run first.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(PreviewSystemSuspendingEvent, this);
            RaiseEvent(newEventArgs);
        }

        #endregion

        #region Dependency Properties

        #region 当前电源管理计划

        /// <summary>
        /// Because the registration is read-only, only code holding this private key can set the
        /// value; the public PowerPlanProperty identifier allows reading and binding but not
        /// writing. Inherits with OverridesInheritanceBehavior lets the value flow down to
        /// descendant elements, even past boundaries that normally stop inheritance. The default
        /// Automatic stays until a power-scheme notification carries a known GUID.
        /// </summary>
        private static readonly DependencyPropertyKey PowerPlanPropertyKey =
            DependencyProperty.RegisterReadOnly("PowerPlan", typeof(PowerPlan), typeof(UIElement),
                new FrameworkPropertyMetadata(PowerPlan.Automatic,
                    FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior | FrameworkPropertyMetadataOptions.Journal,
                    new PropertyChangedCallback(OnPowerPlanChanged))
            );
        /// <summary>
        /// Identifies the PowerPlan dependency property.
        /// </summary>
        public static readonly DependencyProperty PowerPlanProperty = PowerPlanPropertyKey.DependencyProperty;

        /// <summary>
        /// Occurs when CurrentPowerPlan changed.
        /// </summary>
        public event DependencyPropertyChangedEventHandler PowerPlanChanged;
        /// <summary>
        /// WPF calls this only when the effective value changes, so a repeated notification with
        /// the same value raises no PowerPlanChanged. The property is registered on UIElement and
        /// inherits, so the callback can also run for other elements; the cast limits the
        /// forwarding to windows of this class.
        /// </summary>
        private static void OnPowerPlanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pw = d as PowerAwareWindow;
            if (pw != null && pw.PowerPlanChanged != null)
            {
                pw.PowerPlanChanged(pw, e);
            }
        }

        /// <summary>
        /// Gets the current power plan.
        /// </summary>
        public PowerPlan PowerPlan
        {
            get { return (PowerPlan)GetValue(PowerPlanProperty); }
            // Writes go through the key and happen only in OnPowerBroadcast, on the window's
            // dispatcher thread.
            private set { SetValue(PowerPlanPropertyKey, value); }
        }
        #endregion

        #region 监视器是否开关

        /// <summary>
        /// Defaults to true, so the window reports the monitor as on until a GUID_MONITOR_POWER_ON
        /// notification with data 0 arrives.
        /// </summary>
        private static readonly DependencyPropertyKey MonitorOnPropertyKey =
            DependencyProperty.RegisterReadOnly("MonitorOn", typeof(bool), typeof(UIElement),
                new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior | FrameworkPropertyMetadataOptions.Journal,
                    new PropertyChangedCallback(OnMonitorOnChanged))
            );
        /// <summary>
        /// 监视器开关状态属性。
        /// </summary>
        public static readonly DependencyProperty MonitorOnProperty = MonitorOnPropertyKey.DependencyProperty;

        /// <summary>
        /// Occurs when MonitorOn changed.
        /// </summary>
        public event DependencyPropertyChangedEventHandler MonitorOnChanged;
        private static void OnMonitorOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pw = d as PowerAwareWindow;
            if (pw != null && pw.MonitorOnChanged != null)
            {
                pw.MonitorOnChanged(pw, e);
            }
        }

        /// <summary>
        /// Gets whether the monitor is on.
        /// </summary>
        public bool MonitorOn
        {
            get { return (bool)GetValue(MonitorOnProperty); }
            private set { SetValue(MonitorOnPropertyKey, value); }
        }
        #endregion

        #region 剩余电量

        /// <summary>
        /// Defaults to 0 until a battery-percentage notification arrives, so a reading of 0 does
        /// not by itself mean an empty battery.
        /// </summary>
        private static readonly DependencyPropertyKey RemainingBatteryPropertyKey =
            DependencyProperty.RegisterReadOnly("RemainingBattery", typeof(int), typeof(UIElement),
                new FrameworkPropertyMetadata(0,
                    FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior | FrameworkPropertyMetadataOptions.Journal,
                    new PropertyChangedCallback(OnRemainingBatteryChanged))
            );
        /// <summary>
        /// Identifies the RemainingBattery dependency property.
        /// </summary>
        public static readonly DependencyProperty RemainingBatteryProperty = RemainingBatteryPropertyKey.DependencyProperty;

        /// <summary>
        /// Occurs when RemainingBattery changed.
        /// </summary>
        public event DependencyPropertyChangedEventHandler RemainingBatteryChanged;
        private static void OnRemainingBatteryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pw = d as PowerAwareWindow;
            if (pw != null && pw.RemainingBatteryChanged != null)
            {
                pw.RemainingBatteryChanged(pw, e);
            }
        }

        /// <summary>
        /// Gets the remianing battery of the device。(0~100)
        /// </summary>
        public int RemainingBattery
        {
            get { return (int)GetValue(RemainingBatteryProperty); }
            // The value is stored as received in the notification payload and is not clamped to
            // the documented 0..100 range.
            private set { SetValue(RemainingBatteryPropertyKey, value); }
        }
        #endregion

        #region 电源是否接通

        /// <summary>
        /// Defaults to false, meaning mains power, until a GUID_ACDC_POWER_SOURCE notification
        /// reports otherwise.
        /// </summary>
        private static readonly DependencyPropertyKey RunningOnBatteryPropertyKey =
            DependencyProperty.RegisterReadOnly("RunningOnBattery", typeof(bool), typeof(UIElement),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior | FrameworkPropertyMetadataOptions.Journal,
                    new PropertyChangedCallback(OnRunningOnBatteryChanged))
            );
        /// <summary>
        /// Identifies the RunningOnBattery dependency property.
        /// </summary>
        public static readonly DependencyProperty RunningOnBatteryProperty = RunningOnBatteryPropertyKey.DependencyProperty;

        /// <summary>
        /// Occurs when RunningOnBattery changed.
        /// </summary>
        public event DependencyPropertyChangedEventHandler RunningOnBatteryChanged;
        private static void OnRunningOnBatteryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pw = d as PowerAwareWindow;
            if (pw != null && pw.RunningOnBatteryChanged != null)
            {
                pw.RunningOnBatteryChanged(pw, e);
            }
        }

        /// <summary>
        /// Gets the power supply whether is AC or DC.
        /// </summary>
        public bool RunningOnBattery
        {
            get { return (bool)GetValue(RunningOnBatteryProperty); }
            private set { SetValue(RunningOnBatteryPropertyKey, value); }
        }
        #endregion

        #region 监视器关闭等待时间

        /// <summary>
        /// Defaults to 0 until a GUID_VIDEO_POWERDOWN_TIMEOUT notification supplies its integer
        /// payload.
        /// </summary>
        private static readonly DependencyPropertyKey VideoTimeoutPropertyKey =
            DependencyProperty.RegisterReadOnly("VideoTimeout", typeof(int), typeof(UIElement),
                new FrameworkPropertyMetadata(0,
                    FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior | FrameworkPropertyMetadataOptions.Journal,
                    new PropertyChangedCallback(OnVideoTimeoutChanged))
            );
        /// <summary>
        /// 视频监视器关闭等待时间属性。
        /// </summary>
        public static readonly DependencyProperty VideoTimeoutProperty = VideoTimeoutPropertyKey.DependencyProperty;

        /// <summary>
        /// 当视频监视器关闭等待时间更改时，将触发此事件。
        /// </summary>
        public event DependencyPropertyChangedEventHandler VideoTimeoutChanged;
        private static void OnVideoTimeoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pw = d as PowerAwareWindow;
            if (pw != null && pw.VideoTimeoutChanged != null)
            {
                pw.VideoTimeoutChanged(pw, e);
            }
        }

        /// <summary>
        /// 获取当前附加显示器关闭等待时间，单位为秒。
        /// </summary>
        public int VideoTimeout
        {
            get { return (int)GetValue(VideoTimeoutProperty); }
            private set { SetValue(VideoTimeoutPropertyKey, value); }
        }
        #endregion

        #endregion

        #region Power Aware

        /// <summary>
        /// Registration handles returned by RegisterPowerSettingNotification, one for each
        /// subscribed setting, kept so the same handles can be passed to
        /// UnregisterPowerSettingNotification on close.
        /// </summary>
        private IntPtr _hPowerSrc;                    // Power Source
        private IntPtr _hBattCapacity;                // Remaining Battery Capacity
        private IntPtr _hMonitorOn;                    // MONITOR State
        private IntPtr _hPowerScheme;                    // Power Scheme
        private IntPtr _hVideoTimeout;                    // Monitor 关闭等待时间

        ///注册系统广播信息。
        private void RegisterPowerNotifications(IntPtr hWnd)
        {
            // Flag 0 asks for delivery to the window handle, so each change arrives as
            // WM_POWERBROADCAST with PBT_POWERSETTINGCHANGE and reaches MessageProc through the
            // hook.
            _hPowerSrc = Win32Methods.RegisterPowerSettingNotification(
                  hWnd, ref Win32Methods.GUID_ACDC_POWER_SOURCE, 0);
            _hBattCapacity = Win32Methods.RegisterPowerSettingNotification(
                  hWnd, ref Win32Methods.GUID_BATTERY_PERCENTAGE_REMAINING, 0);
            _hMonitorOn = Win32Methods.RegisterPowerSettingNotification(
                  hWnd, ref Win32Methods.GUID_MONITOR_POWER_ON, 0);
            _hPowerScheme = Win32Methods.RegisterPowerSettingNotification(
                  hWnd, ref Win32Methods.GUID_ACTIVE_POWERSCHEME, 0);
            _hVideoTimeout = Win32Methods.RegisterPowerSettingNotification(
                  hWnd, ref Win32Methods.GUID_VIDEO_POWERDOWN_TIMEOUT, 0);
        }

        ///注销系统广播信息。
        private void UnregisterPowerNotifications()
        {
            // Runs from Closed, so the system stops sending power notifications to a window handle
            // that is going away.
            Win32Methods.UnregisterPowerSettingNotification(_hBattCapacity);
            Win32Methods.UnregisterPowerSettingNotification(_hMonitorOn);
            Win32Methods.UnregisterPowerSettingNotification(_hPowerScheme);
            Win32Methods.UnregisterPowerSettingNotification(_hPowerSrc);
            Win32Methods.UnregisterPowerSettingNotification(_hVideoTimeout);
        }

        private readonly int _osVersion = Environment.OSVersion.Version.Major;
        #endregion

        protected override void OnInitialized(EventArgs e)
        {
            // Hooking waits for Loaded because the native window handle does not exist yet while
            // the window initializes; Closed reverses the registration.
            Loaded += PowerAwareWindow_Loaded;
            Closed += PowerAwareWindow_Closed;

            base.OnInitialized(e);
        }
        private void PowerAwareWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // WindowInteropHelper exposes the native handle of this window; the HwndSource for
            // that handle lets the hook see each message before WPF's own handling.
            var wih = new WindowInteropHelper(this);
            var hs = HwndSource.FromHwnd(wih.Handle);
            hs.AddHook(MessageProc);

            // The hook is added before registering, so notifications sent right after registration
            // already find MessageProc in place.
            RegisterPowerNotifications(hs.Handle);
        }
        private void PowerAwareWindow_Closed(object sender, EventArgs e)
        {
            UnregisterPowerNotifications();
        }
        private IntPtr MessageProc(IntPtr hwnd,
                                   int msg,
                                   IntPtr wParam,
                                   IntPtr lParam,
                                   ref bool handled)
        {
            switch (msg)
            {
                case Win32Methods.WM_POWERBROADCAST:
                    {
                        // Only wParam is filled for every broadcast; the setting fields are filled
                        // only for PBT_POWERSETTINGCHANGE, and suspend or resume broadcasts carry
                        // no payload.
                        Win32Methods.my_POWERBROADCAST_SETTING myPBS =
                               new Win32Methods.my_POWERBROADCAST_SETTING();
                        myPBS.wParam = wParam;
                        if (wParam.ToInt32() == Win32Methods.PBT_POWERSETTINGCHANGE)
                        {
                            // The header is read from lParam now, while this message is being
                            // handled, so the deferred handler never dereferences the pointer;
                            // only the copied values travel to OnPowerBroadcast.
                            var pbs = (Win32Methods.POWERBROADCAST_SETTING)Marshal.PtrToStructure(
                                    lParam, typeof(Win32Methods.POWERBROADCAST_SETTING));
                            myPBS.PowerSetting = pbs.PowerSetting;
                            // The payload is read starting right after the header, at lParam plus
                            // the marshalled size of the header struct.
                            IntPtr i = lParam + Marshal.SizeOf(pbs);
                            // DataLength chooses the payload type. Four bytes are read as an int
                            // (battery percentage, AC/DC source, monitor state, video timeout),
                            // and sixteen bytes as a Guid (active scheme). Any other length leaves
                            // both fields at their defaults, so OnPowerBroadcast sees the setting
                            // GUID but no payload.
                            if ((int)pbs.DataLength == Marshal.SizeOf(typeof(int)))
                                myPBS.PowerChangeData = (int)
                                     Marshal.PtrToStructure(i, typeof(int));
                            else if ((int)pbs.DataLength == Marshal.SizeOf(typeof(Guid)))
                                myPBS.PowerPlanGuid = (Guid)
                                     Marshal.PtrToStructure(i, typeof(Guid));
                        }
                        // BeginInvoke returns at once, so the window procedure does not wait while
                        // event handlers run. At ApplicationIdle priority, updates wait until
                        // higher-priority dispatcher work is done, and queued broadcasts are then
                        // applied in arrival order.
                        Dispatcher.BeginInvoke(
                            DispatcherPriority.ApplicationIdle,
                            (VoidDelegate)OnPowerBroadcast, myPBS);
                    }
                    break;
                // In this private message, wParam chooses the action and lParam carries its value;
                // codes other than 6, 8, 9 and 10 fall through with no effect.
                case 0x0703:
                    switch (wParam.ToInt32())
                    {
                        case 6: //前台显示UI
                            this.RaiseShowUIEvent();
                            break;
                        case 8: //当前显卡是否支持DDCCI
                            // Any nonzero lParam counts as true.
                            this.IsSupportDDCCI = Convert.ToBoolean(lParam.ToInt32());
                            this.RaiseSupportDDCCIEvent();
                            break;
                        case 9: //修改PowerPlan。
                            // lParam is narrowed to int and stored as is; unlike OnPowerBroadcast,
                            // it is not mapped to a PowerPlan value here.
                            ModifiedPowerPlan = (int)lParam;
                            this.RaisePowerPlanModifiedEvent();
                            break;
                        case 10: //注销。
                            IsLogged = Convert.ToBoolean(lParam.ToInt32());
                            this.RaiseLoggedEvent();
                            break;
                    }
                    break;
            }

            // handled is never set and zero is returned, so every message, including the ones
            // acted on above, still goes on to WPF's own processing.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Runs later on the dispatcher thread at idle priority; all dependency property writes
        /// happen here, on the thread that owns the window.
        /// </summary>
        private void OnPowerBroadcast(Win32Methods.my_POWERBROADCAST_SETTING myPBS)
        {
            switch (myPBS.wParam.ToInt32())
            {
                // The preview event is raised first and the bubbling event second, each with its
                // own args, so Handled set on the preview does not suppress SystemSuspending.
                case Win32Methods.PBT_APMSUSPEND:
                    RaisePreviewSystemSuspendingEvent();
                    RaiseSystemSuspendingEvent();
                    break;
                case Win32Methods.PBT_APMRESUMESUSPEND:
                    RaisePreviewSystemResumingEvent();
                    RaiseSystemResumingEvent();
                    break;
                case Win32Methods.PBT_POWERSETTINGCHANGE:
                    // This separate if sits outside the else-if chain; the setting GUIDs differ,
                    // so a timeout notification then matches none of the branches below.
                    if (myPBS.PowerSetting == Win32Methods.GUID_VIDEO_POWERDOWN_TIMEOUT)
                        VideoTimeout = myPBS.PowerChangeData;
                    if (myPBS.PowerSetting == Win32Methods.GUID_BATTERY_PERCENTAGE_REMAINING)
                    {
                        RemainingBattery = myPBS.PowerChangeData;
                    }
                    else if (myPBS.PowerSetting == Win32Methods.GUID_ACTIVE_POWERSCHEME)
                    {
                        // Each known scheme GUID maps to one PowerPlan value; for example,
                        // GUID_MIN_POWER_SAVINGS becomes HighPerformance. Any other GUID, such as
                        // a user-created scheme, leaves PowerPlan unchanged.
                        if (myPBS.PowerPlanGuid == Win32Methods.GUID_MAX_POWER_SAVINGS)
                            PowerPlan = PowerPlan.PowerSaver;
                        else if (myPBS.PowerPlanGuid == Win32Methods.GUID_MIN_POWER_SAVINGS)
                            PowerPlan = PowerPlan.HighPerformance;
                        else if (myPBS.PowerPlanGuid == Win32Methods.GUID_TYPICAL_POWER_SAVINGS)
                            PowerPlan = PowerPlan.Automatic;
                        else if (myPBS.PowerPlanGuid == Win32Methods.GUID_MAXIMUM_PERFORMANCE)
                            PowerPlan = PowerPlan._Maximum_Performance;
                        else if (myPBS.PowerPlanGuid == Win32Methods.GUID_POWER_SAVER)
                            PowerPlan = PowerPlan._Power_Saver;
                    }
                    else if (myPBS.PowerSetting == Win32Methods.GUID_ACDC_POWER_SOURCE)
                    {
                        // Value 0 means mains power, 1 means battery and 2 means a short-term
                        // source such as a UPS. Both 1 and 2 count as running on battery, and any
                        // other value leaves the property as it is.
                        switch (myPBS.PowerChangeData)
                        {
                            case 0:
                                RunningOnBattery = false;
                                break;
                            case 1:
                                RunningOnBattery = true;
                                break;
                            case 2:
                                RunningOnBattery = true;
                                break;
                        }
                    }
                    else if (myPBS.PowerSetting == Win32Methods.GUID_MONITOR_POWER_ON)
                    {
                        // Value 0 means off and 1 means on; any other value changes nothing, so
                        // MonitorOn keeps its previous state.
                        switch (myPBS.PowerChangeData)
                        {
                            case 0:
                                MonitorOn = false;
                                break;
                            case 1:
                                MonitorOn = true;
                                break;
                        }
                    }
                    break;
            }
        }
    }
}
