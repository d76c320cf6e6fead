/*
 * Creates twelve tab objects for one datastore, numbered 1 to 12, all built at once in the
 * constructor. The All property returns them as an array in number order. Each tab is given the
 * shared datastore and its own number.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan;

public class DatastoreTabs
{
	private Datastore Datastore { get; }

	public DatastoreTabs(Datastore datastore)
	{
		Datastore = datastore;
		Tab1 = new DatastoreTab(Datastore, 1);
		Tab2 = new DatastoreTab(Datastore, 2);
		Tab3 = new DatastoreTab(Datastore, 3);
		Tab4 = new DatastoreTab(Datastore, 4);
		Tab5 = new DatastoreTab(Datastore, 5);
		Tab6 = new DatastoreTab(Datastore, 6);
		Tab7 = new DatastoreTab(Datastore, 7);
		Tab8 = new DatastoreTab(Datastore, 8);
		Tab9 = new DatastoreTab(Datastore, 9);
		Tab10 = new DatastoreTab(Datastore, 10);
		Tab11 = new DatastoreTab(Datastore, 11);
		Tab12 = new DatastoreTab(Datastore, 12);
		// Created after all twelve properties are assigned, so the array AllGetter builds never
		// holds an unassigned tab.
		_All = new(AllGetter);
	}


	private Cached<DatastoreTab[]> _All { get; }
	public DatastoreTab[] All => _All.Value;
	private DatastoreTab[] AllGetter() => new[] { Tab1, Tab2, Tab3, Tab4, Tab5, Tab6, Tab7, Tab8, Tab9, Tab10, Tab11, Tab12 };

	public DatastoreTab Tab1 { get; }
	public DatastoreTab Tab2 { get; }
	public DatastoreTab Tab3 { get; }
	public DatastoreTab Tab4 { get; }
	public DatastoreTab Tab5 { get; }
	public DatastoreTab Tab6 { get; }
	public DatastoreTab Tab7 { get; }
	public DatastoreTab Tab8 { get; }
	public DatastoreTab Tab9 { get; }
	public DatastoreTab Tab10 { get; }
	public DatastoreTab Tab11 { get; }
	public DatastoreTab Tab12 { get; }
}
