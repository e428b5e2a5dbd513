/*
 * Runs a scale function by handing it to a separate executable through a temporary file and
 * reading the reply back from that same file. Execute wraps the stored configuration and the
 * function in a ScaleMessage and writes it to the file as JSON passed through ToBase64. It starts
 * RalnoRa.Scales.exe with the file path, also serialized and passed through ToBase64, as its
 * argument, then waits for its standard output. Output of exactly "True" means the file now holds
 * the reply, while other output or any exception gives a response whose ReturnValue is -1.
 */
namespace RalnoRa.Business.Maxima
{
    using System.IO;
    using System.Diagnostics;
    using Newtonsoft.Json;
    using Utils;
    using RalnoRa.Entities;
    using RalnoRa.Data;

    public class ScaleManager
    {
        #region Members

        private ConfigProvider _configProvider;

        private ScaleConfiguration _config = new ScaleConfiguration();

        #endregion
        
        #region Constructors

        public ScaleManager()
        {
            _configProvider = new ConfigProvider();
            // The instance created by the field initializer is handed to the provider's Get, so
            // the default constructor depends on the provider filling it.
            _configProvider.Get(_config);
        }

        public ScaleManager(ScaleConfiguration config)
        {
            // No ConfigProvider is created here, so _configProvider stays null, and Execute never
            // reads it.
            _config = config;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true unconditionally, without looking at any configuration.
        /// </summary>
        public static bool HasConfig()
        {
            return true;
        }

        public ScaleResponse Execute(ScaleFunction function)
        {
            // Every call uses the same file name in the user's temp folder, and the file carries
            // both the request and the reply.
            string tempFile = Path.Combine(Path.GetTempPath(), "CommunicationRubyMaxima.txt");
            ScaleResponse response = new ScaleResponse();
            ScaleMessage message = new ScaleMessage();

            message.ScalesConfiguration = _config;
            message.ScaleFunction = function;

            var process = new ProcessStartInfo();
            process.FileName = Path.Combine(Directory.GetCurrentDirectory(), "RalnoRa.Scales.exe");
            // Serializing the path as JSON wraps it in quotes and escapes its backslashes before
            // ToBase64 is applied.
            process.Arguments = JsonConvert.SerializeObject(tempFile).ToBase64();
            // The request must be on disk before the process starts, because the child is told
            // only where the file is.
            File.WriteAllText(tempFile, JsonConvert.SerializeObject(message).ToBase64());
            process.RedirectStandardInput = true;
            process.WindowStyle = ProcessWindowStyle.Hidden;
            process.CreateNoWindow = true;
            process.UseShellExecute = false;
            process.RedirectStandardOutput = true;

            try
            {
                using (var process1 = Process.Start(process))
                {
                    using (var processReader = process1.StandardOutput)
                    {
                        // ReadToEnd blocks until the child closes its output stream, so this call
                        // waits for the executable to finish writing.
                        var result = processReader.ReadToEnd();

                        // The comparison is exact, so output such as "True" followed by a newline
                        // takes the failure branch.
                        if (result == "True")
                        {
                            var r = File.ReadAllText(tempFile);
                            // On success the child has overwritten the request file, and its
                            // content is decoded with FromBase64 and then deserialized as JSON.
                            response = JsonConvert.DeserializeObject<ScaleResponse>(r.FromBase64());
                            return response;
                        }
                        else
                        {
                            response.ReturnValue = -1;
                            return response;
                        }
                    }
                }
            }
            catch
            {
                // A missing executable, file I/O errors and JSON failures all end here with the
                // same -1 result as a non-"True" output.
                response.ReturnValue = -1;
                return response;
            }
        }

        #endregion
    }
}
