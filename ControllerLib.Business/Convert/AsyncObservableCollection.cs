/*
 * Helps WPF bindings deal with collections that change off the UI thread, and converts bound
 * values for display. AsyncObservableCollectionbak raises ObservableCollection events through the
 * SynchronizationContext it captured at construction. AsyncObservableCollection applies each
 * change at once on the calling thread under LockRefresh, then queues the matching
 * CollectionChanged event on the application Dispatcher, where the handler runs under the same
 * lock. RubberScanBarcode reads the first metering item's barcode from such a collection, and
 * ConduitStateCovertBool ORs bound booleans. All the converters are one-way: ConvertBack returns
 * null, and every error gives a fixed fallback value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using Common;
using ControllerLib.Business.Model;
using ControllerLib.Business.Enum;

namespace ControllerLib.Business.Convert
{
    /// <summary>
    /// Raises change events on the SynchronizationContext that was current when the collection was
    /// built. It must therefore be created on the UI thread, or the context is null and
    /// cross-thread events fail silently.
    /// </summary>
    public class AsyncObservableCollectionbak<T> : ObservableCollection<T>
    {
        /// <summary>
        /// A field initializer runs as part of every constructor, so both constructors below
        /// capture the constructing thread's context before any item exists.
        /// </summary>
        private SynchronizationContext _synchronizationContext = SynchronizationContext.Current;
		public AsyncObservableCollectionbak() { }
		public AsyncObservableCollectionbak(IEnumerable<T> list) : base(list) { }
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // This is a reference comparison. It also counts as a match when both contexts are
                // null, and the event is then raised directly on whatever thread made the change.
                if (SynchronizationContext.Current == _synchronizationContext)
                {
                    // Execute the CollectionChanged event on the current thread
                    RaiseCollectionChanged(e);
                }
                else
                {
                    // Raises the CollectionChanged event on the creator thread
                    _synchronizationContext.Post(RaiseCollectionChanged, e);
                }
            }
            catch (Exception)
            {

            }
            
        }
		/// <summary>
		/// Takes object so that it matches the SendOrPostCallback delegate that Post expects, then
		/// casts back. An exception thrown by a subscriber is logged here and does not reach the
		/// code that changed the collection.
		/// </summary>
		private void RaiseCollectionChanged(object param)
        {
            try
            {
                base.OnCollectionChanged((NotifyCollectionChangedEventArgs)param);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
            }
        }
		/// <summary>
		/// ObservableCollection raises the Count and indexer property notifications through this
		/// method, so they are marshalled to the creator thread in the same way as collection
		/// events.
		/// </summary>
		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            try
            {
                if (SynchronizationContext.Current == _synchronizationContext)
                {
                    // Execute the PropertyChanged event on the current thread
                    RaisePropertyChanged(e);
                }
                else
                {
                    // Raises the PropertyChanged event on the creator thread
                    _synchronizationContext.Post(RaisePropertyChanged, e);
                }
            }
            catch (Exception)
            {

            }
        }
		private void RaisePropertyChanged(object param)
        {
            try
            {
                base.OnPropertyChanged((PropertyChangedEventArgs)param);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
            }
            
        }
    }
    /// <summary>
    /// 当前计量物料条码
    /// </summary>
    public class RubberScanBarcode : IMultiValueConverter
    {
        /// <summary>
        /// Shows the barcode of the first item that is currently being metered. Empty input, a null
        /// list, a wrong type or no metering item all give an empty string.
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values.Count() > 0)
                {
                    // This is a hard cast, not an "as". Any other object in the first slot, such
                    // as a placeholder value before the binding resolves, throws, and the catch
                    // below turns that into an empty string.
                    AsyncObservableCollection<RubberFormulaDetailModel> RubberFormulaDetailModels = (AsyncObservableCollection<RubberFormulaDetailModel>)values[0];
                    if (RubberFormulaDetailModels != null)
                    {
                        // Takes the first match in list order. If two details are both Metering,
                        // the one with the lower index wins.
                        var sectionMetering = RubberFormulaDetailModels.Where(ms => ms.MeteringEnum == MeteringEnum.Metering).FirstOrDefault();
                        if (sectionMetering != null)
                        {
                            return sectionMetering.MaterialBarcode;
                        }
                        else
                        {
                            return "";
                        }
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Target-to-source updates are not supported, so the binding should be OneWay.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    /// <summary>
    /// 通道状态转化
    /// </summary>
    public class ConduitStateCovertBool : IMultiValueConverter
    {
        /// <summary>
        /// Returns true if any bound value is true. A value that is not a bool makes the cast fail,
        /// and the result is then false.
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values.Count() > 0)
                {
                    // Every value is unboxed to bool. One null or non-bool value throws, so the
                    // whole result is false even if another value is true.
                    bool[] tmpState = values.Select(v => (bool)v).ToArray();
                    // Example: the values {false, true, false} give a count of 1, so the result is
                    // true. An all-false array gives 0 and returns false.
                    if (tmpState.Count(s => s) > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    /// <summary>
    /// 不用转直接取 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class AsyncObservableCollection<T> : Collection<T>, INotifyCollectionChanged
    {
        /// <summary>
        /// The same lock guards both the item change and the dispatched notification, so a handler
        /// never runs while a change is in progress.
        /// </summary>
        public object LockRefresh = new object();
        
        /// <summary>
        /// This event is only raised from callbacks queued on the Dispatcher, never synchronously
        /// by the mutating method.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// The clear and refill run at once on the calling thread, so an item added afterwards is
        /// kept; only the single Reset is raised later on the dispatcher.
        /// </summary>
        public void AddRange(IEnumerable<T> collection)
        {
            try
            {
                // The lock makes the clear and refill one step relative to the other mutators and
                // to the queued handlers, so a reader that takes LockRefresh never sees a
                // half-filled list.
                lock (LockRefresh)
                {
                    // Uses base methods so that a single Reset is raised after
                    // refilling, and not one event per item.
                    base.ClearItems();
                    int index = 0;
                    foreach (T child in collection)
                    {
                        // Appending at Count keeps the source order. For example, after three
                        // items the next one goes to index 3.
                        index = Count;
                        base.InsertItem(index, child);
                    }
                    // BeginInvoke only queues the callback, so the lock is held just long enough
                    // to enqueue it. If Application.Current is null, the items are still replaced,
                    // but the exception is caught below and logged and no event is queued.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // The handler runs on the UI thread holding LockRefresh. A background
                            // mutator waits until the view has finished reacting to the Reset, and
                            // a slow handler delays those writers.
                            lock (LockRefresh)
                            {
                                // Reset carries no item data, so the view re-reads the entire
                                // current contents. Whatever changed between queuing and running
                                // is picked up here.
                                NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                                if (CollectionChanged != null)
                                {
                                    CollectionChanged(this, e);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
                        }
                    }));
                   
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
            }
        }
        /// <summary>
        /// Replaces the contents on the calling thread without raising any event. Call ResetRefresh
        /// afterwards so bound views re-read the items.
        /// </summary>
        public void AddRangeNoRefresh(IEnumerable<T> collection)
        {
            try
            {
                // The same lock as AddRange, and the same base-method refill, but no callback is
                // queued. The view stays on its old contents until ResetRefresh runs.
                lock (LockRefresh)
                {
                    base.ClearItems();
                    int index = 0;
                    foreach (T child in collection)
                    {
                        index = Count;
                        base.InsertItem(index, child);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
            }
        }
        /// <summary>
        /// Index and item are captured at insert time. If more inserts happen before the dispatcher
        /// runs, the Add event can report a stale position.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            try
            {
                lock (LockRefresh)
                {
                    // Collection<T>.Add(item) reaches here as InsertItem(Count, item), so plain
                    // Add calls on any thread end up queuing an Add event.
                    base.InsertItem(index, item);

                    // The closure captures item and index as they were at this moment, not the
                    // values at the time the Dispatcher runs it.
                    System.Windows.Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                    {
                        try
                        {
                            lock (LockRefresh)
                            {
                                if (CollectionChanged != null)
                                {
                                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
            }
        }
        /// <summary>
        /// Public Clear() lands here. The list is emptied at once, and views only learn of it
        /// through the Reset queued below.
        /// </summary>
        protected override void ClearItems()
        {
            try
            { 
                lock (LockRefresh)
                {
                    base.ClearItems();
                    // Clearing and refilling through the base methods, as AddRange does, skips
                    // this override, so no separate clear event is queued before AddRange's own
                    // Reset.
                    System.Windows.Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                    {
                        try
                        {
                            lock (LockRefresh)
                            {
                                if (CollectionChanged != null)
                                {
                                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
            }
        }
        /// <summary>
        /// Remove(item) and RemoveAt(index) both lead here. When Remove finds nothing,
        /// Collection&lt;T&gt; does not call this method, so no event is queued.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            try
            {
                lock (LockRefresh)
                {
                    // The item must be read before base.RemoveItem shifts the list, because the
                    // Remove event has to name the object that left.
                    T item = this[index];
                    base.RemoveItem(index);

                    System.Windows.Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                    {
                        try
                        {
                            lock (LockRefresh)
                            {
                                if (CollectionChanged != null)
                                {
                                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
            }
        }
        /// <summary>
        /// Reached through the indexer setter, for example list[2] = x.
        /// </summary>
        protected override void SetItem(int index, T item)
        {
            try
            {
                lock (LockRefresh)
                {
                    // The previous occupant is kept so the Replace event can tell the view which
                    // object to drop.
                    T oldItem = this[index];
                    base.SetItem(index, item);

                    System.Windows.Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                    {
                        try
                        {
                            lock (LockRefresh)
                            {
                                if (CollectionChanged != null)
                                {
                                    // The argument order is new item, old item, index. The view
                                    // swaps the entry in place rather than reloading the list.
                                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
            }
        }
        /// <summary>
        /// Queues a Reset without touching the items. It is the partner of AddRangeNoRefresh and
        /// can also be called to force a full re-read after changes that raised no event.
        /// </summary>
        public void ResetRefresh()
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // The lock is taken only inside the callback. A mutation on another thread
                        // that runs before the callback is therefore included in the reload.
                        lock (LockRefresh)
                        {
                            NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                            if (CollectionChanged != null)
                            {
                                this.CollectionChanged(this, e);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
                    }
                }));
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Server);
            }
        }
    }

    /// <summary>
    /// Always returns null, whatever the input.
    /// </summary>
    public class IListSum: IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Both branches return null. A null parameter makes ToString throw, the catch also
                // returns null, and so the binding receives null in every case.
                if (values.Count() > 2 && !string.IsNullOrWhiteSpace(parameter.ToString()))
                {
                    return null;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
