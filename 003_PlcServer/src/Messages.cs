/*
 * Wraps the messages table to read rows not yet pushed; the table handle is fetched or created
 * once, when the object is built.
 */
using Selmelio.Core;
using Selmelio.Database.Ado;
using System.Collections.Generic;
using System.Linq;

namespace PlcServer
{
	public class Messages
	{
		private API API { get; }

		public Messages(API api)
		{
			this.API = api;

			Table = this.API.WEBSITE.DATABASE.AdoDatabase.Tables.GetOrCreate(Message.Table);
		}

		private DatabaseTable Table { get; }

		public MessageSendQueue SendQueue => MessageSendQueue.INSTANCE;

		private Message CreateInstance(Selmelio.Database.Record data)
		{
			return new Message(data);
		}

		public IEnumerable<Message> GetUnpushed()
		{
			var condition = new Dictionary<string, string?>()
			{
				{ "ispushed", "0"}
			};

			// Select is deferred, so records become Message objects only as the caller enumerates
			// them.
			var records = this.Table.Query(condition, "id", 3000);

			return records.Select(CreateInstance);
		}
	}
}
