/*
 * Stores and reads PLC messages in the messages table. Model parses a raw packet: each byte
 * becomes a two-character text, and fixed runs of these texts are joined into the press id,
 * counter, type and item count, with six-entry item groups after a ten-entry header. ToCreate
 * gives the row values with ispushed 0, so Messages.GetUnpushed picks the row up. Message wraps a
 * stored row, converts it for sending and later marks it pushed.
 */
using Selmelio.Core;
using Selmelio.Database;
using Newtonsoft.Json;
using PlcServer.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace PlcServer
{
	public class Message
	{
		public const string Table = "messages";

		public const int Size = 46;

		public Record Data { get; }

		public Message(Record data)
		{
			Data = data;
		}

		public int Id => Data.Get<int>("id");

		public int PressId => Data.Get<int>("press_id");

		public int MachineCounter => Data.Get<int>("counter");

		public int MessageTypeId => Data.Get<int>("message_type_id");

		public int NumberOfItems => Data.Get<int>("numberofitems");

		private bool IsPushed => Data.Get<bool>("ispushed");

		private DateTime PushedAt => Data.Get<DateTime>("pushedat");

		public DateTime Date => DateGetter();

		/// <summary>
		/// Rows flagged isutc are taken as stored; other rows go through ToUniversalTime, which
		/// treats a non-UTC value as host-local, so 12:00 on a UTC+2 host becomes 10:00 UTC.
		/// </summary>
		private DateTime DateGetter()
		{
			if (IsUtc)
			{
				return DateTime.SpecifyKind(Data.Get<DateTime>("created_at"), DateTimeKind.Utc);
			}
			else
			{
				return Data.Get<DateTime>("created_at").ToUniversalTime();
			}
		}

		public bool IsUtc => Data.Get<bool>("isutc");

		public int ShiftId => Data.Get<int>("shiftid");

		private string ItemsJson => Data.Get("items");

		/// <summary>
		/// Type ids for which Model.Item reports Weight as Value divided by 10.
		/// </summary>
		private static readonly int[] WeightableIds = new int[] { 4, 5, 6, 10 };

		/// <summary>
		/// An empty column, JSON that deserializes to null, and JSON that fails to parse all give
		/// an empty array, never null.
		/// </summary>
		public Item[] GetItems()
		{
			if (ItemsJson.IsEmpty())
			{
				return new Item[0];
			}

			try
			{
				var items = JsonConvert.DeserializeObject<Item[]>(ItemsJson);

				if (items == null)
				{
					return new Item[0];
				}

				return items;
			}
			catch
			{
				return new Item[0];
			}
		}

		/// <summary>
		/// Read back from the items JSON that Model writes; Newtonsoft matches Id, Value, Weight
		/// and IsWeightable by name.
		/// </summary>
		public class Item
		{
			public int Id { get; set; }

			public double Value { get; set; }

			public double Weight { get; set; }

			public bool IsWeightable { get; set; }

			public int TypeId => Id;

			public class Serializable : iSerializable
			{
				public string? Id { get; set; }

				public string? Name { get; set; }

				public string? Value { get; set; }

				public string? FontColor { get; set; }

				public string? BackgroundColor { get; set; }

				/// <summary>
				/// A Value that converts to 125 gives 12.5; zero returns 0 directly.
				/// </summary>
				public double DividedByTenValue()
				{
					var value = this.Value.ToDouble();

					if (value == 0)
					{
						return 0;
					}

					return value / 10;
				}
			}
		}

		public ObjectModel.Message ToObjectModel()
		{
			return new ObjectModel.Message()
			{
				PressId = PressId,
				MachineCounter = MachineCounter,
				MessageTypeId = MessageTypeId,
				NumberOfItems = NumberOfItems,
				Date = Date,
				ItemsJson = ItemsJson,
				IpAddress = Data.Get("ip")
			};
		}

		public class MessageTableItem : TableItem
		{
			public MessageTableItem(DatabaseTableRecord record) : base(record)
			{
			}
		}

		public class Model : TableItemModel<MessageTableItem>
		{
			/// <summary>
			/// Byte conversion and parsing fail separately: a conversion failure leaves every
			/// output null, while a parse failure still leaves converted holding the per-byte
			/// texts.
			/// </summary>
			public static bool From(byte[] bytes, IPAddress ipAddress, out Model? result, out string errorMessage, out string[]? converted)
			{
				converted = null;

				try
				{
					converted = bytes.Select(ToNumericHexCode).ToArray();
				}
				catch (Exception error)
				{
					result = null;

					errorMessage = "could not convert to NumericHexCode because " + error.Message;

					converted = null;

					return false;
				}

				try
				{
					result = new Model(converted, ipAddress.ToString());

					errorMessage = null;

					return true;
				}
				catch (Exception error)
				{
					errorMessage = error.Message;

					result = null;

					return false;
				}
			}

			public Model(int pressId, int messageTypeId, DateTime dateTime, int machineCounter)
			{
				this.PressId = pressId.FormatDigits(4);
				this.MessageTypeId = messageTypeId.ToString();
				this.Date = dateTime;
				this.MachineCounter = machineCounter.ToString();
			}

			/// <summary>
			/// Fields fill only as far as the array reaches: two entries give PressId, six add
			/// MachineCounter, eight add MessageTypeId and ten add NumberOfItems. For example,
			/// entries 00 and 07 give PressId 0007. Date is the current UTC time, not a value from
			/// the packet.
			/// </summary>
			public Model(string[] bytes, string ipAddress)
			{
				if (bytes.Length > 1)
				{
					PressId = bytes[0] + bytes[1];

					if (bytes.Length > 5)
					{
						MachineCounter = bytes[2] + bytes[3] + bytes[4] + bytes[5];

						if (bytes.Length > 7)
						{
							MessageTypeId = bytes[6] + bytes[7];

							if (bytes.Length > 9)
							{
								NumberOfItems = (bytes[8] + bytes[9]).ToInteger();
							}
						}
					}
				}

				Date = DateTime.Now.ToUniversalTime();

				IsUtc = true;

				Items = ItemsGetter(bytes);

				IpAddress = ipAddress;
			}

			/// <summary>
			/// Writes the byte as two lowercase hex digits, then passes them through ToInteger and
			/// FormatDigits(2).
			/// </summary>
			private static string ToNumericHexCode(byte b)
			{
				return b.ToString("x2").ToInteger().FormatDigits(2);
			}

			/// <summary>
			/// Same order as ToColumnValues; keep the two in step.
			/// </summary>
			public static readonly string[] DatabaseColumns = new[] { "press_id", "counter", "message_type_id", "ip", "numberofitems", "created_at", "items" };

			[JsonProperty("press_id")]
			public string PressId { get; }

			[JsonProperty("counter")]
			public string? MachineCounter { get; set; }

			[JsonProperty("message_type_id")]
			public string MessageTypeId { get; }

			[JsonProperty("numberofitems")]
			public int NumberOfItems { get; }

			[JsonProperty("created_at")]
			public DateTime Date { get; }

			[JsonProperty("isutc")]
			public bool IsUtc { get; }

			[JsonProperty("items")]
			public string ItemsJson => JsonConvert.SerializeObject(this.Items);

			[JsonIgnore]
			public Item[] Items { get; }

			[JsonProperty("ip")]
			public string IpAddress { get; set; }

			/// <summary>
			/// N items need at least 10 + 6N entries, so 2 items need 22. A negative count or a
			/// shorter array throws, and From reports that as a failed parse. The long arithmetic
			/// keeps a huge count from overflowing the check.
			/// </summary>
			private Item[] ItemsGetter(string[] bytes)
			{
				var items = new List<Item>();

				if (this.NumberOfItems < 0 || 10L + (long)this.NumberOfItems * 6 > bytes.Length)
				{
					throw new ArgumentException($"message declares {this.NumberOfItems} items but contains only {bytes.Length} bytes");
				}

				// get data
				for (int i = 0; i < this.NumberOfItems; i++)
				{
					items.Add(new Item(bytes, i));
				}

				return items.ToArray();
			}

			public class Item
			{
				public Item(Message.Item item)
				{
					Id = item.Id;
					Value = item.Value.ToInteger();
				}

				public Item(string[] bytes, int index)
				{
					// Item i uses entries 10+6i to 15+6i: two for the type id and four for the
					// value.
					int start = 10 + (index * 6);
					Id = (bytes[start] + bytes[start + 1]).ToInteger();
					Value = (bytes[start + 2] + bytes[start + 3] + bytes[start + 4] + bytes[start + 5]).ToInteger();
				}

				public int Id { get; }

				public int Value { get; }

				/// <summary>
				/// For example, id 5 with Value 123 gives 12.3; ids outside WeightableIds give 0.
				/// </summary>
				public double Weight
				{
					get
					{
						if (IsWeightable)
						{
							return Value.ToDouble() / 10;
						}
						return 0;
					}
				}

				public bool IsWeightable => WeightableIds.Contains(Id);
			}

			/// <summary>
			/// ispushed 0 queues the row for GetUnpushed, and isutc tells DateGetter how to read
			/// created_at back.
			/// </summary>
			public override Dictionary<string, string?> ToCreate()
			{
				return new Dictionary<string, string?>()
				{
					{ "press_id", this.PressId.ToString() },
					{ "counter", this.MachineCounter.ToString() },
					{ "message_type_id", this.MessageTypeId.ToString() },
					{ "ip", this.IpAddress },
					{ "numberofitems", this.NumberOfItems.ToString() },
					{ "created_at", this.Date.ToString("yyyy-MM-dd HH:mm:ss") },
					{ "ispushed", "0" },
					{ "isutc", this.IsUtc ? "1" : "0" },
					{ "items",this.ItemsJson }
				};
			}

			public override string ToString()
			{
				var builder = new StringBuilder()
					.AppendLine($"PressId: {this.PressId}")
					.AppendLine($"Machine Counter: {this.MachineCounter}")
					.AppendLine($"Message Type ID: {this.MessageTypeId}")
					.AppendLine($"Number of items: {this.NumberOfItems}");

				var index = 1;

				foreach (var item in this.Items)
				{
					builder.AppendLine($"Item {index} Type ID: {item.Id}")
						.AppendLine($"Item {index} Value: {item.Value}");

					index++;
				}
				builder.AppendLine(this.Date.ToString());

				return builder.ToString();
			}

			public string[] ToColumnValues()
			{
				return new[]
				{
					PressId,
					MachineCounter.OrDefault(string.Empty),
					MessageTypeId.OrDefault(string.Empty),
					IpAddress,
					NumberOfItems.ToString(),
					Date.ToString(),
					ItemsJson
				};
			}
		}

		/// <summary>
		/// Setting ispushed to 1 drops the row from GetUnpushed; pushedat records local time, not
		/// UTC.
		/// </summary>
		internal void SetAsPushed()
		{
			Data.Update(new Dictionary<string, string?>()
			{
				{ "ispushed", "1" },
				{ "pushedat", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
			}, out string __);
		}
	}
}
