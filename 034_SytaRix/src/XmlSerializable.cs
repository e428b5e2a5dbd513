using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace SytaRix
{
    /// <summary>The board's settings and tables' state as XML files (through the core's XMLStringSerializer).</summary>
    public static class XmlSerializable
    {
        public static void SerializeToXML<T>(string path, T value)
        {
            XMLStringSerializer.ToXML(value, path);
        }

        public static T DeserializeFromXML<T>(string path)
        {
            return XMLStringSerializer.FromXML<T>(path);
        }

        /// <summary>What is kept of a table between starts: its time, whether it was closed and its prepared lines.</summary>
        public class BoardMapInformation
        {
            public int Number { get; set; }
            public bool IsFinished { get; set; }
            public DateTime SpentTime { get; set; }
            public DateTime LimitTime { get; set; }
            public bool IsTimePassed { get; set; }
            public List<int> PreparedLines { get; set; } = new List<int>();

            public static List<BoardMapInformation> ConvertMapToList(Dictionary<int, DocumentsBodysModelSQL.TableInformation> map)
            {
                return map.Select(table => new BoardMapInformation
                {
                    Number = table.Key, IsFinished = table.Value.IsFinished, SpentTime = table.Value.SpentTime, LimitTime = table.Value.LimitTime,
                    IsTimePassed = table.Value.IsTimePassed, PreparedLines = table.Value.Items.Where(line => line.IsPrepared).Select(line => line.Id).ToList()
                }).ToList();
            }

            public static Dictionary<int, DocumentsBodysModelSQL.TableInformation> ConvertListToDictionary(List<BoardMapInformation> list)
            {
                return list.ToDictionary(table => table.Number, table => new DocumentsBodysModelSQL.TableInformation
                {
                    IsFinished = table.IsFinished, SpentTime = table.SpentTime, LimitTime = table.LimitTime, IsTimePassed = table.IsTimePassed,
                    Items = table.PreparedLines.Select(id => new DocumentBodyBE { Id = id, IsPrepared = true }).ToList()
                });
            }
        }
    }
}
