/*
 * Models a fixed bank of twenty tanks for binding. TanksNotify builds the TankNotify array and
 * forwards each tank's cover-closed signal through its own BucketCoverClosed event. A tank signals
 * when its BucketLock changes to false, and TanksNotify then raises BucketCoverClosed with that
 * tank's channel type and bucket number and a null third argument. The other tank properties only
 * raise PropertyChanged for the view, and Dispose resets them to empty values.
 */
using System;
using System.ComponentModel;

namespace ControllerLib.Business.Component
{
    public class TanksNotify : INotifyPropertyChanged
    {
        /// <summary>
        /// Public array indexed from 0; the constructor fixes its size and layout.
        /// </summary>
        public TankNotify[] TankNotify;
        private bool _FoolProofingOpen = false;

        public delegate void BucketCoverClosedEventArgs(int ChannelType, int BucketNO, object obj);

        public event PropertyChangedEventHandler PropertyChanged;

        public event BucketCoverClosedEventArgs BucketCoverClosed;

        #region 所有属性都实现OnPropertyChanged
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this,
                        new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        public TanksNotify()
        {
            // Indices 0 to 11 become channel type 1 with buckets 1 to 12. Indices 12 to 19 become
            // channel type 3 with buckets 1 to 8: index 12 gives 12 - 11 = 1, and index 19 gives
            // 8.
            TankNotify = new TankNotify[20];
            for (int i = 0; i < TankNotify.Length; i++)
            {
                if (i < 12)
                    TankNotify[i] = new TankNotify(1, i + 1);
                else
                    TankNotify[i] = new TankNotify(3, (i - 11));
                // Every tank shares this handler, so one subscriber to BucketCoverClosed hears all
                // twenty tanks.
                TankNotify[i].bucketCoverClosed +=new TankNotify.BucketCoverClosed(bucketCoverClosed);
            }
        }

        /// <summary>
        /// Relays a tank's signal. The catch rethrows unchanged, so an exception from a subscriber
        /// reaches the tank's BucketLock setter and its caller.
        /// </summary>
        void bucketCoverClosed(int ChannelType, int BucketNo)
        {
            try
            {
                if (BucketCoverClosed != null)
                    this.BucketCoverClosed(ChannelType,BucketNo, null);
            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// Notifies on every assignment.
        /// </summary>
        public bool FoolProofingOpen
        {
            get
            {
                return _FoolProofingOpen;
            }
            set
            {
                if (_FoolProofingOpen != value)
                {
                    _FoolProofingOpen = value;
                }
                OnPropertyChanged("FoolProofingOpen");
            }
        }
    }

    public class TankNotify : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Raised by BucketLock when it changes to false; TanksNotify subscribes to it on every
        /// tank it creates.
        /// </summary>
        public event BucketCoverClosed bucketCoverClosed;
        #region 所有属性都实现OnPropertyChanged
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this,
                        new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region 字段
        private string _MaterialNo = "";
        private bool _BucketLock = false;
        private string _BucketStock = "";
        private bool _LowLevel = false;
        private string _ChannelNo = "";

        #endregion

        #region
        /// <summary>
        /// ChannelType and BucketNo come from the TanksNotify layout and are plain properties that
        /// raise no change notification.
        /// </summary>
        public TankNotify(int ChannelType, int BucketNo)
        {
            this.ChannelType = ChannelType;
            this.BucketNo = BucketNo;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public delegate void BucketCoverClosed(int ChannelType, int BucketNo);

        public int ChannelType { get; set; }
        public int BucketNo { get; set; }
        public string MaterialNo
        {
            get
            {
                return _MaterialNo;
            }
            set
            {
                if (_MaterialNo != value)
                {
                    _MaterialNo = value;
                }
                OnPropertyChanged("MaterialNo");
            }
        }
        /// <summary>
        /// Only a change from true to false raises bucketCoverClosed, and it does so before
        /// PropertyChanged. Assigning false while already false raises only PropertyChanged.
        /// </summary>
        public bool BucketLock
        {
            get
            {
                return _BucketLock;
            }
            set
            {
                if (_BucketLock != value)
                {
                    _BucketLock = value;
                    if (value == false)
                    {
                        if (bucketCoverClosed != null)
                        {
                            this.bucketCoverClosed(ChannelType, BucketNo);
                        }
                    }
                }
                OnPropertyChanged("BucketLock");
            }
        }
        public string BucketStock
        {
            get
            {
                return _BucketStock;
            }
            set
            {
                if (_BucketStock != value)
                {
                    _BucketStock = value;
                }
                OnPropertyChanged("BucketStock");
            }
        }
        public bool LowLevel
        {
            get
            {
                return _LowLevel;
            }
            set
            {
                if (_LowLevel != value)
                {
                    _LowLevel = value;
                }
                OnPropertyChanged("LowLevel");
            }
        }
        public string ChannelNo
        {
            get
            {
                return _ChannelNo;
            }
            set
            {
                if (_ChannelNo != value)
                {
                    _ChannelNo = value;
                }
                OnPropertyChanged("ChannelNo");
            }
        }
        #endregion

        /// <summary>
        /// Resets through the setters, so MaterialNo, LowLevel, BucketStock and ChannelNo each
        /// raise PropertyChanged. BucketNo becomes 0 without notification, ChannelType is left as
        /// it is, and subscriptions to bucketCoverClosed remain.
        /// </summary>
        public void Dispose()
        {
            BucketNo = 0;
            MaterialNo = "";
            LowLevel = false;
            BucketStock = "";
            ChannelNo = "";
        }
    }
}
