/*
 * Turns Windows CE power notifications into a .NET event. Start creates a message queue, asks the
 * system to post transition and resume notifications to it, and starts a background thread running
 * DoWork. DoWork blocks on the queue, reads each record, masks its flags to the power-state bits
 * and raises EventNotification for suspend and on. Stop ends the loop by clearing mStarted and
 * aborting the thread, then cancels the notification request and closes the queue. Instance hands
 * out one shared object, so Start and Stop from different callers act on the same queue and
 * thread.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace BluetoothManager
{
    class PowerNotifications
    {
        #region 调用COREDLL的windowsAPI
        [DllImport("coredll.dll")]
        private static extern IntPtr RequestPowerNotifications(IntPtr hMsgQ, uint Flags);

        [DllImport("coredll.dll")]
        private static extern bool StopPowerNotifications(IntPtr h);

        [DllImport("coredll.dll")]
        private static extern uint WaitForSingleObject(
            IntPtr hHandle,
            Int32 wait);

        [DllImport("coredll.dll")]
        private static extern IntPtr CreateMsgQueue(
            string name,
            ref MsgQOptions options);

        [DllImport("coredll.dll")]
        private static extern bool CloseMsgQueue(IntPtr hMsgQ);

        [DllImport("coredll.dll")]
        private static extern bool ReadMsgQueue(IntPtr hMsgQ,
            byte[] lpBuffer, uint cbBufSize, ref uint lpNumRead,
            Int32 dwTimeout, ref uint pdwFlags);
        #endregion

       
        #region 平台AIP定义常量
        public const uint PBT_TRANSITION = 0x00000001; // System power status is changing
        public const uint PBT_RESUME = 0x00000002; // System resumed from suspend
        public const uint PBT_POWERSTATUSCHANGE = 0x00000004; // Device power status has changed. 
        public const uint PBT_POWERINFOCHANGE = 0x00000008; // Battery Strength Changed.
        public const uint POWER_STATE_ON = 0x00010000; // On         
        public const uint POWER_STATE_OFF = 0x00020000; // No power              
        public const uint POWER_STATE_CRITICAL = 0x00040000; // Critical off               
        public const uint POWER_STATE_BOOT = 0x00080000; // Boot off            
        public const uint POWER_STATE_IDLE = 0x00100000; // Idle power (not currently used)             
        public const uint POWER_STATE_SUSPEND = 0x00200000; // Suspend 
        public const uint POWER_STATE_RESET = 0x00800000; // Want reset power
        public const uint POWER_STATE_BACKLIGHTON = 0x02000000; //backlight on
        public const uint POWER_STATES_MASK = 0x00BF0000; //POWER_STATE_ON | POWER_STATE_OFF | POWER_STATE_CRITICAL | POWER_STATE_BOOT | POWER_STATE_IDLE | POWER_STATE_SUSPEND | POWER_STATE_RESET
        #endregion

        #region 声明委托、事件
        public delegate void NotificationHandler(uint PowerStatus);
        /// <summary>
        /// Raised on the message-loop thread, not on the subscriber's thread, so handlers that
        /// touch controls must marshal to the UI thread.
        /// </summary>
        public event NotificationHandler EventNotification = null;

        private EventHandler mPowerStatusChanged;
        public event EventHandler PowerStatusChanged
        {
            // Synchronized accessors lock on the instance while the delegate list is combined or
            // reduced.
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                mPowerStatusChanged += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove
            {
                mPowerStatusChanged -= value;
            }
        }
        #endregion

        #region 创建唯一实例
        public static PowerNotifications pNotifications = null;

        /// <summary>
        /// Created on first access and reused afterwards, so the form's Load and Closing reach the
        /// same object.
        /// </summary>
        public static PowerNotifications Instance
        {
            get
            {
                if (pNotifications == null)
                {
                    pNotifications = new PowerNotifications();
                }
                return pNotifications;
            }
        }
        #endregion

        #region 各变量
        private IntPtr mMsgQueueHandle = IntPtr.Zero;
        private IntPtr mPowerNotificationHandle = IntPtr.Zero;
        /// <summary>
        /// Non-null while a loop thread exists. Start creates a queue and thread only when it is
        /// null, and Stop resets it.
        /// </summary>
        private Thread mMessageLoopThread = null;
        /// <summary>
        /// Loop condition for DoWork: set by DoWork itself and cleared by Stop.
        /// </summary>
        private bool mStarted = false;
        /// <summary>
        /// Records a Stop request made while mBusy is set. DoWork checks it after each message and
        /// then calls Stop from the loop.
        /// </summary>
        private bool mStopped = false;
        private bool mBusy = false;
        private bool mSuspended = false;
        private bool mBacklightOn = true;
        #endregion

        #region 定义结构体MsgQOptions作为CreateMsgQueue函数的的参数
        //为CreateMsgQueue函数定义的一个参数结构。
        public struct MsgQOptions
        {
            public uint dwSize; //参数结构的大小。必须设置为这个结构体的大小。
            public uint dwFlags;
            public uint dwMaxMessages;
            public uint cbMaxMessage;
            /// <summary>
            /// True opens the read end of the queue, which is the end DoWork reads from.
            /// </summary>
            public bool bReadAccess;

        }
        #endregion

        #region 获取吸机电源消息
        /// <summary>
        /// Reads four bytes little-endian into a uint. For example, bytes 00 00 20 00 at offset
        /// give 0x00200000, which is POWER_STATE_SUSPEND. The value offset + 3 must lie inside the
        /// array.
        /// </summary>
        private uint ConvertByteArray(byte[] array, int offset)
        {
            uint PowerFlags = 0;
            PowerFlags += array[offset];
            PowerFlags += ((uint)array[offset + 1]) * 0x00000100;
            PowerFlags += ((uint)array[offset + 2]) * 0x00010000;
            PowerFlags += ((uint)array[offset + 3]) * 0x01000000;
            return PowerFlags;
        }
        /// <summary>
        /// 启动线程
        /// </summary>
        public void Start()
        {
            // These flags are reset on every call, even when the loop is already running and
            // nothing else happens.
            mStopped = false;
            mSuspended = false;
            if (mMessageLoopThread == null)
            {
                MsgQOptions Options = new MsgQOptions();

                Options.dwFlags = 0;
                // The queue holds up to 20 messages of at most 50 bytes each, which matches the
                // 50-byte buffer in DoWork. dwSize is filled last, from the marshaled size of the
                // struct.
                Options.dwMaxMessages = 20;
                Options.cbMaxMessage = 50;
                Options.bReadAccess = true;
                Options.dwSize = (uint)Marshal.SizeOf(Options);

                mMsgQueueHandle = CreateMsgQueue("IxnenorPowerNotificationQueue", ref Options);
                // Only PBT_TRANSITION and PBT_RESUME are requested, so power-info and
                // status-change notifications never reach the queue.
                mPowerNotificationHandle = RequestPowerNotifications(mMsgQueueHandle,
                    PBT_TRANSITION | PBT_RESUME);

                mMessageLoopThread = new Thread(new ThreadStart(DoWork));
                mMessageLoopThread.IsBackground = true;
                mMessageLoopThread.Start();
            }
        }

        /// <summary>
        /// 停止线程
        /// </summary>
        public void Stop()
        {
            try
            {
                if (!mBusy)
                {
                    if (mMessageLoopThread != null)
                    {
                        mStarted = false;
                        // Clearing mStarted first makes the loop exit on its own after the next
                        // message. Abort breaks the infinite wait now, and Join waits up to one
                        // second.
                        mMessageLoopThread.Abort();
                        mMessageLoopThread.Join(1000);
                        // The notification request is cancelled before the queue it posts to is
                        // closed. Each handle is zeroed so a repeated Stop skips it.
                        if (mPowerNotificationHandle != IntPtr.Zero)
                        {
                            StopPowerNotifications(mPowerNotificationHandle);
                            mPowerNotificationHandle = IntPtr.Zero;
                        }

                        if (mMsgQueueHandle != IntPtr.Zero)
                        {
                            CloseMsgQueue(mMsgQueueHandle);
                            mMsgQueueHandle = IntPtr.Zero;
                        }

                        mMessageLoopThread = null;
                    }
                }
                else
                    mStopped = true;
            }
            catch
            {
                // On any failure the thread reference is dropped so a later Start builds a new
                // queue and thread.
                mMessageLoopThread = null;
            }
        }

        /// <summary>
        /// 线程工作函数
        /// </summary>
        private void DoWork()
        {
            mStarted = true;

            byte[] bytePowerStatus = new byte[50];

            uint numRead = 0, dwFlags = 0, dwWaitResult = 0;

            uint uiNewPowerState;

            // The outer try ends the thread quietly on any exception, including the abort that
            // Stop raises.
            try
            {
                mBusy = false;
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                while (mStarted)
                {
                    // A timeout of -1 waits without limit. A result of 0 means the queue is
                    // signalled with a message ready to read.
                    dwWaitResult = WaitForSingleObject(mMsgQueueHandle, -1);
                    if (dwWaitResult == 0)
                    {
                        ReadMsgQueue(mMsgQueueHandle, bytePowerStatus, (uint)bytePowerStatus.Length,
                            ref numRead, -1, ref dwFlags);
                        // Offset 4 skips the message code at the start of the power broadcast
                        // record to reach its Flags word.
                        uint dwEvent = ConvertByteArray(bytePowerStatus, 4);
                        // Masking drops bits outside the states, such as the backlight bit:
                        // 0x02010000 becomes 0x00010000, which is POWER_STATE_ON. A value with two
                        // state bits set matches neither case below.
                        uiNewPowerState = dwEvent & POWER_STATES_MASK;
                        if (EventNotification != null)
                        {
                            // Only suspend and on states are forwarded, so handlers see exactly
                            // two values. A handler that throws does not end the loop.
                            if (uiNewPowerState == POWER_STATE_SUSPEND || uiNewPowerState == POWER_STATE_ON)
                            {
                                try
                                {
                                    EventNotification(uiNewPowerState);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    mBusy = false;
                    if (mStopped)
                    {
                        Stop();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 设备状态
        /// </summary>
        /// <param name="Ev"></param>
        /// <returns></returns>
        private string EventName(uint Ev)
        {
            switch (Ev)
            {
                case PBT_TRANSITION:
                    return ("Transition: ");

                case PBT_RESUME:
                    return ("Resume: ");

                case PBT_POWERSTATUSCHANGE:
                    return ("Power State: ");

                case PBT_POWERINFOCHANGE:
                    return ("Power Info: ");

                default:
                    return ("Unknown: ");
            }
        }

        /// <summary>
        /// 设备中断
        /// </summary>        
        public bool Suspended
        {
            get
            {
                return mSuspended;
            }
        }
		/// <summary>
		/// 背光打开
		/// </summary>
        public bool BacklightOn
        {
            get
            {
                return mBacklightOn;
            }
        }
        #endregion

       

        
    }
}
