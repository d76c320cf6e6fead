/*
 * Stores exceptions as datastore items. Model copies the message, full text, type name, stack
 * trace and inner exception, sets quantity to 1 and hashes the full text with ToMD5. AddOccurence
 * later raises the count and stamps the last occurrence time of an existing item.
 */
using System;
using System.Web;
using Newtonsoft.Json;

using Selmelio.Core;

namespace Selmelio.Sitepages.CMS
{
	public class Exception_: OfItem
	{
		public class Model: OfItemData<Exception_>
		{
			public Model(Exception ex, string description)
				: this(ex)
			{
				this.Description = description;
			}
			public Model(Exception ex)
			{
				this.Name = ex.Message;
				this.Date = DateTime.Now;
				this.Body = ex.ToString();
				this.ExceptionType = ex.GetType().FullName;
				// The hash covers ex.ToString(), so the same message with a different stack trace
				// gives a different hash.
				this.Hash = this.Body.ToMD5();
				this.Quantity = 1;
				// The json field holds the stack trace text, not JSON.
				this.Json = ex.StackTrace;
				this.InnerException = ex.InnerException?.ToString();
			}


			[JsonProperty("name")]
			public string Name { get; set; }


			[JsonProperty("description")]
			public string Description { get; set; }


			[JsonProperty("dateadded")]
			public DateTime? Date { get; set; }


			[JsonProperty("body")]
			public string Body { get; set; }


			[JsonProperty("extype")]
			public string ExceptionType { get; set; }


			[JsonProperty("json")]
			public string Json { get; set; }


			[JsonProperty("hash")]
			public string Hash { get; set; }


			[JsonProperty("quantity")]
			public int? Quantity { get; set; }


			[JsonProperty("inner_")]
			public string InnerException { get; set; }
		}


		public const string Spid = "exceptions";


		public Exception_(DatastoreItem item)
			: base(item)
		{
		}


		public DateTime FirstOccurence => this.Data.Get<DateTime>("dateadded");

		public DateTime LastOccurence {
			get { return this.Data.Get<DateTime>("lastoccurence"); }
			private set { this.DatastoreItem.Update("lastoccurence", value); }
		}


		public string ExceptionType => this.Data.Get("extype");
		public string Body => this.Data.Get("body");


		public int Quantity {
			get { return this.Data.Get<int>("quantity"); }
			private set { this.DatastoreItem.Update("quantity", value); }
		}


		public string Json => this.Data.Get("json");
		public string Hash => this.Data.Get("hash");
		private string HashGetter()
		{
			var hash = this.Body.ToMD5();
			this.DatastoreItem.Update("hash", hash);

            return hash;
		}


		/// <summary>
		/// Reads the stored quantity, adds one and writes it back, then stamps lastoccurence;
		/// dateadded keeps the first time.
		/// </summary>
		public void AddOccurence()
		{
			this.Quantity++;
			this.LastOccurence = DateTime.Now;
		}
	}
}
