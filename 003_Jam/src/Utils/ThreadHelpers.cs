/*
 * Provides a blocking delay that keeps the Windows Forms message queue running, a proxy that
 * re-raises a wrapped object's PropertyChanged event with itself as sender, and an ArrayList
 * subclass that raises Changed after each modifying member. Both event-raising classes keep their
 * subscribers in a private delegate field. They update that field in add and remove accessors
 * through a compare-and-swap loop, so concurrent subscriptions do not overwrite each other.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;

namespace Jam.Utils
{   
    [Obsolete("Use tasks instead. 04.01.2016")]   
    public static class ThreadHelpers
    {
        /// <summary>
        /// Waits by polling Environment.TickCount; each pass sleeps about 5 ms and then calls
        /// Application.DoEvents, so queued window messages and their handlers run during the wait.
        /// With start at 1000 and milliSeconds at 200, the loop ends once TickCount reaches 1200,
        /// after up to about 40 passes; zero or a negative value returns without looping.
        /// </summary>
        public static void Delay(int milliSeconds)

        {

            int start = System.Environment.TickCount;

            while (Environment.TickCount < start + milliSeconds) 
            {Thread.Sleep(5); Application.DoEvents(); };
        }


    }

    [Obsolete("Adopt if you use this class. 04.01.2016")]   
    public class ProxyNotifyPropertyChange<T> : INotifyPropertyChanged where T : INotifyPropertyChanged
{
    // The single handler attached to the encapsulated object's
    // PropertyChanged event.
    PropertyChangedEventHandler PropertyChangedEventHandler;
 
    // In the setter for Encapsulated the handler is detached from the
    // previous object and attached to the new one.
    T _encapsulatedObject;
    public T Encapsulated
    {
        get { return _encapsulatedObject; }
        // Detaching from the old object before attaching to the new one keeps exactly one
        // subscription, even when the same object is assigned again; null leaves the proxy
        // attached to nothing.
        set {
            if (_encapsulatedObject != null)
                _encapsulatedObject.PropertyChanged
                    -= PropertyChangedEventHandler;
            _encapsulatedObject = value;
            if (_encapsulatedObject != null)
                _encapsulatedObject.PropertyChanged
                    += PropertyChangedEventHandler;
        }
    }
 
    PropertyChangedEventHandler _PropertyChanged;

    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            PropertyChangedEventHandler handler = _PropertyChanged;
            PropertyChangedEventHandler comparand;
            PropertyChangedEventHandler newHandler;
            do
            {
                comparand = handler;
                newHandler = (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                // CompareExchange stores newHandler only if the field still holds comparand, and
                // returns the field's value either way. If another thread changed the field
                // meanwhile, the returned value differs, becomes the next comparand, and the
                // combination is rebuilt from it so that thread's change is kept.
                handler = Interlocked.CompareExchange(ref _PropertyChanged, newHandler, comparand);
                if ((object)handler == (object)comparand) return;
            } while (true);

        }
        remove
        {
            PropertyChangedEventHandler handler = _PropertyChanged;
            PropertyChangedEventHandler comparand;
            PropertyChangedEventHandler newHandler;
            do
            {
                comparand = handler;
                // Delegate.Remove drops the last matching occurrence of value; if value is not
                // attached, the delegate is unchanged and the exchange writes the same value back.
                newHandler = (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
                handler = Interlocked.CompareExchange(ref _PropertyChanged, newHandler, comparand);
                if ((object)handler == (object)comparand) return;
            } while (true);
        }
    }
 
    // Forwards the encapsulated object's event with this proxy as sender.
    void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Copying the field into a local means a handler removed by another thread after the null
        // check cannot leave a null delegate to be invoked.
        PropertyChangedEventHandler handler = _PropertyChanged;
        if (handler != null)
            handler(this, e);
    }
 
    // The constructor creates the single handler that is attached to the
    // encapsulated object's PropertyChanged event.
    public ProxyNotifyPropertyChange()
    {
        // Created once so the Encapsulated setter adds and removes one and the same delegate.
        PropertyChangedEventHandler = new PropertyChangedEventHandler(OnPropertyChanged);
    }
}







/// <summary>
/// Use ObservableCollection instead. 04.01.2016
/// </summary>
[Obsolete("Use ObservableCollection instead. 04.01.2016")]   
public class ArrayListWithEvents : System.Collections.ArrayList {

    // Add delegate and event to get notified when the list has changed
    private ChangedEventHandler _Changed;

    public event ChangedEventHandler Changed
    {
        add
        {
            // Same compare-and-swap scheme as the proxy's PropertyChanged accessors, applied to
            // the Changed delegate.
            ChangedEventHandler handler = _Changed;
            ChangedEventHandler comparand;
            ChangedEventHandler newHandler;
            do
            {
                comparand = handler;
                newHandler = (ChangedEventHandler)Delegate.Combine(comparand, value);
                handler = Interlocked.CompareExchange(ref _Changed, newHandler, comparand);
                if ((object)handler == (object)comparand) return;
            } while (true);
        }
        remove
        {
            ChangedEventHandler handler = _Changed;
            ChangedEventHandler comparand;
            ChangedEventHandler newHandler;
            // Loop until _Changed is set without a conflict with another thread.
            do
            {
                comparand = handler;
                newHandler=(ChangedEventHandler)Delegate.Remove(comparand, value);
                handler = Interlocked.CompareExchange(ref _Changed, newHandler, comparand);
                if ((object)handler == (object)comparand) return;
            } while (true);
        
        }

    }

    // Each modifying member calls the base implementation and raises the event
    public override object this[int index] {
        set {
            // An exception from the base call, such as an index out of range, skips the event; on
            // success Changed is raised even when nothing changed, as with Remove of an absent
            // item or Clear on an empty list.
            base[index] = value;
            OnChanged(EventArgs.Empty);
        }
    }
    public override int Add(object value) {
        int Result = base.Add(value);
        OnChanged(EventArgs.Empty);
        return Result;
    }
    public override void AddRange(System.Collections.ICollection c) {
        base.AddRange(c);
        OnChanged(EventArgs.Empty);
    }
    public override void Clear() {
        base.Clear();
        OnChanged(EventArgs.Empty);
    }
    public override void Insert(int index, object value) {
        base.Insert(index, value);
        OnChanged(EventArgs.Empty);
    }
    public override void InsertRange(int index, System.Collections.ICollection c) {
        base.InsertRange(index, c);
        OnChanged(EventArgs.Empty);
    }
    public override void Remove(object value) {
        base.Remove(value);
        OnChanged(EventArgs.Empty);
    }
    public override void RemoveAt(int index) {
        base.RemoveAt(index);
        OnChanged(EventArgs.Empty);
    }
    public override void RemoveRange(int index, int count) {
        base.RemoveRange(index, count);
        OnChanged(EventArgs.Empty);
    }
    public override void Reverse() {
        base.Reverse();
        OnChanged(EventArgs.Empty);
    }
    public override void Reverse(int index, int count) {
        base.Reverse(index, count);
        OnChanged(EventArgs.Empty);
    }
    public override void SetRange(int index, System.Collections.ICollection c) {
        base.SetRange(index, c);
        OnChanged(EventArgs.Empty);
    }
    public override void Sort() {
        base.Sort();
        OnChanged(EventArgs.Empty);
    }
    public override void Sort(int index, int count, System.Collections.IComparer comparer) {
        base.Sort(index, count, comparer);
        OnChanged(EventArgs.Empty);
    }
    public override void Sort(System.Collections.IComparer comparer) {
        base.Sort(comparer);
        OnChanged(EventArgs.Empty);
    }
    // If somebody's registered to listen, raise the event
    protected virtual void OnChanged(EventArgs e) {
        // Handlers get this list as sender and no detail of the change, so they must reread the
        // list to learn its contents.
        if (_Changed != null)
        {
            _Changed(this, e);
        }
    }
}
}
