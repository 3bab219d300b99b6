/*
 * Abstract base for named items with a nullable selection flag; subclasses implement both
 * properties and call the protected raisers to notify listeners.
 */
using System;
using System.ComponentModel;

namespace Daldenor.Jalsanor.Tools
{
    public abstract class SelectableEntityWrapperBase : INotifyPropertyChanged
    {
        /// <summary>
        /// A public delegate field rather than an event, so outside code can invoke or replace it;
        /// the no-op start lets it be invoked without subscribers.
        /// </summary>
        public EventHandler<IsSelectedChangedEventArgs> IsSelectedChangedEvent = (sender, args) => { };
        public event PropertyChangedEventHandler PropertyChanged = (sender, args) => { };

        public abstract string Name { get; }
        public abstract bool? IsSelected { get; set; }

        protected void RaiseOnSelectedChangedEvent()
        {
            // The arguments carry no data, so handlers must read IsSelected from the sender.
            IsSelectedChangedEvent(this, new IsSelectedChangedEventArgs());
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public class IsSelectedChangedEventArgs : EventArgs
        {
        }
    }
}
