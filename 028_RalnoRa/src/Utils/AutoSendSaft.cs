/*
 * Submits a SAFT file by running sendSaft.jar under Java as a child process, and reports the
 * outcome through the static SaftResponse event. SendSaft first checks that java starts, then
 * builds the jar's command line and deletes any old response XML. It then waits for the jar to
 * exit and lets ParseResponse turn the XML into a code and a message list. Failures caught in
 * SendSaft are reported with code -9000.
 */
namespace RalnoRa.Utils
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Text.RegularExpressions;
	using System.Xml;
	using System.Collections.Generic;

	/// <summary>
	/// Carries one submission result: the numeric code from the response XML, or -9000 on failure,
	/// and its messages.
	/// </summary>
	public class AutoSaftResponseArgs : EventArgs
	{

		public AutoSaftResponseArgs() { }
		public int ResponseCode{get;set;}

		public List<string> MessageList{get;set;}
	}

	public class AutoSendSaft
	{
		private string Password;			
		private string Username;

		public AutoSendSaft(string username, string password) {
			this.Username = username;
			this.Password = password;
		}

		private static readonly string SenderProcessName = "sendSaft.jar";
		private static readonly string JavaExecuteJarPath = "java";
		private static readonly string OutputFilePath = "saftResponse.xml";
		/// <summary>
		/// Placeholders: {0} jar, {1} username, {2} password, {3} year, {4} month, {5} input file,
		/// {6} response XML, {7} the -t flag used under a debugger.
		/// </summary>
		private static readonly string SenderProcessArgs = "-jar \"{0}\" {7} -n {1} -p {2} -a {3} -m {4} -op enviar -i \"{5}\" -o \"{6}\"";		

		public static event EventHandler<AutoSaftResponseArgs> SaftResponse;

		public static void OnSaftResponse(object sender, AutoSaftResponseArgs args){
			if (SaftResponse!=null){
				SaftResponse(sender, args);
			}
		}

		/// <summary>
		/// Doubles backslashes that precede a quote and escapes that quote, then doubles trailing
		/// backslashes so they cannot escape the closing quote; for example, ab\ becomes "ab\\" and
		/// null becomes "".
		/// </summary>
		private static string QuoteArgument(string value){
			if (value == null) value = "";
			string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
			escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
			return "\"" + escaped + "\"";
		}

		public void SendSaft(string year, string month, string path){

			// Starts java -version only as a probe; if it cannot start, -9000 is reported and the
			// jar is never run.
			try{
				Process process = new Process();
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardOutput = true;			 
				process.StartInfo.FileName = JavaExecuteJarPath;
				process.StartInfo.Arguments = "-version";
				process.StartInfo.CreateNoWindow = true;
				process.Start();
			}catch(Exception exc){
				Log.Write(exc);
				AutoSaftResponseArgs response = new AutoSaftResponseArgs{
					ResponseCode = -9000,
					MessageList = new List<string>{"O SAFT não foi enviado. O Java não foi encontrado no seu sistema. Por favor verifique se tem pelo menos a versão 6 de Java instalado e se o Java está configurado no seu PATH. Pode efectuar o download do java em http://www.java.com/download"}
				};
				OnSaftResponse(this, response);
				return;
			}

			string test = "";

			if (Debugger.IsAttached) {
				System.Console.WriteLine("With debugger attach");
				test = "-t";
			}

			// Only the credentials go through QuoteArgument; the format string quotes the paths
			// itself.
			string receiverArgs = string.Format(SenderProcessArgs, Path.GetFullPath(SenderProcessName), QuoteArgument(this.Username), QuoteArgument(Password), year, month, Path.GetFullPath(path), Path.GetFullPath(OutputFilePath), test);

			// Deleting the old response means a run that writes none makes ParseResponse fall back
			// to -9000 instead of reading stale results.
			if (File.Exists(OutputFilePath)) {
				File.Delete(OutputFilePath);
			}

			try{
				Process process = new Process();
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardOutput = true;			 
				process.StartInfo.FileName = JavaExecuteJarPath;
				process.StartInfo.Arguments = receiverArgs;
				process.StartInfo.CreateNoWindow = true;
				process.Start();
			 
				// Reading all output before WaitForExit keeps the child from blocking on a full
				// output pipe.
				string result = process.StandardOutput.ReadToEnd();
				process.WaitForExit();

				File.WriteAllText("saftOutput.txt", result);

				KeyValuePair<int, List<string>> response = this.ParseResponse();

				AutoSaftResponseArgs args = new AutoSaftResponseArgs();
				args.ResponseCode = response.Key;
				args.MessageList = response.Value;

				OnSaftResponse(this, args);
			}catch(Exception){
				AutoSaftResponseArgs response = new AutoSaftResponseArgs{
					ResponseCode = -9000,
					MessageList = new List<string>{"Erro interno. O SAFT não foi enviado. Verifique se o utilizador e password configurados estão correctos e se a sua pasta bin contém o ficheiro sendSaft.jar"}
				};
				OnSaftResponse(this, response);
				return;
			}
		}

		/// <summary>
		/// Overwrites the stored credentials, so later three-argument calls use them too.
		/// </summary>
		public void SendSaft(string username, string password, string year, string month, string path){
			this.Username = username;
			this.Password = password;

			this.SendSaft(year, month, path);
		}

		/// <summary>
		/// Returns the -9000 default if the XML is missing, malformed, lacks nodes or has a
		/// non-numeric code. With code 200 each child of /response becomes "name: text"; otherwise
		/// each child of /response/errors gives its text.
		/// </summary>
		private KeyValuePair<int, List<string>> ParseResponse(){
			int resultCode = -9000;
			KeyValuePair<int, List<string>> response = 
				new KeyValuePair<int, List<string>>
				(resultCode, new List<string>{"Erro interno. O SAFT não foi enviado. Verifique se o utilizador e password configurados estão correctos"});
			
			try{
			
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(OutputFilePath);

				XmlNode documentNode = xmlDoc.DocumentElement.SelectSingleNode("/response");
				string responseCode = documentNode.Attributes["code"].InnerText;
				if (!responseCode.Equals("200")) {
					documentNode = xmlDoc.DocumentElement.SelectSingleNode("/response/errors");
				}

				List<string> messageList = new List<string>();
				foreach (XmlNode node in documentNode.ChildNodes) {
					string innerText = node.InnerText;
					if (responseCode.Equals("200")) {
						messageList.Add(node.Name + ": " + innerText);
					} else {
						messageList.Add(innerText);
					}
				}

				response = new KeyValuePair<int, List<string>>(Convert.ToInt32(responseCode), messageList);
			}catch(Exception exc){
				Log.Write(exc);
			}
			return response;
		}
	}
}
