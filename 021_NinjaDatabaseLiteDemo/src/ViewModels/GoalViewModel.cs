/*
 * Holds one bucket-list goal for data binding, raising PropertyChanged only when a value really
 * changes. Two flags decide what Save sends to DatabaseAccessLayer. A new goal is added and then
 * marked old, later saves update it, and after Delete the next save removes it. Clone copies
 * fields directly, so it raises no events and keeps the same Id, which makes the copy equal to the
 * original.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NinjaDatabaseLite.Demo.DataAccess;

namespace NinjaDatabaseLite.Demo.ViewModels
{
    /// <summary>
    /// One goal of the bucket list. New until saved once (or loaded); Delete marks it and Save then removes
    /// it from the database. Goals are the same goal when their Id is.
    /// </summary>
    public class GoalViewModel : INotifyPropertyChanged
    {
        private string _goal;
        private GoalPriority _priority = GoalPriority.Medium;
        private decimal _cost;
        private bool _done;
        /// <summary>
        /// Stays true until Save adds the goal or a loader calls MarkOld.
        /// </summary>
        private bool _isNew = true;
        private bool _isDeleted;

        public GoalViewModel()
        {
            // Every new goal gets a fresh Guid; a goal loaded from storage can overwrite it
            // through the Id setter.
            Id = Guid.NewGuid();
        }

        public Guid Id { get; set; }

        public string Goal
        {
            get { return _goal; }
            set
            {
                if (value != _goal)
                {
                    _goal = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public GoalPriority Priority
        {
            get { return _priority; }
            set
            {
                if (value != _priority)
                {
                    _priority = value;
                    NotifyPropertyChanged();
                    // PriorityInt has no field of its own, so its change is raised together with
                    // Priority's.
                    NotifyPropertyChanged("PriorityInt");
                }
            }
        }

        /// <summary>
        /// The priority as the index of the priority list
        /// </summary>
        public int PriorityInt
        {
            get { return (int)Priority; }
            // The cast does not check the range: 2 becomes High and 0 becomes Low.
            set { Priority = (GoalPriority)value; }
        }

        public decimal Cost
        {
            get { return _cost; }
            set
            {
                if (value != _cost)
                {
                    _cost = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool Done
        {
            get { return _done; }
            set
            {
                if (value != _done)
                {
                    _done = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsNew
        {
            get { return _isNew; }
        }

        public bool IsValid
        {
            get { return string.IsNullOrEmpty(ValidationMessage); }
        }

        public string ValidationMessage
        {
            // A blank or whitespace-only goal counts as missing. For example, "  " gives "Goal is
            // required" and IsValid is then false. Save does not check it.
            get { return string.IsNullOrWhiteSpace(Goal) ? "Goal is required" : string.Empty; }
        }

        /// <summary>
        /// The goal is in the database
        /// </summary>
        public void MarkOld()
        {
            _isNew = false;
        }

        public GoalViewModel Clone()
        {
            // Setting the fields rather than the properties raises no events, and the copy starts
            // with no PropertyChanged handlers.
            return new GoalViewModel
            {
                Id = Id,
                _goal = _goal,
                _priority = _priority,
                _cost = _cost,
                _done = _done,
                _isNew = _isNew,
                _isDeleted = _isDeleted
            };
        }

        /// <summary>
        /// Adds a new goal, updates an old one, or removes one marked by Delete
        /// </summary>
        public void Save()
        {
            // Deletion wins over newness, so a goal deleted before its first save still goes to
            // DeleteItem; nothing clears _isDeleted.
            if (_isDeleted)
            {
                DatabaseAccessLayer.DeleteItem(this);
            }
            else if (IsNew)
            {
                DatabaseAccessLayer.AddItem(this);
                // MarkOld runs only after AddItem returns. If AddItem throws, the goal stays new
                // and the next Save tries to add it again.
                MarkOld();
            }
            else
            {
                DatabaseAccessLayer.UpdateItem(this);
            }
        }

        public void Delete()
        {
            _isDeleted = true;
        }

        public override bool Equals(object obj)
        {
            var other = obj as GoalViewModel;
            // Equality rests on Id alone, so a goal and its edited clone are equal.
            return other != null && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The local copy keeps a handler removed between the check and the call from causing a
            // null call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
