/*
 * Models a named, ordered group of shortcuts whose Index values form the sequence 1..n, both among
 * groups and among the shortcuts inside a group. The constructor wires the shortcut collection so
 * that adding a shortcut appends it at the end and removing one closes the gap. SendLeft and
 * SendRight move a group by exchanging Index values with its neighbour in the context's group
 * list. Property setters validate and raise change notifications, and InformLinkIndexChanged lets
 * a shortcut tell its group that the order of Links changed.
 */
using System.Linq;
using System;
using Zalsabex.BusinessCore;
using Zalsabex.Stasy;
using Zalsabex.Stasy.SyncProvider;

namespace Zalsabex.RocketLaunch.Data
{
	/// <summary>
	/// Specify the subset of LinkContainer's properties that you want to include in the generated Sync-Bundles. In order to improve performance, you should
	/// always select the minimum set required by your software.
	/// 
	/// Example: [IncludeInSerialization]     int    _quantity;      // Only the value of primitive typed fields, marked with the [IncludeInSerialization] attribute will be included in the Sync-File.
	/// </summary>
	public class LinkContainer : BusinessObjectBase<LinkContainer>
	{
		[IncludeInSerialization]
		internal Guid _id = Guid.NewGuid();

		/// <summary>
		/// Gets the business context. Not meant for client code
		/// </summary>
		[BusinessContext]
		private ApplicationContext Context { get; set; }

		/// <summary>
		/// Gets LinkContainer's primary key
		/// </summary>
		[PrimaryKey]
		public Guid ID
		{
			get { return _id; }
		}

		[IncludeInSerialization]
		internal string _name = string.Empty;

		/// <summary>
		/// Accesses a LinkContainer object's Name property
		/// </summary>
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				Validate();

				SendPropertyChanged("Name");
			}
		}

		[IncludeInSerialization]
		internal int _index = 0;

		/// <summary>
		/// Accesses a LinkContainer object's Index property
		/// </summary>
		public int Index
		{
			get { return _index; }
			set
			{
				_index = value;
				Validate();

				SendPropertyChanged("Index");
			}
		}


		/// <summary>
		/// Compositions
		/// </summary>
		public LinkContainer()
		{
			this.Links = new CompositeCollection<Link>();
			// Before each add, the new shortcut is placed last: with existing Index values 1,
			// 2, 3 it gets 4, and in an empty group it gets 1.
			this.Links.BeforeAdd += delegate(object s, EntityChangingEventArgs<Link> e)
			{
				if (this.Links.Any())
				{
					e.Entity.Index = this.Links.Max(it => it.Index) + 1;
				}
				else
				{
					e.Entity.Index = 1;
				}
			};
			// Before each remove, the remaining shortcuts are renumbered from 1 in their
			// current order, skipping the one being removed, so indexes 1, 2, 3 with 2 removed
			// become 1, 2.
			this.Links.BeforeRemove += delegate(object s, EntityChangingEventArgs<Link> e)
			{
				int index = 1;
				foreach (Link link in from it in this.Links
									  where it != e.Entity
									  orderby it.Index
									  select it)
				{
					link.Index = index;
					index++;
				}
			};
		}

		/// <summary>
		/// Accesses the Links
		/// </summary>
		public CompositeCollection<Link> Links { get; private set; }

		public void SendLeft()
		{
			this.TrySwitchPositions(this.Index - 1);
		}

		public void SendRight()
		{
			this.TrySwitchPositions(this.Index);
		}

		/// <summary>
		/// leftIndex names the left member of the pair to swap, which is leftIndex and leftIndex +
		/// 1, so SendLeft on Index 3 swaps 2 and 3 and SendRight on Index 3 swaps 3 and 4. The
		/// guards require 1 &lt;= leftIndex &lt; count, so the first group never moves left and the
		/// last never moves right. Single needs the indexes to be unique and contiguous, otherwise
		/// it throws.
		/// </summary>
		private void TrySwitchPositions(int leftIndex)
		{
			if (leftIndex >= this.Context.LinkContainers.Count())
			{
				return;
			}
			if (leftIndex <= 0)
			{
				return;
			}

			var left = this.Context.LinkContainers.Single(it => it.Index == leftIndex);
			var right = this.Context.LinkContainers.Single(it => it.Index == leftIndex + 1);
			left.Index += 1;
			right.Index -= 1;
		}

		public void InformLinkIndexChanged()
		{
			this.SendPropertyChanged("Links");
		}

		/// <summary>
		/// Short descriptive name of LinkContainer
		/// </summary>
		public override string Descriptor
		{
			get { return this.Name; }
		}

		/// <summary>
		/// Returns a meaningful string for debugging
		/// </summary>
		public override string ToString()
		{
			return Descriptor;
		}
	}
}
