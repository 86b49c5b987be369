/*
 * Wraps a list and keeps a single OrderedConsumableEnumerator that holds all consumption state.
 * SetAsHead, Unmark and Reset all steer that one enumerator. GetEnumerator returns that same
 * object every time, so every foreach over an instance shares one enumerator and its position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroTia.Utilites
{
	public class OrderedConsumable<T> : IEnumerable<T>
	{
		public IList<T> List { get; set; }

		private OrderedConsumableEnumerator<T> Enumerator { get; set; }

		public OrderedConsumable(IList<T> list)
		{
			List = list;
			// The enumerator is built over the list given here, so assigning the List property
			// later leaves it on the original list.
			Enumerator = new OrderedConsumableEnumerator<T>(List);
		}

		public bool SetAsHead(Func<T, bool> selector)
		{
			var itemToSetToHead = List.FirstOrDefault(selector);
			// Any is checked separately because FirstOrDefault yields default(T) on no match, and
			// that value could itself be in the list, such as a null entry. IndexOf picks the
			// earliest equal item when there are duplicates.
			var indexOfItem = List.Any(selector) ? List.IndexOf(itemToSetToHead) : -1;
			if (indexOfItem != -1)
			{
				var alreadyProcessed = Enumerator.HasProcessed(indexOfItem);
				Enumerator.SetIndexTo(indexOfItem);
				return !alreadyProcessed;
			}
			return false;
		}

		public void Unmark(T item)
		{
			var index = List.IndexOf(item);
			if (index != -1)
			{
				Enumerator.ReProcess(index);
			}
		}

		public void Reset()
		{
			Enumerator.Reset();
		}

		public bool CompletelyConsumed { get { return Enumerator.CompletelyConsumed; } }

		#region IEnumerable Members

		public IEnumerator<T> GetEnumerator()
		{
			return Enumerator;
		}

		System.Collections.IEnumerator
			System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
