/*
 * Maps rows of the sitepageslogs table to read-only log entries and builds the column maps for new
 * rows. Log reads each column from its DatabaseTableRecord on every property access.
 * ToSerializable and ToJson turn a Log into a flat snapshot with HTML stripped from the text and a
 * relative "since" string added. Options is the writing side: callers set the user, item, action,
 * field and value, and ToDictionary produces the column map for a new row, generating a readable
 * sentence when no text was given.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System.Reflection;

namespace Selmelio.Module.Logs;

public class Log : TableItem, iItem
{
    public const string Spid_ = "argylefox-logs";
    public const string Table = "sitepageslogs";
    public const string Fields = "name,longname,action,spid,itemid,userid,field,value,dateadded,username,debuglevel,browser,ip,requests";

    public Log( DatabaseTableRecord data ) : base( data )
    {
    }

    public int Id => Data.Get<int>( "id" );
    /// <summary>
    /// The full sentence is stored in the longname column; the name column holds the same text cut
    /// to 250 characters by Options.ToDictionary.
    /// </summary>
    public string Text => Data.Get( "longname" );
    public string PastTenseActionWord => Data.Get( "action" );
    public string Spid => Data.Get( "spid" );
    public int ItemId => Data.Get<int>( "itemid" );
    public int UserId => Data.Get<int>( "userid" );
    public string Field => Data.Get( "field" );
    public string Value => Data.Get( "value" );
    public DateTime Date => Data.Get<DateTime>( "dateadded" );
    public string UserName => Data.Get( "username" );
    public string Browser => Data.Get( "browser" );
    public string IpAddress => Data.Get( "ipaddress" );
    public int DebugLevel => Data.Get<int>( "debuglevel" );
    public string ExtraInfo => Data.Get( "requests" );
    public string Name => Text;

    /// <summary>
    /// These iItem members return empty or pass-through results: no exportable columns, an empty
    /// dictionary and search-word list, and ToHtml returns the template unchanged.
    /// </summary>
    public Dictionary<string, PropertyInfo> ExportableColumns => new();

    public string GetSpid() => Spid_;
    public Serializable ToSerializable() => new Serializable( this );
    public Dictionary<string, string> ToDictionary() => new();
    public string ToHtml( string template ) => template;
    /// <summary>
    /// Serializes the snapshot rather than the Log itself, so the JSON carries only the Model
    /// properties plus Since.
    /// </summary>
    public string ToJson() => JsonConvert.SerializeObject( ToSerializable() );
    public string[] WordsToSearch() => Array.Empty<string>();

    public class Model : TableItemModel<Log>, iSerializable
    {
        [JsonProperty( "id" )]
        public int Id { get; set; }
        /// <summary>
        /// Text is emitted under the JSON name "name" even though Log reads it from the longname
        /// column.
        /// </summary>
        [JsonProperty( "name" )]
        public string Text { get; set; }
        [JsonProperty( "username" )]
        public string UserName { get; set; }
        [JsonProperty( "action" )]
        public string PastTenseActionWord { get; set; }
        [JsonProperty( "dateadded" )]
        public DateTime Date { get; set; }
        [JsonProperty( "debuglevel" )]
        public int DebugLevel { get; set; }
    }
    public class Serializable : Model
    {
        public Serializable()
        {
        }
        /// <summary>
        /// Copies a fixed subset of the log; browser, IP, item and field data are not carried into
        /// the snapshot.
        /// </summary>
        public Serializable( Log log )
        {
            Id = log.Id;
            Text = log.Text.StripHTML();
            UserName = log.UserName;
            PastTenseActionWord = log.PastTenseActionWord;
            Date = log.Date;
            DebugLevel = log.DebugLevel;
            // Since is computed once from Date when the snapshot is built, so it reflects that
            // moment rather than the moment it is displayed; it has no JsonProperty attribute, so
            // it serializes under its own name.
            Since = Date.SinceDetailed();
        }
        public string Since { get; set; }
    }
    /// <summary>
    /// Mutable description of a log entry to be written. The Item and User setters are write-only
    /// and fan out into the plain ItemId/ItemSpid/ItemName and UserId/UserName properties, which
    /// can also be set directly; whichever is assigned last wins.
    /// </summary>
    public class Options
    {
        private string _Text;
        public WebsiteRequest WebsiteRequest { get; }
        public string Text
        {
            // When no explicit text has been set, the sentence from TextGenerator is used instead;
            // TextGenerator runs on every read because it is passed as the fallback argument.
            get => _Text.OrDefault( TextGenerator() );
            set => _Text = value;
        }
        public string PastTenseActionWord { get; set; } = string.Empty;
        public DatastoreItem Item
        {
            set
            {
                // Assigning null clears all three item fields, so a log can be detached from an
                // item.
                if( value == null ) {
                    ItemId = 0;
                    ItemSpid = null;
                    ItemName = null;
                }
                else {
                    ItemId = value.Id;
                    ItemSpid = value.Spid;
                    // Items without a name are referred to by id; for example, an unnamed item
                    // with Id 42 appears as "Id #42" in the generated text.
                    ItemName = value.Name.OrDefault( $"Id #{value.Id}" );
                }
            }
        }
        public int ItemId { get; set; }
        public string Field { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
        public User User
        {
            set
            {
                // A null user sets UserId to 0 and UserName to null, so the sentence from
                // TextGenerator then starts with a space.
                if( value == null ) {
                    UserId = 0;
                    UserName = null;
                }
                else {
                    UserId = value.Id;
                    UserName = value.Name;
                }
            }
        }
        public int UserId { get; set; }
        public int DebugLevel { get; set; }
        public string Browser { get; set; } = string.Empty;
        public string IpAddress { get; set; } = string.Empty;
        public string UserName { get; set; }
        public string ItemSpid { get; set; }
        public string ItemName { get; set; }
        public Dictionary<string, string> QueryString { get; set; }
        private string QueryStringJson()
        {
            if( QueryString == null ) return string.Empty;
            return JsonConvert.SerializeObject( QueryString );
        }
        public Dictionary<string, string> Post { get; set; }
        private string PostJson()
        {
            if( Post == null ) return string.Empty;
            return JsonConvert.SerializeObject( Post );
        }
        public string ExtraInfo { get; set; } = string.Empty;
        /// <summary>
        /// Builds a sentence from whichever parts are present, appending each only when it is
        /// non-empty; Value is used only together with Field and is cut to 200 characters. Example:
        /// UserName "admin", action "updated", ItemName "Home Page", Field "title" and Value
        /// "Welcome" give "admin updated the Home Page's title to Welcome".
        /// </summary>
        private string TextGenerator()
        {
            var result = UserName;
            if( !PastTenseActionWord.IsEmpty() ) result += $" {PastTenseActionWord}";
            if( !ItemName.IsEmpty() ) result += $" the {ItemName}";
            if( !Field.IsEmpty() ) {
                result += $"'s {Field}";
                if( !Value.IsEmpty() ) {
                    result += $" to {Value.Left( 200 )}";
                }
            }
            return result;
        }
        /// <summary>
        /// Produces the column map for inserting a new row. The name column gets the text cut to
        /// 250 characters while longname keeps it whole. dateadded is the local current time
        /// formatted with the current culture. q and p hold the query string and posted values as
        /// JSON, or an empty string when those dictionaries are null.
        /// </summary>
        public Dictionary<string, string> ToDictionary()
        {
            return new Dictionary<string, string>() {
                {"name", Text.Left(250) },
                {"action", PastTenseActionWord },
                {"spid", ItemSpid },
                {"itemid", ItemId.ToString() },
                {"userid", UserId.ToString() },
                {"field", Field},
                {"value", Value},
                {"dateadded", DateTime.Now.ToString() },
                {"browser", Browser},
                {"ip", IpAddress},
                {"debuglevel", DebugLevel.ToString() },

                {"username", UserName},
                {"longname", Text},
                {"q", QueryStringJson() },
                {"p", PostJson() }
            };
        }
    }
}
