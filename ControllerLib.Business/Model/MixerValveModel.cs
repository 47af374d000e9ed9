/*
 * Mirrors the mixer's valve and door signals as bindable flags. These cover position-reached
 * feedbacks for the feed door, top ram, discharge door and door lock; motor run and stop; pause;
 * the matching actions; and a few high-mixer extras. Every setter raises PropertyChanged on each
 * assignment, even when the value is unchanged, so a poller that rewrites the same state each
 * cycle notifies every time. Opposite pairs such as open and close, or lock and unlock, are
 * separate flags set independently. Dispose does nothing.
 */
using System;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 密炼机阀组报警类
    /// </summary>
    public class MixerValveModel : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property when there are subscribers.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Per their doc comments, the *Enough flags down to DischargeDoorUnLockEnough are
        /// position-reached feedbacks. The plain-named flags from FeedingDoorOpen onward are the
        /// matching open/close, up/down and lock/unlock actions.
        /// </summary>
        private bool _FeedingDoorOpenEnough = false;
        /// <summary>
        /// 加料门开到位
        /// </summary>
        public bool FeedingDoorOpenEnough
        {
            get { return _FeedingDoorOpenEnough; }
            set
            {
                // There is no equality check here, unlike in BeltingNotify, so every write
                // notifies.
                _FeedingDoorOpenEnough = value;
                OnPropertyChanged("FeedingDoorOpenEnough");
            }
        }

        private bool _FeedingDoorCloseEnough = false;
        /// <summary>
        /// 加料门关到位
        /// </summary>
        public bool FeedingDoorCloseEnough
        {
            get { return _FeedingDoorCloseEnough; }
            set
            {
                _FeedingDoorCloseEnough = value;
                OnPropertyChanged("FeedingDoorCloseEnough");
            }
        }

        private bool _TopRamUpEnough = false;
        /// <summary>
        /// 上顶栓升到位
        /// </summary>
        public bool TopRamUpEnough
        {
            get { return _TopRamUpEnough; }
            set
            {
                _TopRamUpEnough = value;
                OnPropertyChanged("TopRamUpEnough");
            }
        }

        private bool _TopRamMiddleEnough = false;
        /// <summary>
        /// 上顶栓中间到位
        /// </summary>
        public bool TopRamMiddleEnough
        {
            get { return _TopRamMiddleEnough; }
            set
            {
                _TopRamMiddleEnough = value;
                OnPropertyChanged("TopRamMiddleEnough");
            }
        }

        private bool _OpenDischargeDoorEnough = false;
        /// <summary>
        /// 开卸料门到位
        /// </summary>
        public bool OpenDischargeDoorEnough
        {
            get { return _OpenDischargeDoorEnough; }
            set
            {
                _OpenDischargeDoorEnough = value;
                OnPropertyChanged("OpenDischargeDoorEnough");
            }
        }

        /// <summary>
        /// This flag and OpenDischargeDoorEnough are set independently, and neither is derived from
        /// the other.
        /// </summary>
        private bool _CloseDischargeDoorEnough = false;
        /// <summary>
        /// 关卸料门到位
        /// </summary>
        public bool CloseDischargeDoorEnough
        {
            get { return _CloseDischargeDoorEnough; }
            set
            {
                _CloseDischargeDoorEnough = value;
                OnPropertyChanged("CloseDischargeDoorEnough");
            }
        }

        /// <summary>
        /// As a bool it can represent only two modes, and its doc comment does not say which value
        /// is which.
        /// </summary>
        private bool _MixerControlMode = false;
        /// <summary>
        /// 密炼机操作模式
        /// </summary>
        public bool MixerControlMode
        {
            get { return _MixerControlMode; }
            set
            {
                _MixerControlMode = value;
                OnPropertyChanged("MixerControlMode");
            }
        }

        private bool _DischargeDoorLockEnough = false;
        /// <summary>
        /// 卸料门锁到位
        /// </summary>
        public bool DischargeDoorLockEnough
        {
            get { return _DischargeDoorLockEnough; }
            set
            {
                _DischargeDoorLockEnough = value;
                OnPropertyChanged("DischargeDoorLockEnough");
            }
        }

        private bool _DischargeDoorUnLockEnough = false;
        /// <summary>
        /// 卸料门解锁到位
        /// </summary>
        public bool DischargeDoorUnLockEnough
        {
            get { return _DischargeDoorUnLockEnough; }
            set
            {
                _DischargeDoorUnLockEnough = value;
                OnPropertyChanged("DischargeDoorUnLockEnough");
            }
        }

        /// <summary>
        /// HostMotorStop and HostMotorRun are independent flags, and the setters do not keep them
        /// opposite to each other.
        /// </summary>
        private bool _HostMotorStop = false;
        /// <summary>
        /// 主电机停止
        /// </summary>
        public bool HostMotorStop
        {
            get { return _HostMotorStop; }
            set
            {
                _HostMotorStop = value;
                OnPropertyChanged("HostMotorStop");
            }
        }

        private bool _HostMotorRun = false;
        /// <summary>
        /// 主电机运行
        /// </summary>
        public bool HostMotorRun
        {
            get { return _HostMotorRun; }
            set
            {
                _HostMotorRun = value;
                OnPropertyChanged("HostMotorRun");
            }
        }

        private bool _MixerPause = false;
        /// <summary>
        /// 密炼机暂停
        /// </summary>
        public bool MixerPause
        {
            get { return _MixerPause; }
            set
            {
                _MixerPause = value;
                OnPropertyChanged("MixerPause");
            }
        }

        /// <summary>
        /// FeedingDoorOpen through ReverseOrFallen are plain action flags that notify on every
        /// write, just like the feedbacks above.
        /// </summary>
        private bool _FeedingDoorOpen = false;
        /// <summary>
        /// 加料门开
        /// </summary>
        public bool FeedingDoorOpen
        {
            get { return _FeedingDoorOpen; }
            set
            {
                _FeedingDoorOpen = value;
                OnPropertyChanged("FeedingDoorOpen");
            }
        }

        private bool _FeedingDoorClose = false;
        /// <summary>
        /// 加料门关
        /// </summary>
        public bool FeedingDoorClose
        {
            get { return _FeedingDoorClose; }
            set
            {
                _FeedingDoorClose = value;
                OnPropertyChanged("FeedingDoorClose");
            }
        }

        private bool _TopRamUp = false;
        /// <summary>
        /// 上顶栓升
        /// </summary>
        public bool TopRamUp
        {
            get { return _TopRamUp; }
            set
            {
                _TopRamUp = value;
                OnPropertyChanged("TopRamUp");
            }
        }

        private bool _TopRamDown = false;
        /// <summary>
        /// 上顶栓降
        /// </summary>
        public bool TopRamDown
        {
            get { return _TopRamDown; }
            set
            {
                _TopRamDown = value;
                OnPropertyChanged("TopRamDown");
            }
        }

        private bool _OpenDischargeDoor = false;
        /// <summary>
        /// 开卸料门
        /// </summary>
        public bool OpenDischargeDoor
        {
            get { return _OpenDischargeDoor; }
            set
            {
                _OpenDischargeDoor = value;
                OnPropertyChanged("OpenDischargeDoor");
            }
        }

        private bool _CloseDischargeDoor = false;
        /// <summary>
        /// 关卸料门
        /// </summary>
        public bool CloseDischargeDoor
        {
            get { return _CloseDischargeDoor; }
            set
            {
                _CloseDischargeDoor = value;
                OnPropertyChanged("CloseDischargeDoor");
            }
        }

        private bool _DischargeDoorLock = false;
        /// <summary>
        /// 卸料门锁紧
        /// </summary>
        public bool DischargeDoorLock
        {
            get { return _DischargeDoorLock; }
            set
            {
                _DischargeDoorLock = value;
                OnPropertyChanged("DischargeDoorLock");
            }
        }

        private bool _DischargeDoorUnLock = false;
        /// <summary>
        /// 卸料门解锁
        /// </summary>
        public bool DischargeDoorUnLock
        {
            get { return _DischargeDoorUnLock; }
            set
            {
                _DischargeDoorUnLock = value;
                OnPropertyChanged("DischargeDoorUnLock");
            }
        }

        /// <summary>
        /// A single flag stands for both reverse states named in its doc comment, and nothing here
        /// tells them apart.
        /// </summary>
        private bool _ReverseOrFallen = false;
        /// <summary>
        /// 卸料门反转(备压/降料)
        /// </summary>
        public bool ReverseOrFallen
        {
            get { return _ReverseOrFallen; }
            set
            {
                _ReverseOrFallen = value;
                OnPropertyChanged("ReverseOrFallen");
            }
        }

        private bool _ExistLatch = false;
        /// <summary>
        /// 密炼机内有原材料
        /// </summary>
        public bool ExistLatch
        {
            get { return _ExistLatch; }
            set
            {
                _ExistLatch = value;
                OnPropertyChanged("ExistLatch");
            }
        }

        /// <summary>
        /// Unlike the other flags this one is a string and starts as "0". Its doc comment names a
        /// high-strength mixer and a process-run function, and the code places no limit on which
        /// strings are stored.
        /// </summary>
        private string _HighMixerORBanburyMixer = "0";
        /// <summary>
        /// 超强密炼机、工艺运行功能
        /// </summary>
        public string HighMixerORBanburyMixer
        {
            get { return _HighMixerORBanburyMixer; }
            set
            {
                _HighMixerORBanburyMixer = value;
                OnPropertyChanged("HighMixerORBanburyMixer");
            }
    }

    private bool _HighLowSpeedValue = false;
      /// <summary>
      /// 大密炼机高低速
      /// </summary>
      public bool HighLowSpeedValue
      {
          get { return _HighLowSpeedValue; }
          set
          {
              // The equality test guards only the assignment, so PropertyChanged is raised on
              // every set and writing the same value still notifies.
              if (_HighLowSpeedValue != value)
              {
                  _HighLowSpeedValue = value;
              }
              OnPropertyChanged("HighLowSpeedValue");
          }
      }

      private bool _HighMixerCoverOpenEnough = false;
        /// <summary>
        /// 大密炼机开盖到位
        /// </summary>
        public bool HighMixerCoverOpenEnough
        {
            get { return _HighMixerCoverOpenEnough; }
            set
            {
                // This setter follows the same pattern as HighLowSpeedValue: it assigns only on a
                // change but notifies on every write.
                if (_HighMixerCoverOpenEnough != value)
                {
                    _HighMixerCoverOpenEnough = value;
                }
                OnPropertyChanged("HighMixerCoverOpenEnough");
            }
        }

        private bool _HighMixerPauseNoOpt = false;

        /// <summary>
        /// 大密炼机暂停无操作
        /// </summary>
        public bool HighMixerPauseNoOpt
        {
            get { return _HighMixerPauseNoOpt; }
            set
            {
                // This setter also notifies on every write, whether or not the value changed.
                if (_HighMixerPauseNoOpt != value)
                {
                    _HighMixerPauseNoOpt = value;
                }
                OnPropertyChanged("HighMixerPauseNoOpt");
            }
        }

        /// <summary>
        /// This is a text form of high/low speed, separate from the bool HighLowSpeedValue, and
        /// setting one does not update the other.
        /// </summary>
        private string _HighLowSpeed = "";
        /// <summary>
        /// 高速密炼机用文字的高低速
        /// </summary>
        public string HighLowSpeed
        {
            get { return _HighLowSpeed; }
            set
            {
                _HighLowSpeed = value;
                OnPropertyChanged("HighLowSpeed");
            }
        }

        /// <summary>
        /// Dispose clears nothing and leaves PropertyChanged subscribers attached.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
