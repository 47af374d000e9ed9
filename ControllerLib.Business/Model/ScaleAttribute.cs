/*
 * Holds the observable state of one scale: its identity, live weighing readings, batch set points
 * and tolerances, discharge and feed flags, and display settings. Every property setter writes its
 * backing field and then calls the inherited NotifyPropertyChanged, so anything listening for that
 * notification sees each assignment. Several setters normalize the value first. Set points and
 * totals are stored as absolute values, and limit and time parameters are also rounded to three
 * decimals. ParameterValue and RemainValue are rounded to the current DecimalPlace, which is read
 * at assignment time, so DecimalPlace has to be set before those two readings for them to get the
 * intended precision.
 */
using PresentationCore.Utils;
using System;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 日期：2019/08/21
    /// 功能：秤属性
    /// </summary>
    public class ScaleAttribute : AttributeChangeEvent
    {
        /// <summary>
        /// Assigns the default content size through the setters, so the fields start at 440 and 100
        /// and two change notifications fire during construction; all other fields start at their
        /// type defaults (null strings, zero numbers, false flags).
        /// </summary>
        public ScaleAttribute()
        {
            contentWidth = 440;
            contentHeight = 100;
        }

        private string _no;
        /// <summary>
        /// 设备号
        /// </summary>
        public string No
        {
            get => _no;
            // No setter in this class compares against the old value, so assigning the same value
            // again still raises a notification.
            set
            {
                _no = value;
                NotifyPropertyChanged();
            }
        }

        private string _roleName;
        /// <summary>
        /// 角色名称
        /// </summary>
        public string RoleName
        {
            get => _roleName;
            set
            {
                _roleName = value;
                NotifyPropertyChanged();
            }
        }

        private int _contentWidth;
        /// <summary>
        /// 内容宽度
        /// </summary>
        public int contentWidth
        {
            get => _contentWidth;
            set
            {
                _contentWidth = value;
                NotifyPropertyChanged();
            }
        }
        private int _contentHeight;
        /// <summary>
        /// 内容高度
        /// </summary>
        public int contentHeight
        {
            get => _contentHeight;
            set
            {
                _contentHeight = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// A display string held as given; nothing in this class derives it from ParameterValue.
        /// </summary>
        private string _indexValue;
        /// <summary>
        /// 显示值
        /// </summary>
        public string IndexValue
        {
            get => _indexValue;
            set
            {
                _indexValue = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Stored as given, with no sign or rounding change, unlike most of the double parameters
        /// below.
        /// </summary>
        private int _modulus;
        /// <summary>
        /// 实际值与设定值的系数
        /// </summary>
        public int Modulus
        {
            get => _modulus;
            set
            {
                _modulus = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// ResetDispose in ScaleEx does not clear this flag, unlike Discharge and MiddleDischarge,
        /// so it keeps its last value across a reset.
        /// </summary>
        private bool _isWeighting;
        /// <summary>
        /// 称量中
        /// </summary>
        public bool IsWeighting
        {
            get => _isWeighting;
            set
            {
                _isWeighting = value;
                NotifyPropertyChanged();
            }
        }

        private string _batchingMaterial;
        /// <summary>
        /// 配料物料
        /// </summary>
        public string BatchingMaterial
        {
            get => _batchingMaterial;
            set
            {
                _batchingMaterial = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Stored without Math.Abs or rounding, so a negative offset is kept as given.
        /// </summary>
        private double _weightOffset;
        /// <summary>
        /// 皮重
        /// </summary>
        public double WeightOffset
        {
            get => _weightOffset;
            set
            {
                _weightOffset = value;
                NotifyPropertyChanged();
            }
        }

        private bool _isOpening;
        /// <summary>
        /// 进料门开启
        /// </summary>
        public bool IsOpening
        {
            get => _isOpening;
            set
            {
                _isOpening = value;
                NotifyPropertyChanged();
            }
        }

        private bool _dischargeSet;
        /// <summary>
        /// 放料设定
        /// </summary>
        public bool DischargeSet
        {
            get => _dischargeSet;
            set
            {
                _dischargeSet = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Like the other flags this is a plain bool with no link to Discharge or DischargeStart,
        /// so all three can be true at the same time.
        /// </summary>
        private bool _dischargesucceed;
        /// <summary>
        /// 放料成功
        /// </summary>
        public bool DischargeSucceed
        {
            get => _dischargesucceed;
            set
            {
                _dischargesucceed = value;
                NotifyPropertyChanged();
            }
        }

        private bool _discharge;
        /// <summary>
        /// 放料中
        /// </summary>
        public bool Discharge
        {
            get => _discharge;
            set
            {
                _discharge = value;
                NotifyPropertyChanged();
            }
        }
        private bool _middleDischarge;
        /// <summary>
        /// 中间库放料中
        /// </summary>
        public bool MiddleDischarge
        {
            get => _middleDischarge;
            set
            {
                _middleDischarge = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// An integer kept apart from the string MaterialNo; setting one does not update the other.
        /// </summary>
        private int _materialNoIndex;
        /// <summary>
        /// 物料号
        /// </summary>
        public int MaterialNoIndex
        {
            get => _materialNoIndex;
            set
            {
                _materialNoIndex = value;
                NotifyPropertyChanged();
            }
        }

        private string _measureingSection;
        /// <summary>
        /// 称量段
        /// </summary>
        public string MeasureingSection
        {
            get => _measureingSection;
            set
            {
                _measureingSection = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// An int rather than a flag; the setter stores any integer unchanged.
        /// </summary>
        private int _isPause;
        /// <summary>
        /// 暂停成功
        /// </summary>
        public int IsPause
        {
            get => _isPause;
            set
            {
                _isPause = value;
                NotifyPropertyChanged();
            }
        }
      
        private bool _isCheck;
        /// <summary>
        /// 弹窗校对
        /// </summary>
        public bool IsCheck
        {
            get => _isCheck;
            set
            {
                _isCheck = value;
                NotifyPropertyChanged();
            }
        }

        private double _parameterValue;
        /// <summary>
        /// 称量值
        /// </summary>
        public double ParameterValue
        {
            get => _parameterValue;
            set
            {
                // Rounds by formatting to a fixed-point string with DecimalPlace digits and
                // parsing it back. With DecimalPlace 2, 12.3456 becomes "12.35" and is stored as
                // 12.35; with the default DecimalPlace 0 it becomes 12. The sign is kept, and a
                // later change of DecimalPlace does not re-round the stored value.
                _parameterValue = double.Parse(value.ToString("f" + DecimalPlace));
                NotifyPropertyChanged();
            }
        }

        private double _setValue;
        /// <summary>
        /// 设定值
        /// </summary>
        public double SetValue
        {
            get => _setValue;
            set
            {
                // Stored as a magnitude, so a set value of -25.5 is kept as 25.5; unlike the limit
                // properties it is not rounded.
                _setValue = Math.Abs(value);
                NotifyPropertyChanged();
            }
        }

        private double _tolerance;
        /// <summary>
        /// 容差值
        /// </summary>
        public double Tolerance
        {
            get => _tolerance;
            set
            {
                // Magnitude only and not rounded, so -0.05 becomes 0.05 at full precision.
                _tolerance = Math.Abs(value);
                NotifyPropertyChanged();
            }
        }

        private double _ramainValue;
        /// <summary>
        /// 误差值
        /// </summary>
        public double RemainValue
        {
            get => _ramainValue;
            set
            {
                // Uses the same string round-trip as ParameterValue but without Math.Abs, so a
                // negative difference survives: with DecimalPlace 2, -0.1234 is stored as -0.12.
                _ramainValue = double.Parse(value.ToString("f" + DecimalPlace));
                NotifyPropertyChanged();
            }
        }

        private double _totalMeteringValue;
        /// <summary>
        /// 累积量
        /// </summary>
        public double TotalMeteringValue
        {
            get => _totalMeteringValue;
            set
            {
                // The accumulated amount is kept as a magnitude; ResetDispose in ScaleEx sets it
                // back to 0.
                _totalMeteringValue = Math.Abs(value);
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// ResetDispose in ScaleEx clears TankNo, MaterialNo and MaterialName to empty strings, not
        /// null.
        /// </summary>
        private string _tankNo;
        /// <summary>
        /// 料斗编号
        /// </summary>
        public string TankNo
        {
            get => _tankNo;
            set
            {
                _tankNo = value;
                NotifyPropertyChanged();
            }
        }

        private string _materialNo;
        /// <summary>
        /// 物料号
        /// </summary>
        public string MaterialNo
        {
            get => _materialNo;
            set
            {
                _materialNo = value;
                NotifyPropertyChanged();
            }
        }

        private string _materialName;
        /// <summary>
        /// 物料名称
        /// </summary>
        public string MaterialName
        {
            get => _materialName;
            set
            {
                _materialName = value;
                NotifyPropertyChanged();
            }
        }

        private double _upperLimit;
        /// <summary>
        /// 上限容差值
        /// </summary>
        public double UpperLimit
        {
            get => _upperLimit;
            set
            {
                // Takes the magnitude and then rounds to three decimals with Math.Round's default
                // to-even midpoint rule, so -1.23456 becomes 1.235. LowerTolerance, LowerSetVaule,
                // MinSetVaulue, UpperSetVaue, StableTime and RecheckNetValue normalize the same
                // way.
                _upperLimit = Math.Round(Math.Abs(value),3);
                NotifyPropertyChanged();
            }
        }

        private double _lowerTolerance;
        /// <summary>
        /// 下限容差值
        /// </summary>
        public double LowerTolerance
        {
            get => _lowerTolerance;
            set
            {
                _lowerTolerance = Math.Round(Math.Abs(value),3);
                NotifyPropertyChanged();
            }
        }
        private double _lowerSetVaule;
        /// <summary>
        /// 下限设定值
        /// </summary>
        public double LowerSetVaule
        {
            get => _lowerSetVaule;
            set
            {
                _lowerSetVaule = Math.Round(Math.Abs(value),3);
                NotifyPropertyChanged();
            }
        }

        private double _minSetVaule;
        /// <summary>
        /// 最短放料时间
        /// </summary>
        public double MinSetVaulue
        {
            get => _minSetVaule;
            set
            {
                _minSetVaule = Math.Round(Math.Abs(value),3);
                NotifyPropertyChanged();
            }
        }

        private double _upperSetVaule;
        /// <summary>
        /// 上限时间
        /// </summary>
        public double UpperSetVaue
        {
            get => _upperSetVaule;
            set
            {
                _upperSetVaule = Math.Round(Math.Abs(value),3);
                NotifyPropertyChanged();
            }
        }

        private double _stableTime;
        /// <summary>
        /// 稳定时间
        /// </summary>
        public double StableTime
        {
            get => _stableTime;
            set
            {
                _stableTime = Math.Round(Math.Abs(value),3);
                NotifyPropertyChanged();
            }
        }

        private bool _automatic;
        /// <summary>
        /// 自动标志
        /// </summary>
        public bool Automatic
        {
            get => _automatic;
            set
            {
                _automatic = value;
                NotifyPropertyChanged();
            }
        }

        private double _recheckNetValue;
        /// <summary>
        /// 校对净重
        /// </summary>
        public double RecheckNetValue
        {
            get => _recheckNetValue;
            set
            {
                _recheckNetValue = Math.Round(Math.Abs(value),3);
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// A 16-bit value, so after the sign is dropped it covers 0 to 32767.
        /// </summary>
        private short _duration;
        /// <summary>
        /// 运行时长
        /// </summary>
        public short Duration
        {
            get => _duration;
            set
            {
                // Math.Abs on a short returns a short, so -30 is stored as 30. short.MinValue has
                // no positive counterpart and makes Math.Abs throw OverflowException before the
                // field is written or any notification fires.
                _duration = Math.Abs(value);
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// DischargeStart is backed by _dishcharge; the similarly named _discharge backs the
        /// separate Discharge property.
        /// </summary>
        private bool _dishcharge;
        /// <summary>
        /// 放料开始
        /// </summary>
        public bool DischargeStart
        {
            get => _dishcharge;
            set
            {
                _dishcharge = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// ResetDispose in ScaleEx clears this flag to false along with the discharge flags.
        /// </summary>
        private bool _bucketAsking;
        /// <summary>
        /// 料斗需求
        /// </summary>
        public bool BucketAsking
        {
            get => _bucketAsking;
            set
            {
                _bucketAsking = value;
                NotifyPropertyChanged();
            }
        }

        private ConduitAttribute _conduit;
        /// <summary>
        /// 导管属性
        /// </summary>
        public ConduitAttribute Conduit
        {
            get => _conduit;
            set
            {
                // Only replacing the ConduitAttribute reference runs this setter; changes made
                // inside the existing object do not notify through this property.
                _conduit = value;
                NotifyPropertyChanged();
            }
        }

        private int _decimalPlace;
        /// <summary>
        /// 小数位数
        /// </summary>
        public int DecimalPlace
        {
            get => _decimalPlace;
            set
            {
                // Stored as a magnitude, so -2 means two digits, while int.MinValue makes Math.Abs
                // throw OverflowException. The value only affects ParameterValue and RemainValue
                // assignments made after it is set.
                _decimalPlace = Math.Abs(value);
                NotifyPropertyChanged();
            }
        }

        private int _serial;
        /// <summary>
        /// 序号
        /// </summary>
        public int Serial
        {
            get => _serial;
            set
            {
                _serial = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Stored as a plain string with no check of its format.
        /// </summary>
        private string _color;
        /// <summary>
        /// 显示颜色
        /// </summary>
        public string Color
        {
            get => _color;
            set
            {
                _color = value;
                NotifyPropertyChanged();
            }
        }

        private int _lineLayer;
        /// <summary>
        /// 螺旋层
        /// </summary>
        public int LineLayer
        {
            get => _lineLayer;
            set
            {
                _lineLayer = value;
                NotifyPropertyChanged();
            }
        }
    }
}
