/*
 * Keeps an observable list of GoalViewModel items, ordered by Goal, in step with
 * DatabaseAccessLayer, and exposes the summed Cost of items not marked Done. LoadItemsAsync fills
 * the list once per instance. AddItemAsync and DeleteItemAsync write to the database first and
 * only then change the list. Each change ends by raising a TotalCost notice. Every item added gets
 * Parent set to this view model. TotalCost is recomputed on every read, so bound views refresh
 * only when UpdateTotalCost raises PropertyChanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using KellermanSoftware.WinRTDemo.DataAccess;

namespace KellermanSoftware.WinRTDemo.ViewModels
{
    public class MainViewModel : INotifyPropertyChanged
    {
        public MainViewModel()
        {
            Items = new ObservableCollection<GoalViewModel>();
        }

        /// <summary>
	    /// Gets the Goals entities collection.
	    /// </summary>
	    public ObservableCollection<GoalViewModel> Items { get; private set; }

        /// <summary>
        /// Cleared only after a load completes, so repeat calls add no duplicates, while a failed
        /// database call leaves it true for a retry.
        /// </summary>
        private bool _isFirstLoad = true;

        /// <summary>
        /// Loads the entities from the database into the Items property.
        /// </summary>
        public async Task LoadItemsAsync()
        {
			//It is not necessary to load the data every time we go back here
			if (_isFirstLoad)
			{
				//Load the entities from the database
				var goalModels = await DatabaseAccessLayer.LoadItemsAsync();

				//Iterate the entities and add them to the collection
				//so they will be displayed in the UI
				foreach (GoalViewModel item in goalModels.OrderBy(x => x.Goal))
				{
					item.Parent = this;
					Items.Add(item);
				}

				// One notice covers the whole batch.
				UpdateTotalCost();

				_isFirstLoad = false;

			}

        }

	    public async Task AddItemAsync(GoalViewModel item)
        {
			//Save the entity to the database
			await DatabaseAccessLayer.SaveItemAsync(item);

			//Add the entity to the collection
			item.Parent = this;
			Items.Add(item);

			// Add appends at the end, and the sort moves the item to its Goal position.
			SortItems();
			UpdateTotalCost();
		}

	    public void SortItems()
	    {
		    // The ordered copy is taken first so Items can be reordered in place; for Items [C, A,
		    // B], i=0 moves A from 1 to 0 giving [A, C, B], then i=1 moves B from 2 to 1.
		    var itemsToSort = Items.OrderBy(item => item.Goal).ToList();
			for (int i = 0; i < itemsToSort.Count; i++)
				Items.Move(Items.IndexOf(itemsToSort[i]), i);
	    }

		public async Task DeleteItemAsync(GoalViewModel item)
        {
            //Delete the entity from the database
            await DatabaseAccessLayer.DeleteItemAsync(item);

            //Remove the entity from the collection
            Items.Remove(item);

	        UpdateTotalCost();
        }

		public void UpdateTotalCost()
		{
			NotifyPropertyChanged("TotalCost");
		}

	    public double TotalCost
	    {
		    // With costs 10 (open), 5 (done) and 3 (open) this returns 13; an empty list gives 0.
		    get { return Items.Where(item => !item.Done).Sum(item => item.Cost); }
	    }

        #region Notification Methods

        /// <summary>
        /// Multicast event for property change notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners.  This
        /// value is optional and can be provided automatically when invoked from compilers
        /// that support <see cref="CallerMemberNameAttribute"/>.</param>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var eventHandler = this.PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
