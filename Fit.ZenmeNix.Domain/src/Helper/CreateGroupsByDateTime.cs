/*
 * Splits a time-ordered collection into consecutive groups, aiming to cut at the largest time gaps
 * between neighbouring items. Execute first asks CreateGroups for a split into exactly
 * maxNoOfGroups groups at the biggest gaps, with every group within the size bounds. If that
 * fails, it cuts the items into near-equal chunks and then re-cuts each adjacent pair of chunks at
 * a gap of their own. Items keep their input order throughout; only the cut points move.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fit.ZenmeNix.Domain.Helper
{
	public static class CreateGroupsByDateTime
	{
		
		public static List<List<GroupableByDateTime<T>>> Execute<T>(ICollection<GroupableByDateTime<T>> items, Int32 maxNoOfGroups, Int32 minNoOfItemsPerPage, Int32 maxNoOfItemsPerPage)
		{
			var result = CreateGroups(items, maxNoOfGroups, minNoOfItemsPerPage, maxNoOfItemsPerPage, false);
			if (result != null)
			{
				return result;
			}

			// Fallback: each chunk takes the ceiling of remaining items over remaining groups, so
			// 10 items in 3 groups give 4, 3, 3. With fewer items than groups the loop stops
			// early, so 2 items in 3 groups give 1, 1.
			result = new List<List<GroupableByDateTime<T>>>();
			var items2 = items.ToList();
			var _maxNoOfGroups = maxNoOfGroups;

			while (items2.Count > 0)
			{
				var group = items2.Count / _maxNoOfGroups;
				if (items2.Count % _maxNoOfGroups > 0)
				{
					group++;
				}
				_maxNoOfGroups--;
			
				var list = new List<GroupableByDateTime<T>>();
				group = Math.Min(items2.Count, group);
				list.AddRange(items2.Take(group).ToList());
				items2.RemoveRange(0, group);
				result.Add(list);
			}

			// Left to right, each neighbouring pair is merged and cut again into two. listA and
			// listB are the lists held in result, so the new contents of listB feed into the next
			// pair.
			for (var i = 0; i < result.Count-1; i++)
			{
				var listA = result[i];
				var listB = result[i + 1];
				var list = new List<GroupableByDateTime<T>>();
				list.AddRange(listA);
				list.AddRange(listB);

				var children = CreateGroups(list, 2, minNoOfItemsPerPage, maxNoOfItemsPerPage,true);
				if (children == null)
				{
					// With the minimum relaxed to 1, any cut that leaves both sides non-empty and
					// within the maximum is accepted.
					children = CreateGroups(list, 2, 1, maxNoOfItemsPerPage, true);
				}

				listA.Clear();
				listA.AddRange(children[0]);
				listB.Clear();
				listB.AddRange(children[1]);
			}
		
			return result;
		}

		/// <summary>
		/// Ranks each item's gap to its predecessor, with the first item's gap being zero and rank
		/// 0 the largest gap. It then opens a group at each item whose rank lies in [i, i +
		/// noOfGroup - 1), which means the noOfGroup - 1 largest gaps after skipping the i largest.
		/// With acceptErrors it raises i until some split gives exactly noOfGroup groups within the
		/// size bounds; otherwise it stops after the first try.
		/// </summary>
		static List<List<GroupableByDateTime<T>>> CreateGroups<T>(ICollection<GroupableByDateTime<T>> items, Int32 noOfGroup, Int32 minNoOfItemsPerPage, Int32 maxNoOfItemsPerPage, bool acceptErrors)
		{
			DateTime? prev = DateTime.MinValue;
			var infos = new List<GroupableByDateTimeInfo<T>>();

			foreach (var item in items)
			{
				var dt = item.DateTime;
				if (prev == DateTime.MinValue)
				{
					prev = dt;
				}
				
				var diff = dt - prev;
				if (prev > dt)
				{
					diff = prev - dt;
				}
				var info = new GroupableByDateTimeInfo<T>
				{
					Item = item,
					DiffFromPrevDateTime = diff.Value,
					Index = infos.Count,
				};
				infos.Add(info);

				prev = dt;
			}
			
			// Sorts the gaps from largest to smallest.
			infos.Sort((a,b) => b.DiffFromPrevDateTime.CompareTo(a.DiffFromPrevDateTime));
			int i = 0;
			foreach (var item in infos)
			{
				item.ByDiffIndex = i++;
			}
			
			// Index is unique, so this restores input order exactly.
			infos.Sort((a, b) => a.Index-b.Index);

			i = 0;
			while (i < items.Count)
			{
				var result = new List<List<GroupableByDateTime<T>>>();
				List<GroupableByDateTime<T>> current = null;
				foreach (var item in infos)
				{
					if ((item.ByDiffIndex >= i && item.ByDiffIndex < noOfGroup - 1 + i) || result.Count == 0)
					{
						current = new List<GroupableByDateTime<T>>();
						result.Add(current);
					}
					current.Add(item.Item);
				}

				if (result.Count == noOfGroup)
				{
					//teszteljük, hogy rendben van-e
					var accepted = result.All(x => x.Count >= minNoOfItemsPerPage && x.Count <= maxNoOfItemsPerPage);
					if (accepted)
					{
						return result;
					}
				}

				if(acceptErrors)
				{
					i++;
				}
				else
				{
					return null;
				}
			}

			return null;
		}

		public class GroupableByDateTime<T>
		{
			public GroupableByDateTime(T item, DateTime dateTime)
			{
				Item = item;
				DateTime = dateTime;
			}

			public DateTime DateTime { get; private set; }
			public T Item { get; private set; }
		}

		class GroupableByDateTimeInfo<T>
		{
			public int ByDiffIndex, Index;
			public TimeSpan DiffFromPrevDateTime;
			public GroupableByDateTime<T> Item;

			public override string ToString()
			{
				return "ByDiffIndex: " + ByDiffIndex;
			}
		}
	}
}
