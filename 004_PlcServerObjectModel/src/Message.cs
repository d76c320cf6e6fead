/*
 * Holds the data of one message record, plus a fixed list of seven database column names.
 */
using System;

namespace PlcServer.ObjectModel;

public class Message
{
    public int PressId { get; set; }
    public long MachineCounter { get; set; }
    public int MessageTypeId { get; set; }
    public int NumberOfItems { get; set; }
    public DateTime? Date { get; set; }
    public string ItemsJson { get; set; }

    public string IpAddress { get; set; }

    /// <summary>
    /// The column order differs from the property order: ip comes fourth, before numberofitems,
    /// created_at and items.
    /// </summary>
    public static readonly string[] DatabaseColumns = new string[] { "press_id", "counter", "message_type_id", "ip", "numberofitems", "created_at", "items" };
}
