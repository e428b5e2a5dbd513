using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using SelteNor.Utils;
using Xunit;

namespace Enterprise.Tests.SelteNor
{
    [Collection(CoreSettingsCollection.Name)]
    public class SelteNorPipeTests
    {
        /// <summary>
        /// The agenda (019) listens to the data operations with its SelteNorPipe: an appointment saved through
        /// the scheduler's presenter, then a customer's change, reach the POS over the SELTENORSERVER pipe (the
        /// test plays the POS's end) as the three lines its server reads: what to refresh, the operation, the id.
        /// </summary>
        [Fact]
        public void AppointmentAndCustomerChangesReachThePosThroughThePipe()
        {
            using (var db = new SalesDatabase())
            {
                var pipe = new SelteNorPipe();
                DataOperationsManager.Register(pipe, DataOperations.Create | DataOperations.Update | DataOperations.Delete);
                try
                {
                    Task<string[]> first = Receive();
                    var appointment = new AppointmentBE { Subject = "Consulta", StartTime = DateTime.Today.AddHours(10), EndTime = DateTime.Today.AddHours(11), EntityKeyId = "C1" };
                    Assert.True(new SchedulerPresenter().Save(appointment, true));
                    Assert.True(first.Wait(30000));
                    Assert.Equal(SchedulerRefresh.Appointment, (SchedulerRefresh)Enum.Parse(typeof(SchedulerRefresh), first.Result[0]));
                    Assert.Equal(new[] { "Create", appointment.Id.ToString() }, new[] { first.Result[1], first.Result[2] });

                    Task<string[]> second = Receive();
                    DataOperationsManager.OnUpdate(GlobalVars.GlobalDictionaryEntities["C1"]);
                    Assert.True(second.Wait(30000));
                    Assert.Equal(SchedulerRefresh.Patient, (SchedulerRefresh)Enum.Parse(typeof(SchedulerRefresh), second.Result[0]));
                    Assert.Equal(new[] { "Update", "C1" }, new[] { second.Result[1], second.Result[2] });
                }
                finally
                {
                    DataOperationsManager.Unregister(pipe);
                }
            }
        }

        /// <summary>The POS's end of the pipe: one connection, its three lines.</summary>
        private static Task<string[]> Receive()
        {
            var server = new NamedPipeServerStream("SELTENORSERVER", PipeDirection.In);
            return Task.Run(() =>
            {
                using (server)
                {
                    server.WaitForConnection();
                    var reader = new StreamReader(server);
                    return new[] { reader.ReadLine(), reader.ReadLine(), reader.ReadLine() };
                }
            });
        }
    }
}
