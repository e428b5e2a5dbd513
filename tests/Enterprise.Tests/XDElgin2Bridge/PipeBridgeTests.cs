using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using Xunit;

namespace Enterprise.Tests.XDElgin2Bridge
{
    public class PipeBridgeTests
    {
        /// <summary>
        /// The bridge as its callers use it: one SatInstruction over ELGIN2PIPE, run by the
        /// device library (the dllsat stand-in), answered on the pipe.
        /// </summary>
        [Fact]
        public void InstructionSentOverThePipeIsAnsweredByTheDeviceLibrary()
        {
            using (var bridge = StartBridge())
            {
                try
                {
                    Assert.Equal("{\"Method\":\"ConsultarSatStr\",\"Content\":[\"42\"],\"Response\":\"42|08000|SAT em operacao\"}", AskSatStatus());
                    bridge.StandardInput.WriteLine("quit");
                    Assert.True(bridge.WaitForExit(10000));
                }
                finally
                {
                    if (!bridge.HasExited) bridge.Kill();
                }
            }
        }

        /// <summary>
        /// A caller that connects and goes away without a request: the bridge still answers the
        /// next caller.
        /// </summary>
        [Fact]
        public void CallerLeavingWithoutARequestDoesNotStopTheBridge()
        {
            using (var bridge = StartBridge())
            {
                try
                {
                    using (var pipe = new NamedPipeClientStream(".", "ELGIN2PIPE", PipeDirection.InOut))
                        pipe.Connect(20000);
                    // Time for the bridge to open its pipe again.
                    System.Threading.Thread.Sleep(2000);
                    Assert.Equal("{\"Method\":\"ConsultarSatStr\",\"Content\":[\"42\"],\"Response\":\"42|08000|SAT em operacao\"}", AskSatStatus());
                }
                finally
                {
                    if (!bridge.HasExited) bridge.Kill();
                }
            }
        }

        private static Process StartBridge()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XDElgin2Bridge.exe");
            return Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = Path.GetTempPath()
            });
        }

        /// <summary>
        /// Sends one ConsultarSatStr instruction over ELGIN2PIPE and returns the answer line.
        /// </summary>
        private static string AskSatStatus()
        {
            using (var pipe = new NamedPipeClientStream(".", "ELGIN2PIPE", PipeDirection.InOut))
            {
                pipe.Connect(20000);
                var writer = new StreamWriter(pipe);
                writer.WriteLine("{\"Method\":\"ConsultarSatStr\",\"Content\":[\"42\"]}");
                writer.Flush();
                return new StreamReader(pipe).ReadLine();
            }
        }
    }
}
