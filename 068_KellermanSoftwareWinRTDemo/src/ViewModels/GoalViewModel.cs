/*
 * Holds one goal's text, priority, cost and done flag for data binding, and raises PropertyChanged
 * only when a value actually changes. Cost and Done changes also call back to the owning
 * MainViewModel so it can recompute its total. That callback runs only after the owner has set
 * Parent; otherwise it is skipped. Saving hands the whole object to the data access layer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using KellermanSoftware.WinRTDemo.DataAccess;
using KellermanSoftware.WinRTDemo.Models;

namespace KellermanSoftware.WinRTDemo.ViewModels
{
    /// <summary>
    /// ViewModel
    /// </summary>
    public class GoalViewModel : INotifyPropertyChanged
    {
        private string _goal;
        private GoalPriority _priority = GoalPriority.Medium;
        private double _cost = 0;
        private bool _done;
        public GoalViewModel()
        {

        }

        /// <summary>
        /// Assigns the fields directly instead of using the setters, so the copy raises no events
        /// and triggers no total update. Parent is not copied, so the copy stays detached from any
        /// MainViewModel.
        /// </summary>
        public GoalViewModel(GoalViewModel other)
        {
            //Includes database id
            Id = other.Id;
            _goal = other._goal;
            _priority = other._priority;
            _cost = other._cost;
            _done = other._done;

        }

        public long Id { get; set; }

        public string Goal
        {
            get
            {
                return _goal;
            }

            set
            {
                // The equality guard skips events for same-value assignments, which also keeps
                // two-way bindings from echoing a change back and forth.
                if (value != _goal)
                {
                    _goal = value;
                    NotifyPropertyChanged();
                }
            }
        }
            
        public GoalPriority Priority
        {
            get
            {
                return _priority;
            }

            set
            {
                if ((value != _priority))
                {
                    _priority = value;
                    NotifyPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Returns every defined enum value, ordered by underlying value, for a priority picker to
        /// list.
        /// </summary>
        public static IEnumerable<GoalPriority> Priorities
        {
            get
            {
                return Enum.GetValues(typeof(GoalPriority)).Cast<GoalPriority>();
            }
        }

        public double Cost
        {
            get
            {
                return _cost;
            }

            set
            {
                // Uses exact double equality, so assigning 5.0 over 5.0 neither notifies nor
                // recomputes the parent total.
                if (value != _cost)
                {
                    _cost = value;
                    NotifyPropertyChanged();

                    //Notify our parent for a change
                    if (Parent != null)
                    {
                        Parent.UpdateTotalCost();
                    }
                }
            }
        }

        public bool Done
        {
            get
            {
                return _done;
            }

            set
            {
                // A Done change also makes the parent recompute its total, just like a Cost
                // change.
                if (value != _done)
                {
                    _done = value;
                    NotifyPropertyChanged();

                    //Notify our parent for a change
                    if (Parent != null)
                    {
                        Parent.UpdateTotalCost();
                    }
                }
            }
        }
        
        /// <summary>
        /// Set by the owner. While it is null, Cost and Done changes reach bindings only.
        /// </summary>
        internal MainViewModel Parent { get; set; }

        /// <summary>
        /// Returns the data layer's task without awaiting it, so callers must await to see
        /// completion or failure.
        /// </summary>
        public Task SaveAsync()
        {
            return DatabaseAccessLayer.SaveItemAsync(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.
        // The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = null)
        {
            // Copying to a local means an unsubscribe on another thread between the check and the
            // call cannot make the call hit null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
