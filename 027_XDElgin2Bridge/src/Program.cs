using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Policy;

namespace XDElgin2Bridge
{
    /// <summary>
    /// Classe responsável pela execução principal da lib XDElgin2Bridge
    /// </summary>
    public class Program
    {
        #region Attributes
        /// <summary>
        /// Only set to false in Main; the console loop actually ends through the "quit" break.
        /// </summary>
        public static bool ShutDown { get; private set; }
        static NamedPipeServerStream pipeServer;
        // Message mode exists only on Windows pipes; elsewhere the pipe carries the same one-line request as bytes.
        static readonly PipeTransmissionMode PipeMode = Environment.OSVersion.Platform == PlatformID.Win32NT ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte;

        #endregion     

        /// <summary>
        /// Função principal de execução do programa
        /// </summary>
        /// <param name="args"></param>
        public static void Main(string[] args)
        {
            Program.ShutDown = false;

            PrintConsoleIntro();

            try
            {

                // One instance: only one client is served at a time, and a new
                // server stream is created after each answered request.
                pipeServer = new NamedPipeServerStream("ELGIN2PIPE",
                PipeDirection.InOut, 1, PipeMode, PipeOptions.Asynchronous);
                // Wait for a connection
                pipeServer.BeginWaitForConnection(WaitForConnectionCallBack, pipeServer);


                while(!ShutDown)
                {


                    // ReadLine returns null at end of input; that reprints the menu and the loop
                    // continues.
                    string doWhat = Console.ReadLine();
                    if (String.IsNullOrEmpty(doWhat))
                        PrintConsoleMenu();
                    if (doWhat == "quit")
                    {
                        break;
                    }
                    if (doWhat == "status")
                        GetSATStatus();
                    
                    
                }
                
                
                // Closes only the stream created in Main; after the first client the callback owns
                // a newer stream, which this does not close.
                pipeServer.Close();
           }
            catch(Exception e)
            {
                Log.Write(e);
                if (pipeServer != null)
                {
                    pipeServer.Close();
                    pipeServer.Dispose();
                }
            }


        }

        /// <summary>
        /// Callback para realizar a execução dos comandos SAT apartir do pipe
        /// </summary>
        /// <param name="ar"></param>
        private static void WaitForConnectionCallBack(IAsyncResult ar)
        {
            // The callback takes the stream from AsyncState rather than the static field, which
            // keeps pointing to the first stream.
            NamedPipeServerStream pipeServer = (NamedPipeServerStream)ar.AsyncState;

            StreamReader reader = new StreamReader(pipeServer);
            StreamWriter writer = new StreamWriter(pipeServer);

            try
            {
                // Must come before any read; the reader and writer are only constructed above and do
                // no I/O until then.
                pipeServer.EndWaitForConnection(ar);

                // One request per connection: a single line is read, so the client must send the JSON
                // on one line ending with a newline.
                String instructionData= reader.ReadLine();
                Console.WriteLine(instructionData);
                String result = SatInstructionsBroker.Execute(instructionData);

                // String.Join with one argument returns it unchanged; an empty result still writes a
                // bare newline.
                writer.WriteLine(String.Join("", result));
                writer.Flush();
            }
            catch (IOException e)
            {
                Log.Write(e);
            }
            catch (ObjectDisposedException e)
            {
                Log.Write(e);
            }
            finally
            {
                pipeServer.Close();
            }
            pipeServer = null;

            // Re-arms the listener so the next client can connect; an exception other than the two
            // caught above skips this and no further connections are accepted.
            pipeServer = new NamedPipeServerStream("ELGIN2PIPE",
                PipeDirection.InOut, 1, PipeMode, PipeOptions.Asynchronous);
            pipeServer.BeginWaitForConnection(WaitForConnectionCallBack, pipeServer);
        }

        private static void PrintConsoleIntro()
        {
            Console.WriteLine("RENRELOR Elgin 2 Bridge\n");
            Console.WriteLine("Options:");
            Console.WriteLine("\t'status': Consultar Status do SAT");
            Console.WriteLine("\t'quit': Sair\n");
        }

        private static void PrintConsoleMenu()
        {
            Console.WriteLine("Options:");
            Console.WriteLine("\t'status': Consultar Status do SAT");
            Console.WriteLine("\t'quit': Sair\n");
        }



        private static void GetSATStatus()
        {
            Console.WriteLine("Inserir Código de activação:");
            var codActivation = Console.ReadLine();
            // Uses session number 1 for every console status query.
            var status = SatInstructionsBroker.SatCaller.ConsultarStatusOperacionalStr(1, codActivation);
            Console.WriteLine(status);
        }
    }
}
