/*
 * Keeps a dictionary whose entries also have a position. A hash lookup finds entries by key, and a
 * parallel list holds the same pairs in insertion order or in the order of the last Sort. Add and
 * Remove update both stores so they stay in step. Enumeration, Keys, Values, CopyTo and the
 * integer indexer all read the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace HardCore.Collections.Generic {
	public class OrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IEnumerable<KeyValuePair<TKey, TValue>> {
		/// <summary>
		/// Each key maps to the same pair that is stored in sorted, which Remove uses to find the
		/// list entry.
		/// </summary>
		private Dictionary<TKey, KeyValuePair<TKey, TValue>> lookup = new Dictionary<TKey, KeyValuePair<TKey, TValue>>();
		private List<KeyValuePair<TKey, TValue>>             sorted = new List<KeyValuePair<TKey, TValue>>();

		/// <summary>
		/// Indexes from zero in list order, so after adding a and then b, index 1 returns b's
		/// value.
		/// </summary>
		public TValue this[int index] {
			get { return sorted[index].Value; }
		}

		#region List-like Members

		/// <summary>
		/// Orders entries by key with the default comparer; later Adds still append at the end.
		/// </summary>
		public void Sort() {
			sorted.Sort((e1, e2) => Comparer<TKey>.Default.Compare(e1.Key, e2.Key));
		}
		public void Sort(Comparison<KeyValuePair<TKey, TValue>> comparison) {
			sorted.Sort((e1, e2) => comparison(new KeyValuePair<TKey, TValue>(e1.Key, e1.Value),
			                                   new KeyValuePair<TKey, TValue>(e2.Key, e2.Value)));
		}
		public void Sort(IComparer<KeyValuePair<TKey, TValue>> comparer) {
			sorted.Sort((e1, e2) => comparer.Compare(new KeyValuePair<TKey, TValue>(e1.Key, e1.Value),
			                                         new KeyValuePair<TKey, TValue>(e2.Key, e2.Value)));
		}

		#endregion

		#region Dictionary-like Members

		public TValue this[TKey key] {
			get { return lookup[key].Value; }
			// Setting an existing key to a different value removes and re-adds it, which moves it
			// to the end: with order a, b, c, a new value for a gives b, c, a. Setting an equal
			// value leaves the order unchanged.
			set {
				bool redo = false;
				KeyValuePair<TKey, TValue> element;
				if(lookup.TryGetValue(key, out element)) {
					if(! EqualityComparer<TValue>.Default.Equals(element.Value, value)) {
						Remove(key);
						redo = true;
					}
				} else {
					redo = true;
				}
				if(redo) {
					Add(key, value);
				}
			}
		}

		public bool TryGetValue(TKey key, out TValue value) {
			KeyValuePair<TKey, TValue> element;
			if(lookup.TryGetValue(key, out element)) {
				value = element.Value;
				return true;
			} else {
				value = default(TValue);
				return false;
			}
		}

		/// <summary>
		/// Both properties build a new list on each call, so changes to these lists do not reach
		/// the dictionary.
		/// </summary>
		public ICollection<TKey>   Keys   { get { return sorted.ConvertAll(element => element.Key);    } }
		public ICollection<TValue> Values { get { return sorted.ConvertAll(element => element.Value);  } }

		public void Add(TKey key, TValue value) {
			KeyValuePair<TKey, TValue> element = new KeyValuePair<TKey, TValue>(key, value);
			// lookup.Add runs first, so a duplicate key throws before the list is changed.
			lookup.Add(key, element);
			sorted.Add(element);
		}

		public bool ContainsKey(TKey key) {
			return lookup.ContainsKey(key);
		}

		public bool Remove(TKey key) {
			KeyValuePair<TKey, TValue> element;
			if(lookup.TryGetValue(key, out element)) {
				// The list scan compares whole pairs; a miss means the two stores disagree.
				if(! sorted.Remove(element)) {
					string message = String.Format("{0} internal operation error: Key '{1}' is found in the lookup table, but not in the list of elements!",
					                               GetType().FullName, key);
					throw new InvalidOperationException(message);
				}
				lookup.Remove(key);
				return true;
			} else {
				return false;
			}
		}

		public int  Count    { get { return lookup.Count; } }
		public bool IsReadOnly { get { return false; } }

		public void Clear() {
			lookup.Clear();
			sorted.Clear();
		}

		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> element) {
			Add(element.Key, element.Value);
		}

		/// <summary>
		/// Like Contains below, this matches by key alone and ignores the pair's value.
		/// </summary>
		bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> element) {
			return Remove(element.Key);
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> element) {
			return ContainsKey(element.Key);
		}

		void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
			foreach(KeyValuePair<TKey, TValue> element in sorted) {
				array.SetValue(element, arrayIndex);
				++arrayIndex;
			}
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
 			// Enumerates the list, so the order matches the integer indexer.
 			return sorted.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public override string ToString() {
			return "Count = " + Count;
		}

		#endregion
	}
}
