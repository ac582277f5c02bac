using System;
using System.Collections;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Processes.Gap
{
	/// <summary>
	/// Encapsulates a custom collection of CrossCheckItem objects
	/// </summary>
    public class CrossCheckList : ICollection<CrossCheckItem>, ICollection<string>
    {
        /// <summary>
        /// Created lazily by the first Add, so every member must handle a null dictionary; keys are
        /// task names, so each task holds at most one item.
        /// </summary>
        private Dictionary<string, CrossCheckItem> _results;

        #region Overrides and Inherits from ICollection<CrossCheckItem>

		/// <summary>
		/// Return the CrossCheckItem with the specifed task name
		/// (returns null)
		/// </summary>
		/// <param name="taskName"></param>
		/// <returns></returns>
        public CrossCheckItem this[string taskName]
        {
            get
            {
                // Returns null only while nothing has been added; once the dictionary exists, an
                // unknown task name throws KeyNotFoundException instead of returning null.
                return this._results == null ? null : this._results[taskName];
            }
        }

		/// <summary>
		/// Add a CrossCheckItem to the collection
		/// </summary>
		/// <param name="item"></param>
        public void Add(CrossCheckItem item)
        {
            if (this._results == null)
            {
                this._results = new Dictionary<string, CrossCheckItem>();
            }

            // Keyed by item.TaskName, so adding a second item for the same task throws
            // ArgumentException, and a null item throws NullReferenceException here.
            this._results.Add(item.TaskName, item);
        }

		/// <summary>
		/// Clear the collection
		/// </summary>
        public void Clear()
        {
            // Clearing keeps the dictionary allocated, so after Clear the indexer throws for
            // unknown names rather than returning null.
            if (this._results != null)
            {
                this._results.Clear();
            }
        }

		/// <summary>
		/// Check that a CrossCheckItem is present in the collection
		/// </summary>
		/// <param name="item">The CrossCheckItem in question.</param>
		/// <returns>Boolean value stating wether the CrossCheckItem exists in the collection.</returns>
        public bool Contains(CrossCheckItem item)
        {
            // Compares values with the dictionary's value comparison, a linear scan over all items
            // rather than a key lookup.
            return this._results != null && this._results.ContainsValue(item);
        }

        /// <summary>
        /// (throws Exception)
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        /// <exception cref="System.NotSupportedException">Always thrown.</exception>
        public void CopyTo(CrossCheckItem[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

		/// <summary>
		/// Returns the number of CrossCheckItems in the collection.
		/// Returns 0 if none are present.
		/// </summary>
        public int Count
        {
            get
            {
				return this._results == null ? 0 : this._results.Count;
            }
        }

        /// <summary>
        /// (throws Exception)
        /// </summary>
        /// <exception cref="System.NotSupportedException">Always thrown.</exception>
        public bool IsReadOnly
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// (throws Exception)
        /// </summary>
        /// <exception cref="System.NotSupportedException">Always thrown.</exception>
        public bool Remove(CrossCheckItem item)
        {
            throw new NotSupportedException();
        }

		/// <summary>
		/// Returns an IEnumerator <CrossCheckItem>
		/// </summary>
		/// <returns>IEnumerator</returns>
        public IEnumerator<CrossCheckItem> GetEnumerator()
        {
			// Before the first Add an empty list's enumerator is returned, so a foreach over a
			// never-filled list loops zero times.
			return this._results == null ? ((IEnumerable<CrossCheckItem>)new CrossCheckItem[0]).GetEnumerator() : this._results.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._results == null ? new CrossCheckItem[0].GetEnumerator() : this._results.Values.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// (throws Exception)
        /// </summary>
        /// <param name="item"></param>
        /// <exception cref="System.NotSupportedException">Always thrown.</exception>
        public void Add(string item)
        {
            throw new NotSupportedException();
        }

        #region Overrides and Inherits from ICollection<string>

		/// <summary>
		/// Indicates that a CrossCheck coordinate has been added for the specified string. 
		/// Returns the indicator result. 
		/// </summary>
		/// <param name="taskName">The taskname to search for.</param>
		/// <returns>Boolean value for wether a result(indicator) has been added to the collection</returns>
        public bool Contains(string taskName)
        {
            // This string overload finds an item by task name in constant time, unlike
            // Contains(CrossCheckItem).
            return this._results != null && this._results.ContainsKey(taskName);
        }

        /// <summary>
        /// (throws Exception)
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        /// <exception cref="System.NotSupportedException">Always thrown.</exception>
        public void CopyTo(string[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

		/// <summary>
		/// Removes the item from the collection.
		/// </summary>
		/// <param name="taskName">Name of task to remove.</param>
		/// <returns>True on success, else False.</returns>
        public bool Remove(string taskName)
        {
            // Removal is only possible by task name; Remove(CrossCheckItem) always throws.
            return this._results != null && this._results.Remove(taskName);
        }

		/// <summary>
		/// Returns the generic collection as an enumerator.
		/// </summary>
		/// <returns>Description</returns>
        IEnumerator<string> IEnumerable<string>.GetEnumerator()
        {
            // Enumerates task names through the ICollection<string> view; like the item
            // enumerator, it is empty before the first Add.
            return this._results == null ? ((IEnumerable<string>)new string[0]).GetEnumerator() : this._results.Keys.GetEnumerator();
        }
        #endregion       
    }
}
