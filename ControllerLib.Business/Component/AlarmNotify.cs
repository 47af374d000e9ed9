/*
 * Keeps the set of active alarms for display. OPC items reported as true become AlarmModel entries
 * in AlarmModels, with their text taken from the per-type language table, and items reported as
 * false remove them. Every insert or delete in AlarmModels rebuilds the comma-joined ErrorMessage
 * through AlarmModels_OnChange. RefreshAlarmList pushes the models into the bound AlarmLists and
 * regenerates the feedback QR image. The list overload and RefreshAlarmList both lock
 * AlarmLists.LockRefresh, and FromStation and WidthSpeed hold the start position and moving speed
 * read once from the system config.
 */
using Common;
using Opc.Ua.Reference.Client.Device;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Imaging;

namespace ControllerLib.Business.Component
{
    public class AlarmNotify : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region 所有属性都实现OnPropertyChanged
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Translated alarm texts, keyed first by alarm type and then by language code; any pair
        /// missing here falls back to the item's own Description.
        /// </summary>
        private Dictionary<int, Dictionary<string, string>> AlarmLanguage { get; }
        /// <summary>
        /// Working set of active alarms; AlarmChange adds only when no entry matches, so there is
        /// one entry per Type and ClientHandle pair.
        /// </summary>
        private Convert.PList<Model.AlarmModel> AlarmModels { get; set; }
        /// <summary>
        /// Collection the view binds to; it is filled from AlarmModels only in RefreshAlarmList, so
        /// it can lag AlarmModels until the next refresh.
        /// </summary>
        public Convert.AsyncObservableCollection<Model.AlarmModel> AlarmLists { get; set; }
        private string _ErrorMessage = "";
        /// <summary>
        /// Used as defaults when the config lacks either key or holds a value that does not parse.
        /// </summary>
        private double _FromStation = 1920;
        private int _WidthSpeed = 96;
        private BitmapImage _QRCodeImage = null;
        public AlarmNotify(Dictionary<int, Dictionary<string, string>> AlarmLanguage, Dictionary<string, string> systemConfig)
        {
            try
            {
                this.AlarmLanguage = AlarmLanguage;
                AlarmLists = new Convert.AsyncObservableCollection<Model.AlarmModel>();
                AlarmModels = new Convert.PList<Model.AlarmModel>();
                // Both events go to the same handler, which keeps ErrorMessage in step with every
                // add and remove below.
                AlarmModels.OnInsert += AlarmModels_OnChange;
                AlarmModels.OnDelete += AlarmModels_OnChange;
                if (systemConfig != null && systemConfig.Count > 0)
                {
                    // Both keys must be present; if either is missing, neither setting is read and
                    // both defaults stay.
                    if (systemConfig.ContainsKey("AlarmInitialPosition") && systemConfig.ContainsKey("AlarmMovingSpeed"))
                    {
                        //开始位置
                        double AlarmInitialPosition = 1920;
                        // A value that does not parse keeps the default start position of 1920.
                        if (double.TryParse(systemConfig["AlarmInitialPosition"].ToString(), out AlarmInitialPosition))
                            FromStation = AlarmInitialPosition;

                        //移动速度
                        int AlarmMovingSpeed = 96;
                        // As above, an unparseable speed keeps the default of 96.
                        if (int.TryParse(systemConfig["AlarmMovingSpeed"].ToString(), out AlarmMovingSpeed))
                            WidthSpeed = AlarmMovingSpeed;
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failing constructor still returns an instance.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcLog);
            }
        }

        /// <summary>
        /// Applies one alarm item; Value must box a bool, otherwise the cast throws and the
        /// exception is logged. Unlike the list overload, it takes no lock and does not call
        /// RefreshAlarmList, so only ErrorMessage changes and AlarmLists and QRCodeImage wait for
        /// the next refresh.
        /// </summary>
        public void AlarmChange(int Type, Item AlarmItem)
        {
            try
            {
                //判断是否存在
                Model.AlarmModel ErrModel = AlarmModels.Where(c => c.Type == Type && c.ClientHandle == AlarmItem.ClientHandle).FirstOrDefault();
                // Adds only a raised alarm that is not yet present and has a non-blank
                // description; a repeated true for the same Type and ClientHandle changes nothing.
                if ((bool)AlarmItem.Value && ErrModel == null && !string.IsNullOrWhiteSpace(AlarmItem.Description))
                {
                    // Description lookup example: with AlarmLanguage {2: {"A5": "Low pressure"}},
                    // an item of Type 2 with LanguageCode "A5" gets "Low pressure", while code
                    // "A6" or Type 3 keeps AlarmItem.Description. Level is not set in this
                    // overload.
                    AlarmModels.Add(new Model.AlarmModel()
                    {
                        AlarmTime = DateTime.Now,
                        ClientHandle = AlarmItem.ClientHandle,
                        AlarmType = AlarmItem.Type,
                        Type = Type,
                        Description = AlarmLanguage.ContainsKey(Type) && AlarmLanguage[Type] != null ? (AlarmLanguage[Type].ContainsKey(AlarmItem.LanguageCode) ? AlarmLanguage[Type][AlarmItem.LanguageCode].ToString() : AlarmItem.Description) : AlarmItem.Description,
                        LanguageCode = AlarmItem.LanguageCode
                    });
                }
                else if (!(bool)AlarmItem.Value && ErrModel != null)
                {
                    // Removing raises OnDelete, which rebuilds ErrorMessage without this alarm.
                    AlarmModels.Remove(ErrModel);

                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcLog);
            }
        }

        /// <summary>
        /// Batch form: applies each item as the single overload does and also stores Level from
        /// AlarmItem.Byte, then refreshes AlarmLists and the QR image once. The whole pass holds
        /// AlarmLists.LockRefresh, so other code locking the same object waits. An item whose Value
        /// is not a bool aborts the remaining items and the refresh, and the error is logged.
        /// </summary>
        public void AlarmChange(int Type, List<Item> AlarmItems)
        {
            try
            {
                lock (AlarmLists.LockRefresh)
                {
                    foreach (var AlarmItem in AlarmItems)
                    {
                        //判断是否存在
                        Model.AlarmModel ErrModel = AlarmModels.Where(c => c.Type == Type && c.ClientHandle == AlarmItem.ClientHandle).FirstOrDefault();
                        if ((bool)AlarmItem.Value && ErrModel == null && !string.IsNullOrWhiteSpace(AlarmItem.Description))
                        {
                            AlarmModels.Add(new Model.AlarmModel()
                            {
                                AlarmTime = DateTime.Now,
                                ClientHandle = AlarmItem.ClientHandle,
                                AlarmType = AlarmItem.Type,
                                Type = Type,
                                Description = AlarmLanguage.ContainsKey(Type) && AlarmLanguage[Type] != null ? (AlarmLanguage[Type].ContainsKey(AlarmItem.LanguageCode) ? AlarmLanguage[Type][AlarmItem.LanguageCode].ToString() : AlarmItem.Description) : AlarmItem.Description,
                                LanguageCode = AlarmItem.LanguageCode,
                                Level = AlarmItem.Byte
                            });
                        }
                        else if (!(bool)AlarmItem.Value && ErrModel != null)
                        {
                            AlarmModels.Remove(ErrModel);
                        }
                    }

                    // Called while the lock is held; RefreshAlarmList locks the same object again,
                    // which a C# lock allows on the same thread.
                    RefreshAlarmList();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcLog);
            }
        }

        /// <summary>
        /// Re-resolves every stored description against the current contents of AlarmLanguage. An
        /// entry with no translation keeps its current Description, which may be text set by an
        /// earlier lookup.
        /// </summary>
        public void ChangeLanguage()
        {
            try
            {
                if (AlarmModels != null)
                {
                    foreach (Model.AlarmModel item in AlarmModels)
                    {
                        item.Description = AlarmLanguage.ContainsKey(item.Type) && AlarmLanguage[item.Type] != null ? (AlarmLanguage[item.Type].ContainsKey(item.LanguageCode) ? AlarmLanguage[item.Type][item.LanguageCode].ToString() : item.Description) : item.Description;
                    }
                    // Editing descriptions raises no insert or delete, so the handler is called
                    // directly; without it ErrorMessage would keep the old texts.
                    AlarmModels_OnChange(null, null);
                    RefreshAlarmList();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcLog);
            }
        }

        /// <summary>
        /// Joins all active descriptions with commas; for example, alarms "Door open" and "Low air"
        /// give "Door open,Low air", and an empty set gives an empty string.
        /// </summary>
        private void AlarmModels_OnChange(object sender, Convert.NListEventArgs<Model.AlarmModel> e)
        {
            try
            {
                ErrorMessage = string.Join(",", AlarmModels.Select(a => a.Description));
                OnPropertyChanged("ErrorMessage");

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcLog);
            }
        }

        /// <summary>
        /// Pushes the current AlarmModels into AlarmLists and rebuilds QRCodeImage from the
        /// language codes of the Level 1 alarms.
        /// </summary>
        private void RefreshAlarmList()
        {
            try
            {
                lock (AlarmLists.LockRefresh)
                {
                    //刷新报警列表
                    try
                    {
                        AlarmLists.AddRange(Convert.XMLConvert.DeepCopy(AlarmModels));

                        //生成二维码
                        string code = string.Join(",", AlarmModels.Where(a=>a.Level==1).Select(sn => sn.LanguageCode.ToString()));
                        // The feedback address carries this machine's name, the joined codes and
                        // the current UI language from Common.Mtd.Language.
                        string AlarmFeedbackUrl = "http://alarmfeedback.example:8088/bas/AlarmFeedbackAdd.html?ServiceTag="+ System.Environment.MachineName + "&AlarmCode="+code + "&LanguageCode="+Common.Mtd.Language;
                        QRCodeImage = Common.Mtd.GenerateImage(AlarmFeedbackUrl, 180, 10);
                    }
                    catch (Exception ex)
                    {

                        // The inner catch logs copy or image errors without rethrowing; the outer
                        // catch covers failures in reaching the lock itself.
                        Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcLog);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcLog);

            }
        }

        #region 绑定属性

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the text is unchanged.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                if (_ErrorMessage != value)
                {
                    _ErrorMessage = value;

                }
                OnPropertyChanged("ErrorMessage");
            }
        }
        /// <summary>
        /// Start position, default 1920, replaced by AlarmInitialPosition from the config; notifies
        /// on every set.
        /// </summary>
        public double FromStation
        {
            get
            {
                return _FromStation;
            }
            set
            {
                if (_FromStation != value)
                {
                    _FromStation = value;
                }
                OnPropertyChanged("FromStation");
            }
        }
        /// <summary>
        /// Moving speed, default 96, replaced by AlarmMovingSpeed from the config; notifies on
        /// every set.
        /// </summary>
        public int WidthSpeed
        {
            get
            {
                return _WidthSpeed;
            }
            set
            {
                if (_WidthSpeed != value)
                {
                    _WidthSpeed = value;
                }
                OnPropertyChanged("WidthSpeed");
            }
        }

        /// <summary>
        /// Notifies only when a different image reference is assigned; assigning the same instance
        /// does not refresh bindings.
        /// </summary>
        public BitmapImage QRCodeImage
        {
            get
            {
                return _QRCodeImage;
            }
            set
            {
                if (_QRCodeImage != value)
                {
                    _QRCodeImage = value;

                    OnPropertyChanged("QRCodeImage");
                }
            }
        }

        public void Dispose()
        {
        }

        #endregion
    }
}
