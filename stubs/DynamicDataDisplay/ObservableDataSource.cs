// Stand-in for the DynamicDataDisplay chart library (not served by any registry): a data source
// that keeps its items and the mappings it is given.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public class ObservableDataSource<T>
    {
        public ObservableCollection<T> Collection { get; } = new ObservableCollection<T>();
        private Func<T, double> xMapping;
        private Func<T, double> yMapping;
        private Func<T, Point> xyMapping;

        public void SetXMapping(Func<T, double> mapping)
        {
            xMapping = mapping;
        }

        public void SetYMapping(Func<T, double> mapping)
        {
            yMapping = mapping;
        }

        public void SetXYMapping(Func<T, Point> mapping)
        {
            xyMapping = mapping;
        }

        /// <summary>
        /// Adds at once on the dispatcher's thread, else queues the add to it.
        /// </summary>
        public void AppendAsync(Dispatcher dispatcher, T item)
        {
            if (dispatcher.CheckAccess())
                Collection.Add(item);
            else
                dispatcher.BeginInvoke(new Action(() => Collection.Add(item)));
        }

        public void AppendMany(IEnumerable<T> items)
        {
            foreach (T item in items)
                Collection.Add(item);
        }
    }
}
