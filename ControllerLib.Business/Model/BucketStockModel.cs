/*
 * Carries the area, bucket and material fields of one bucket's stock as strings. Every assignment
 * raises PropertyChanged, even when the new value equals the old one. Dispose blanks every field
 * except AreaNo.
 */
using System;

namespace ControllerLib.Business.Model
{
    public class BucketStockModel : System.ComponentModel.INotifyPropertyChanged,IDisposable
    {
        private string _AreaNo;
        private string _BucketNo;
        private string _MaterialNo = "";
        private string _MaterialName = "";
        /// <summary>
        /// Stock is held as text, not as a number. AreaNo, BucketNo and this field start null,
        /// while the material name and number start empty.
        /// </summary>
        private string _MaterialStock;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 分区号
        /// </summary>
        public string AreaNo
        {
            get { return _AreaNo; }
            set { _AreaNo = value; OnPropertyChanged("AreaNo"); }
        }
        public string BucketNo
        {
            get { return _BucketNo; }
            set { _BucketNo = value; OnPropertyChanged("BucketNo"); }
        }
        public string MaterialNo
        {
            get { return _MaterialNo; }
            set { _MaterialNo = value; OnPropertyChanged("MaterialNo"); }
        }
        public string MaterialName
        {
            get { return _MaterialName; }
            set { _MaterialName = value; OnPropertyChanged("MaterialName"); }
        }
        public string MaterialStock
        { 
            get { return _MaterialStock; }
            set { _MaterialStock = value; OnPropertyChanged("MaterialStock"); }
        }

        public void Dispose()
        {
            // AreaNo is left untouched, so a cleared row still reports its area. Each of the four
            // assignments raises its own PropertyChanged.
            this.BucketNo = "";
            this.MaterialNo = "";
            this.MaterialName = "";
            this.MaterialStock = "";
        }
    }
}
