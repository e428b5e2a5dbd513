using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Scales;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// The Dibal scale driver reads the scale's tickets through its library (the stand-in of
    /// stubs/dibalscop), which reads the scale's register records over TCP; a local listener plays
    /// the scale.
    /// </summary>
    public class ScaleTicketTests
    {
        /// <summary>
        /// A register record of the scale as the driver reads it: record kind at 2, ticket number at
        /// 4, ticket control (I start, M middle, F end) at 13, total in cents at 16, salesman at 30,
        /// up to two lines (PLU, sale type, quantity, price in cents) at 41 and 80, date at 120.
        /// </summary>
        private static byte[] Record(char control, int ticket, int totalCents, int plu, int saleType, int quantity, int priceCents,
            int plu2 = 0, int saleType2 = 0, int quantity2 = 0, int priceCents2 = 0)
        {
            char[] record = new string(' ', 130).ToCharArray();
            void Put(int offset, string text) => text.CopyTo(0, record, offset, text.Length);
            Put(2, "HV");
            Put(4, ticket.ToString("000000"));
            Put(13, control.ToString());
            Put(16, totalCents.ToString("000000000"));
            Put(30, "000003");
            Put(41, plu.ToString("000000"));
            Put(47, saleType.ToString());
            Put(64, quantity.ToString("000000"));
            Put(70, priceCents.ToString("0000000"));
            Put(80, plu2.ToString("000000"));
            Put(86, saleType2.ToString());
            Put(103, quantity2.ToString("000000"));
            Put(109, priceCents2.ToString("0000000"));
            Put(120, "1430150625");
            return Encoding.ASCII.GetBytes(record);
        }

        /// <summary>
        /// Serves the records to the first connection of the driver's library, then closes it.
        /// </summary>
        private static int ServeScale(params byte[][] records)
        {
            var scale = new TcpListener(IPAddress.Loopback, 0);
            scale.Start();
            new Thread(() =>
            {
                using (TcpClient library = scale.AcceptTcpClient())
                {
                    NetworkStream stream = library.GetStream();
                    foreach (byte[] record in records)
                        stream.Write(record, 0, record.Length);
                }
                scale.Stop();
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)scale.LocalEndpoint).Port;
        }

        private static List<ScaleTicket> ReadTickets(Guid scaleGuid, int port)
        {
            IniFile.TerminalConfiguration = new TerminalBE { IdShop = 3 };
            var driver = new Dibal();
            driver.ScalesSettings[scaleGuid] = new DibalScale { IpAddress = "127.0.0.1", txPort = port, rxPort = port, model = "500RANGE" };
            return driver.ReadAllTickets(scaleGuid);
        }

        [Fact]
        public void ScaleTicketIsReadThroughTheDibalDriver()
        {
            Guid scaleGuid = Guid.NewGuid();
            int port = ServeScale(
                Record('I', 42, 1250, 101, 2, 1250, 999, 7, 1, 2, 50),
                Record('F', 42, 1250, 205, 2, 500, 400));

            ScaleTicket ticket = Assert.Single(ReadTickets(scaleGuid, port));

            Assert.Equal(42, ticket.Id.TicketNumber);
            Assert.Equal(scaleGuid, ticket.Id.ScaleGuid);
            Assert.Equal(3, ticket.Id.IdShop);
            Assert.Equal(12.50m, ticket.Total);
            Assert.Equal(3, ticket.SalesmanId);
            Assert.Equal(new DateTime(2025, 6, 15, 14, 30, 0), ticket.IssueDate);
            Assert.False(ticket.Processed);
            Assert.Equal(new[] { 101, 7, 205 }, ticket.Details.Select(d => d.Plu));
            Assert.Equal(new[] { 1.250m, 2m, 0.500m }, ticket.Details.Select(d => d.Weight));
            Assert.Equal(new[] { 9.99m, 0.50m, 4.00m }, ticket.Details.Select(d => d.Price));
        }

        [Fact]
        public void OnlyTicketsThatReachTheirEndAreKept()
        {
            // An end record alone is a ticket of one record; a ticket the scale leaves open is
            // dropped; a scale that cannot be reached gives no tickets.
            int port = ServeScale(
                Record('F', 7, 100, 1, 1, 1, 100),
                Record('I', 8, 200, 2, 1, 1, 200),
                Record('M', 8, 200, 3, 1, 1, 100));

            ScaleTicket ticket = Assert.Single(ReadTickets(Guid.NewGuid(), port));
            Assert.Equal(7, ticket.Id.TicketNumber);

            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Assert.Empty(ReadTickets(Guid.NewGuid(), closedPort));
        }

        [Fact]
        public void AShortGenericScaleReadingKeepsItsWeight()
        {
            // 1.250 kg sent without its leading zeros, first in reading order, then by a scale
            // that sends its digits lowest first: both are filled up to ScaleReadLen on the
            // high-order side before the point goes after the third digit.
            int readLen = IniFile.ScaleReadLen;
            bool reverse = IniFile.ScaleReverse;
            try
            {
                IniFile.ScaleReadLen = 6;
                IniFile.ScaleReverse = false;
                Assert.Equal("001.250", ScalesCheckout.GenericScale.BuildScaleValueString("1.250", 3));
                IniFile.ScaleReverse = true;
                Assert.Equal("001.250", ScalesCheckout.GenericScale.BuildScaleValueString("052.1", 3));
            }
            finally
            {
                IniFile.ScaleReadLen = readLen;
                IniFile.ScaleReverse = reverse;
            }
        }
    }
}
