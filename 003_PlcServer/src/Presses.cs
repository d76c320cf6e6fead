/*
 * Collection of press items in the plcserverpresses datastore, indexed by press id through
 * ByPressId.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace PlcServer
{
	public class Presses : OfItems<Press, Press.Model>
	{
		private API API { get; }

		public Presses(API api) : base(api.WEBSITE, Press.TableName)
		{
			API = api;

			this.ByPressId = this.Lookups.Create(i => i.PressId);
		}

		public Selmelio.Database.Collections.OfItems<Press>.OfItemsLookup<int> ByPressId { get; }

		public override Press CreateInstance(DatastoreItem datastoreItem)
		{
			return new Press(datastoreItem);
		}

		private object GetOrCreateLocker = new object();

		/// <summary>
		/// The second lookup under the lock stops two threads that ask for the same new id from
		/// creating two presses.
		/// </summary>
		internal Press GetOrCreate(int id)
		{
			if (this.ByPressId.TryGetValue(id, out Press? press))
			{
				return press;
			}

			lock (GetOrCreateLocker)
			{
				if (this.ByPressId.TryGetValue(id, out press))
				{
					return press;
				}

				return Create(new Press.Model(id));
			}
		}
	}
}
