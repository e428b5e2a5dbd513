using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.IO.Ports;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices
{
	/// <summary>
	/// Processamento dos dados da Balança do Caixa.
	/// </summary>
    public class ScalesCheckout
    {
        /// <summary>
        /// Classe abstrata que define métodos a serem implementados em cada balança que utilizar a classe ScalesCheckout.
        /// </summary>
        public abstract class ACheckoutScale
        {
			/// <summary>
			/// Método abstrato que define a modelo de implementação da leitura de dados na balança.
			/// </summary>
			/// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
			/// <param name="attempts">Número de tentativas.</param>
			/// <returns>Dados da balança em string.</returns>
			public abstract string GetWeight(SerialPort port, int attempts);

            /// <summary>
            /// Always returns an empty string.
            /// </summary>
            private string GenerateWeight(string weight)
            {
                return "";
                //each type of scale has a communication protocol to read the scale, but the 
                //communication transfers string anyway, so the answer must come in string type
            }

            /// <summary>
            /// Closes the port, retrying up to three times 200 ms apart, then reopens it with the
            /// same retry rule. The loop condition ends as soon as a try succeeds, because success
            /// resets the counter to 0. Failures are logged, not thrown, so the port may still be
            /// closed when this returns.
            /// </summary>
            public void TryReuseThePort(SerialPort port)
            {
				int attempts = 0;

				do
				{
					try
					{
						if (port.IsOpen)
						{
							port.Close();
						}
						attempts = 0;
					}
					catch (Exception exc)
					{
						RalnoRa.Utils.Log.Write(exc);
						System.Threading.Thread.Sleep(200);
						attempts += 1;
					}
				} while (attempts > 0 && attempts < 3);

				attempts = 0;

            //the method tries to reopen the port as it was not being able to read the port before
				do
				{
					try
					{
						port.Open();

						attempts = 0;
					}
					catch (Exception exc)
					{
						RalnoRa.Utils.Log.Write(exc);
						System.Threading.Thread.Sleep(200);
						attempts += 1;
					}
				} while (attempts > 0 && attempts < 3);
                   
}
        }

    #region Prix3
    /// <summary>
    /// Implementação das configurações específicas para a balança Prix3.
    /// </summary>
    public class Prix3 : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança Prix3.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";

                try
                {
                    port.Open();

                    for (int i = 0; i < attempts; ++i)
                    {
                        // The check runs before each request. Once a five-character value has been
                        // stored, the loop ends, because a stored value is never seven characters
                        // long.
                        if (scale_val.Length == 7)
                            break;
                        try
                        {
                            port.Write(((char)5).ToString());
                            System.Threading.Thread.Sleep(100);
                            string temp_scale_val = port.ReadExisting();
                            // Only a seven-character reply is accepted. The framing character on
                            // each side is dropped, leaving five digits.
                            if (temp_scale_val.Length == 7)
                                scale_val = temp_scale_val.Substring(1, 5);
                        }
                        catch (System.IO.IOException)
                        {
                        }
                    }

                    port.Close();

                    if (scale_val.Length == 5) {
                        // Spaces are padded as zeros. The five digits split 2 + 3 with a leading
                        // zero, so "01250" becomes "001.250".
                        scale_val = scale_val.Replace(' ', '0');
                        string Final = scale_val[2] + "" + scale_val[3] + "" + scale_val[4];
                        string First = 0 + "" + scale_val[0] + "" + scale_val[1];
                        scale_val = First + "." + Final;
                    }

                }
                catch (System.IO.IOException)
                {
                    return "";
                }

				return scale_val;
            }
        }
		#endregion

		#region Prix3Light
		/// <summary>
		/// Implementação das configurações específicas para a balança Prix3Light.
		/// </summary>
		public class Prix3Light : Prix3
		{
			
		}
		#endregion

		#region Asep30
		/// <summary>
		/// Implementação das configurações específicas para a balança Asep30.
		/// </summary>
		public class Asep30 : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança Asep30.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                try {
                port.Open();

                // The loop stops as soon as the raw reply contains "ddd.ddd" anywhere. That reply
                // is returned as read, without trimming.
                for (int i = 0; i < attempts && Regex.IsMatch(scale_val, "[0-9]{3}\\.[0-9]{3}") == false; ++i)
                {
                    try
                    {
                        port.Write("<$>(0x24, 36d)\n");
                        // The reply is read after the ScaleReadTimeout wait, or 500 ms when
                        // that is zero or less.
                        System.Threading.Thread.Sleep(Utils.IniFile.ScaleReadTimeout <= 0 ? 500 : Utils.IniFile.ScaleReadTimeout);

                        scale_val = port.ReadExisting();
                        Console.WriteLine(scale_val);
                    }
                    catch (System.Exception)
                    {

                    }
                }

                port.Close();

                return scale_val;

                    }
                catch (System.IO.IOException)
                {

                    // An IOException here returns null, unlike the empty string the other models
                    // return.
                    return null;

                }

            }

        }
        #endregion

        #region Ruby
        /// <summary>
        /// Implementação das configurações específicas para a balança Ruby.
        /// </summary>
        public class Ruby : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança Ruby.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                try
                {
                  port.Open();

			for (int i = 0; i < attempts && scale_val.Length != 7; ++i)
			{
				try
				{
					port.Write(((char)5).ToString());
					System.Threading.Thread.Sleep(150);
					string temp_scale_val = port.ReadExisting();
					// A ten-character reply yields seven characters after the first one. Index 6
					// is not used when the value is rebuilt.
					if (temp_scale_val.Length == 10)
						scale_val = temp_scale_val.Substring(1, 7);
				}
				catch (System.IO.IOException)
				{

				}
			}
			
			port.Close();

			if (scale_val.Length == 7)
			{
				scale_val = scale_val.Replace(' ', '0');
				// Both halves are reversed. The three low characters become the decimals and the
				// next three the integer part. For example, "052100" at indices 0–5 reads as
				// "001.250".
				string final = scale_val[2] + "" + scale_val[1] + "" + scale_val[0];
				string first = scale_val[5] + "" + scale_val[4] + "" + scale_val[3];
				scale_val = first + "." + final;
			}

		}
			catch (System.IO.IOException)
			{
				return "";
			}

			return scale_val;
	}
	}
	#endregion

#region RubyBA-50+
	/// <summary>
	/// Implementação das configurações específicas para a balança RubyBA-50+.
	/// </summary>
	public class RubyBA50 : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança RubyBA-50+.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                try
                {
                    port.Open();

			for (int i = 0; i < attempts && scale_val.Length != 6; ++i)
			{
				try
				{
                                    System.Threading.Thread.Sleep(150);
					string temp_scale_val = port.ReadExisting();
                                    string[] Separator = { "\n" };
                                    string[] values = temp_scale_val.Split(Separator, System.StringSplitOptions.None);
                                    // The i-th newline-separated segment of this attempt's read is
                                    // checked, so attempt 0 looks at the first line and attempt 1
                                    // at the second.
                                    if (values[i].Length == 8)
                                        scale_val = values[i].Substring(1, 6);
				}
				catch (System.IO.IOException)
				{

				}
				catch (System.IndexOutOfRangeException) { }
			}
			
			port.Close();

			if (scale_val.Length == 6) {
				// Six characters are prefixed with "0". Any decimal point is expected to be in the
				// reply already, so "01.250" becomes "001.250".
				scale_val = "0" + scale_val.Replace(' ', '0');
			}

		}
			catch (System.IO.IOException)
			{
				return "";
			}

			return scale_val;
	}
	}
	#endregion

#region DibaG
	/// <summary>
	/// Implementação das configurações específicas para a balança Diba-G.
	/// </summary>
	public class DibaG : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança Diba-G.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                try
                {
                    port.Open();

			for (int i = 0; i < attempts && scale_val.Length != 5; ++i)
			{
				try
				{
					port.Write(((char)5).ToString());
					System.Threading.Thread.Sleep(100);
					string temp_scale_val = port.ReadExisting();
					// A 15-character reply yields eight characters from offset 5. The first three
					// are dropped, leaving five digits, which are then regrouped 2 + 3 with a
					// leading zero.
					if (temp_scale_val.Length == 15)
						scale_val = temp_scale_val.Substring(5, 8).Remove(0, 3);
				}
				catch (System.IO.IOException)
				{

				}
			}
			
			port.Close();

			if (scale_val.Length == 5) {
				string Final = scale_val[2] + "" + scale_val[3] + "" + scale_val[4];
				string First = 0 + "" + scale_val[0] + "" + scale_val[1];
				scale_val = First + "." + Final;
			}

		}
			catch (System.IO.IOException)
			{
				return "";
			}

			return scale_val;
	}
	}
	#endregion

	#region HoneyWell
	/// <summary>
	/// Implementação das configurações específicas para a balança HoneyWell.
	/// </summary>
	public class HoneyWell : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança HoneyWell.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                try
                {
                    port.Open();

			for (int i = 0; i < attempts && scale_val.Length != 6; ++i)
			{
				try
				{
					port.Write("W");
					System.Threading.Thread.Sleep(100);
					string temp_scale_val = port.ReadExisting();
					if (temp_scale_val.Length == 8)
						scale_val = temp_scale_val.Substring(1, 6);
				}
				catch (System.IO.IOException)
				{

				}
			}
			
			port.Close();

			if (scale_val.Length == 6)
			{
				// The six characters after the first are kept and prefixed with "0". They are
				// expected to already contain the separator, as in "01.250", which becomes
				// "001.250".
				scale_val = "0" + scale_val;
			}

		}
			catch (System.IO.IOException)
			{
				return "";
			}

			return scale_val;
	}
	}
	#endregion

#region GramX-FOC
	/// <summary>
	/// Implementação das configurações específicas para a balança GramX-FOC.
	/// </summary>
	public class GramXFOC : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança GramX-FOC.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                string temp_scale_val = "";

                try
                {
                    port.Open();

			for (int i = 0; i < attempts && scale_val.Length != 6; ++i)
			{
				try
				{
						port.Write(new byte[] { 36 }, 0, 1);
						System.Threading.Thread.Sleep(500);
						temp_scale_val = port.ReadExisting();
					if (temp_scale_val.Length == 12)
						scale_val = temp_scale_val.Substring(4, 6);
				}
				catch (System.IO.IOException)
				{
				
				}
			}
			
			port.Close();

			if (scale_val.Length == 6)
			{
				scale_val = scale_val.Replace(" ", "0");
				scale_val = "0" + scale_val;
			}
		}
			catch (System.IO.IOException)
			{
				return "";
			}

			return scale_val;
	}
	}
	#endregion

#region Tissot
	/// <summary>
	/// Implementação das configurações específicas para a balança Tissot.
	/// </summary>
	public class Tissot : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança Tissot.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                string temp_scale_val = "";

                try
                {
                    port.Open();

			for (int i = 0; i < attempts && scale_val.Length != 6; ++i)
			{
				try
				{
						port.Write(new byte[] { 0x77, 0x0D }, 0, 2);
						System.Threading.Thread.Sleep(500);
						temp_scale_val = port.ReadExisting();
					if (temp_scale_val.Length == 16)
						scale_val = temp_scale_val.Substring(1, 6);
				}
				catch (System.IO.IOException)
				{
				
				}
			}
			
			port.Close();

			if (scale_val.Length == 6)
			{
				scale_val = "0" + scale_val;
			}
		}
			catch (System.IO.IOException)
			{
				return "";
			}

			return scale_val;
	}
	}
	#endregion

#region PDII
	/// <summary>
	/// Implementação das configurações específicas para a balança PDII.
	/// </summary>
	public class PDII : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança PDII.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                string temp_scale_val = "";

                try
                {
                    port.Open();

			for (int i = 0; i < attempts && scale_val.Length != 6; ++i)
			{
				try
				{
						port.Write(new byte[] { 0x05, 0x11 }, 0, 2);
						System.Threading.Thread.Sleep(500);
						temp_scale_val = port.ReadExisting();
					if (temp_scale_val.Length == 16)
						scale_val = temp_scale_val.Substring(5, 6);
					
				}
				catch (System.IO.IOException)
				{

				}
			}
			
			port.Close();

			if (scale_val.Length == 6)
			{
				scale_val = "0" + scale_val.Replace(" ", "0");
			}
		}
			catch (System.IO.IOException)

			{
				return "";
			}

			return scale_val;
	}
	}
	#endregion

	#region MedinesPtiType0
	/// <summary>
	/// Implementação das configurações específicas para a balança Medines Pti.
	/// </summary>
	public class MedinesPtiType0 : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança Medines Pti.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                try
                {
                    port.Open();

			for (int i = 0; i < attempts && scale_val.Length != 7; ++i)
			{
				try
				{
					System.Threading.Thread.Sleep(200);
					string temp_scale_val = port.ReadExisting();
                                    string[] substring = temp_scale_val.Split(("\r\n").ToCharArray());
                                    // The i-th entry after splitting on '\r' and '\n' separately
                                    // is checked. A CRLF pair leaves an empty entry between lines,
                                    // so entry indices do not match line numbers.
                                    if (substring[i].Length == 7)
                                        scale_val = substring[i];
				}
				catch (System.IO.IOException)
				{
					
				}
				catch (System.IndexOutOfRangeException) { }
			}
			
			port.Close();

			if (scale_val.Length == 7) {
				// Index 3 is skipped. For example, "001,250" becomes "001.250".
				string Final = scale_val[4] + "" + scale_val[5] + "" + scale_val[6];
				string First = scale_val[0] + "" + scale_val[1] + "" + scale_val[2];
				scale_val = First + "." + Final;
			}

		}
			catch (System.IO.IOException)
			{
				return "";
			}

			return scale_val;
	}
	}
	#endregion
		
		#region MedinesPti
		/// <summary>
		/// Implementação das configurações específicas para a balança Medines Pti.
		/// </summary>
		public class MedinesPti : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança Medines Pti.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                try
                {
                port.Open();
		
			for (int i = 0; i < attempts && scale_val.Length != 6; ++i)
			{
				try
				{
					System.Threading.Thread.Sleep(100);
						string temp_scale_val = port.ReadExisting();
						string[] substring = temp_scale_val.Split(("\r\n").ToCharArray());
						temp_scale_val = substring[0];
						// Only the first line of each read is examined. Its characters 3–8 become
						// the value, regrouped 2 + 3 with a leading zero.
						if (temp_scale_val.Length == 16)
                            scale_val = temp_scale_val.Substring(3, 6);
				}
					catch (System.IO.IOException e)
				{
							Utils.Log.Write(e);
				}
			}
			
			port.Close();

			if (scale_val.Length == 6) {
				string Final = scale_val[2] + "" + scale_val[3] + "" + scale_val[4];
				string First = 0 + "" + scale_val[0] + "" + scale_val[1];
				scale_val = First + "." + Final;
			}

		}
			catch (System.IO.IOException)
			{
				return "";
			}

			return scale_val;
	}
	}
	#endregion

#region B0Checkout
	/// <summary>
	/// Implementação das configurações específicas para a balança B0Checkout.
	/// </summary>
	public class B0Checkout : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança B0Checkout.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>

            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                try
                {
                    port.Open();

			for (int i = 0; i < attempts && scale_val.Length != 7; ++i)
			{
				try
				{
					port.Write("$");
					System.Threading.Thread.Sleep(150);
					string temp_scale_val = port.ReadExisting();
					if (temp_scale_val.Length == 11)
						scale_val = temp_scale_val.Substring(5, 5);
				}
				catch (System.IO.IOException)
				{

				}
			}
			
			port.Close();

			if (scale_val.Length == 5) {
				string Final = scale_val[2] + "" + scale_val[3] + "" + scale_val[4];
				// Only the first digit is kept as the integer part, and index 1 is skipped. For
				// example, "1.250" becomes "001.250".
				string First = 0 + "" + 0 + "" + scale_val[0];
				scale_val = First + "." + Final;
			}

		}
			catch (System.IO.IOException)
			{
				return "";
			}

			return scale_val;
	}
	}
	#endregion

#region Aviator700
	/// <summary>
	/// Implementação das configurações específicas para a balança Aviator700.
	/// </summary>
	public class Aviator7000 : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança Aviator700.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                try
                {
                    port.Open();

			for (int i = 0; i < attempts && scale_val.Length != 7; ++i)
			{
				try
				{
						port.Write("W" + "" + '\r');
						System.Threading.Thread.Sleep(150);
					string temp_scale_val = port.ReadExisting();
					if (temp_scale_val.Length == 16)
						scale_val = temp_scale_val.Substring(0, 7);
				}
				catch (System.IO.IOException)
				{

				}
			}
			
			port.Close();

			if (scale_val.Length == 7) {
				string Final = scale_val[4] + "" + scale_val[5] + "" + scale_val[6];
				// Index 0, a sign or status character, and index 3 are skipped. For example, "
				// 01.250" becomes "001.250".
				string First = 0 + "" + scale_val[1] + "" + scale_val[2];
				scale_val = First + "." + Final;
			}

		}
			catch (System.IO.IOException)
			{
				return "";
			}

			return scale_val;
	}
	}
	#endregion

#region PC100
	/// <summary>
	/// Implementação das configurações específicas para a balança PC100.
	/// </summary>
	public class PC100 : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança PC100.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                try
                {
                    port.Open();

			for (int i = 0; i < attempts && scale_val.Length != 7; ++i)
			{
				try
				{

						port.Write("W" + "" + '\r');
						System.Threading.Thread.Sleep(150);
					string temp_scale_val = port.ReadExisting();
					if (temp_scale_val.Length == 16)
						scale_val = temp_scale_val.Substring(0, 7);
				}
				catch (System.IO.IOException)
				{
					
				}
			}
			
			port.Close();

			if (scale_val.Length == 7)
			{
				// The value is regrouped the same way as Aviator7000: indices 1–2 form the integer
				// part, with a leading zero, and indices 4–6 the decimals.
				string Final = scale_val[4] + "" + scale_val[5] + "" + scale_val[6];
				string First = 0 + "" + scale_val[1] + "" + scale_val[2];
				scale_val = First + "." + Final;
			}

		}
			catch (System.IO.IOException)
			{
				return "";
			}

			return scale_val;
	}
	}
	#endregion

#region Ruby Delta
	/// <summary>
	/// Implementação das configurações específicas para a balança RubyDelta.
	/// </summary>
    public class RubyDelta : ACheckoutScale
    {
        /// <summary>
        /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança RubyDelta.
        /// </summary>
        /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
        /// <param name="attempts">Número de tentativas.</param>
        /// <returns>Dados da balança em string.</returns>
        public override string GetWeight(SerialPort port, int attempts)
        {
            string scale_val = "";
		string temp_scale_val = "";
            // This model returns final_string, which stays empty unless four characters were
            // parsed.
            string final_string = "";
		try
		{
			port.Open();
		string finalstring = "";
            
			for (int i = 0; i < attempts && scale_val.Length != 4; ++i)
			{
				try
				{
					System.Threading.Thread.Sleep(100);
					// Reads accumulate across attempts, and the i-th space-separated token is
					// examined, so each attempt looks one token further into the stream.
					finalstring = finalstring + port.ReadExisting();
					string[] Separator = { " " };
					string[] values = finalstring.Split(Separator, System.StringSplitOptions.None);
					temp_scale_val = values[i];
					if (temp_scale_val.Length == 7)
						scale_val = temp_scale_val.Substring(3, 4);

				}
				catch (System.IO.IOException)
				{
					
				}
				catch (System.IndexOutOfRangeException) { }
			}
			
			port.Close();

			if (scale_val.Length == 4)
			{
				// Four characters are reversed, and the integer part is one digit. For example,
				// "0521" gives "001.250".
				string Final = scale_val[2] + "" + scale_val[1] + "" + scale_val[0];
				string First = 0 + "" + 0 + "" + scale_val[3];
				final_string = First + "." + Final;
			}

		}
		catch (System.IO.IOException)
		{
			port.Close();
			return "";
		}
            return final_string;
	}
	}
	#endregion

	#region DibaG310
	/// <summary>
	/// Implementação das configurações específicas para a balança Diba G310.
	/// </summary>
	public class DibaG310 : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança Diba G310.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                try
                {
                    port.Open();

			for (int i = 0; i < attempts && scale_val.Length != 6; ++i)
			{
				try
				{
					port.Write("D" + "" + '\r' + "" + '\n');
					// Each attempt waits 1.25 s, so several attempts block the caller for several
					// seconds.
					System.Threading.Thread.Sleep(1250);
					string temp_scale_val = port.ReadExisting();
					// A reply shorter than eight characters makes Substring throw, and the
					// attempt is repeated.
					temp_scale_val = temp_scale_val.Substring(2, 6);
					if (temp_scale_val.Length == 6)
						scale_val = temp_scale_val;

				}
				catch (System.IO.IOException)
				{
				
				}
				catch (System.ArgumentOutOfRangeException) { }
			}
			
			port.Close();

			if (scale_val.Length == 6)
			{
				int scaleValFirstChar = 0;
				// A non-digit first character is turned into "0" wherever it appears in the value,
				// before the digits are regrouped.
				if (!Int32.TryParse(scale_val[0]+"",out scaleValFirstChar))
				{
					scale_val = scale_val.Replace((scale_val[0]+""), "0");
				}
				// Index 2 is skipped. For example, "012,50" gives "001.250".
				string Final = scale_val[3] + "" + scale_val[4] + "" + scale_val[5];
				string First = 0 + "" + scale_val[0] + "" + scale_val[1];
				scale_val = First + "." + Final;
			}

		}
		catch (System.IO.IOException)
		{
			if (port!=null && port.IsOpen)
				port.Close();
			return "";
		}

		return scale_val;
	}
	}
	#endregion

#region UWEAM15K
	/// <summary>
	/// Implementação das configurações específicas para a balança UW-EAM-15K.
	/// </summary>
	public class UWEAM15K : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança UW-EAM-15K.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                     try
                     {
			port.Open();
			string finalstring = "";
			for (int i = 0; i < attempts && scale_val.Length != 7; ++i)
			{
					try
					{
						System.Threading.Thread.Sleep(100);
						finalstring = finalstring + port.ReadExisting();
						string[] Separator = { "\r\r\n" };
						string[] values = finalstring.Split(Separator, System.StringSplitOptions.None);
						// The stream is split on "\r\r\n", and the i-th record is checked. A
						// seven-character record such as "001.250" is split 3 + 3 around index 3.
						if (values[i].Length == 7)
							scale_val = values[i];
					}
					catch (System.IO.IOException)
				{
						
				}
				catch (System.IndexOutOfRangeException) { }
			}
			
			port.Close();

			if (scale_val.Length == 7) {
				string Final = scale_val[4] + "" + scale_val[5] + "" + scale_val[6];
				string First = scale_val[0] + "" + scale_val[1] + "" + scale_val[2];
				scale_val = First + "." + Final;
			}

		}
			catch (System.IO.IOException)
			{
				return "";
		}

		return scale_val;
	}
	}
	#endregion

#region DataValueCO1
	/// <summary>
	/// Implementação das configurações específicas para a balança Data Value CO1.
	/// </summary>
	public class DataValueCO1 : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança Data Value CO1.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                try
                {
			port.Open();

                    string finalstring = "";
                    for (int i = 0; i < attempts && scale_val.Length != 7; ++i) {
                        try {
                            System.Threading.Thread.Sleep(100);
                            finalstring = finalstring + port.ReadExisting();
                            string[] split = finalstring.Split(("\r\n").ToCharArray());
                            // The accumulated buffer is replaced by the i-th split entry, so the
                            // next attempt appends new data onto that entry only.
                            finalstring = split[i];
                            // Substring throws on a short entry, and the attempt is repeated.
                            string temp_scale_val = finalstring.Substring(3, 7);
                            if (temp_scale_val.Length == 7)
                                scale_val = temp_scale_val;
                        } catch (System.IO.IOException) {

                        }
                        catch (System.IndexOutOfRangeException) { }
                        catch (System.ArgumentOutOfRangeException) { }
                    }
			
			port.Close();

               if (scale_val.Length == 7) {
                       scale_val = scale_val.Replace(" ", "0");
				string Final = scale_val[4] + "" + scale_val[5] + "" + scale_val[6];
				string First = scale_val[0] + "" + scale_val[1] + "" + scale_val[2];
				scale_val = First + "." + Final;
			}

		}
			catch (System.IO.IOException)
			{
				return "";
				
		}

		return scale_val;
	}
	}
	#endregion

#region DS700E
	/// <summary>
	/// Implementação das configurações específicas para a balança DS700E.
	/// </summary>
	public class DS700E : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança DS700E.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                    try
                    {
			port.Open();

			string finalstring = "";
                    for (int i = 0; i < attempts && scale_val.Length != 7; ++i)
			{
                            try {
                                System.Threading.Thread.Sleep(500);

					finalstring = finalstring + port.ReadExisting();
						// Parsing waits until a full CRLF has arrived. A record longer than eight
						// characters yields seven characters from offset 3, while an exactly
						// seven-character record is used as is.
						if(finalstring.Contains("\r\n"))
						{
							string[] split = finalstring.Split(("\r\n").ToCharArray());
							finalstring = split[i];
							if (finalstring.Length>8)
							{
								Utils.Log.Write(finalstring);
								string temp_scale_val = finalstring.Substring(3, 7);
								if (temp_scale_val.Length == 7)
									scale_val = temp_scale_val;
							}
							else if (finalstring.Length == 7)
							{
								scale_val = finalstring;
							}
						}

				}
                            catch (System.IO.IOException) {

                            }
                            catch (System.IndexOutOfRangeException) { }
                    }
			
			port.Close();


            if (scale_val.Length == 7)
            {
                scale_val = scale_val.Replace(" ", "0");
                string Final = scale_val[4] + "" + scale_val[5] + "" + scale_val[6];
                string First = scale_val[0] + "" + scale_val[1] + "" + scale_val[2];
                scale_val = First + "." + Final;
            }

		}
			catch (System.IO.IOException)
			{
				return "";
			}

			return scale_val;
	}
	}
	#endregion

#region Ruby LCD
	/// <summary>
	/// Implementação das configurações específicas para a balança RubyLCD.
	/// </summary>
	public class RubyLCD : ACheckoutScale
        {

            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança RubyLCD.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
		string temp_scale_val = "";
            try
            {
			port.Open();
			string finalstring = "";
			for (int i = 0; i < attempts && scale_val.Length != 7; ++i)
			{
				try
				{
					System.Threading.Thread.Sleep(100);
					finalstring = finalstring + port.ReadExisting();
					string[] Separator = { " " };
					string[] values = finalstring.Split(Separator, System.StringSplitOptions.None);
                            // The i-th space-separated token of the accumulated stream is used
                            // directly when it is seven characters long. No regrouping is applied.
                            temp_scale_val = values[i];
                        if (temp_scale_val.Length == 7)
                            scale_val = temp_scale_val;


				}
				catch (System.IO.IOException)
				{
					
				}
				catch (System.IndexOutOfRangeException) { }
			}
			
			port.Close();

                    if (scale_val.Length == 7) {
                        scale_val = scale_val.Replace(" ", "0");
                    }
                }
                    catch (System.IO.IOException)
                    {
                        port.Close();
                        return "";
		}
            return scale_val;
	}
	}
	#endregion

#region Ruby200S
	/// <summary>
	/// Implementação das configurações específicas para a balança Ruby200S.
	/// </summary>
	public class Ruby200S : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança Ruby200S.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                string temp_scale_val = "";
                try
                {
			port.Open();
                        port.Write("" + (char)(5));
			System.Threading.Thread.Sleep(250);
					scale_val = port.ReadExisting();
			port.Close();
                    if (scale_val.Length >= 7)
                    {
                        // Every non-digit is removed, so the result carries no separator, and its
                        // length depends on the reply.
                        scale_val = Regex.Replace(scale_val, "[^\\d]", "");
                        scale_val = scale_val.Replace(" ", "0");
                    }
		}
			catch (System.IO.IOException)
			{
				port.Close();
				return "";
		}
			return scale_val;
	}
	}
	#endregion

#region RubyRK100
	/// <summary>
	/// Implementação das configurações específicas para a balança RubyRK100.
	/// </summary>
	public class RubyRK100 : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança RubyRK100.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
                string temp_scale_val = "";
                Decimal decimalVal = 0;
			try
			{
				port.Open();
				port.Write("" + (char)(5));
				System.Threading.Thread.Sleep(250);
				scale_val = port.ReadExisting();
				port.Close();
				if (scale_val.Length >= 7)
				{
					scale_val = scale_val.Replace(" ", "0");
					// The parsed decimal is not used. The reply is returned with only spaces
					// replaced.
					StringUtils.TryGetDecimal(scale_val, out decimalVal);
				}

			}
			catch (System.IO.IOException)
			{
				port.Close();
				return "";
			}
			return scale_val;
	}
	}
	#endregion

#region Filizola Ruby SL-15
	/// <summary>
	/// Implementação das configurações específicas para a balança Filizola SL-15.
	/// </summary>
	public class Filizola : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança Filizola SL-15.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
			try
			{
				port.Open();
						port.Write("" + (char)(5));
						System.Threading.Thread.Sleep(250);
						scale_val = port.ReadExisting();
						port.Close();
						System.Console.WriteLine("FilizolaRead: " + scale_val);

						//Verifica se os valores são maiores os menores ao mesmo tempo.
						//Exemplo: 0.724 kg 0.718 kg -> [0.724] é maior que [0.0071]
						if (scale_val.Length >= 6)
						{
							string[] scales = scale_val.Split(new char[] { ' ' });

							if (scales.Length >= 2)
							{
								// Every non-digit is removed before the values are parsed.
								scales[0] = Regex.Replace(scales[0], "[^\\d]", "");
								scales[1] = Regex.Replace(scales[1], "[^\\d]", "");

								int scaleA = 0;
								int scaleB = 0;

								Int32.TryParse(scales[0], out scaleA);
								Int32.TryParse(scales[1], out scaleB);

								System.Console.WriteLine("Filizola Values : {0} : {1}", scales[0], scales[1]);
								System.Console.WriteLine("Filizola Values : {0} : {1}", scaleA, scaleB);

								//IF A ESTÁ DANDO ERRO vai retornar ""
								if (scaleA - scaleB <= 0)
								{
									return "";
								}
								else
								{
									scale_val = scales[0];
								}

							}
							else
							{
								scale_val = Regex.Replace(scale_val, "[^\\d]", "");
								scale_val = scale_val.Replace(" ", "0");

							}


						}
						else
						{
							scale_val = "";
						}

				}
			catch (System.IO.IOException)
			{
				port.Close();
				return "";
			}

					System.Console.WriteLine("Filizola return {0}", scale_val);
			return scale_val;
	}

	}
	#endregion

#region Minerva
	/// <summary>
	/// Implementação das configurações específicas para a balança Minerva.
	/// </summary>
	public class Minerva : ACheckoutScale
        {
            /// <summary>
            /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança Minerva.
            /// </summary>
            /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
            /// <param name="attempts">Número de tentativas.</param>
            /// <returns>Dados da balança em string.</returns>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string scale_val = "";
		try
            {
			port.Open();
				port.Write("$" + "\r" + "\n");
				System.Threading.Thread.Sleep(100);
				scale_val = port.ReadExisting();
				port.Close();
				System.Console.WriteLine("Minerva: " + scale_val);
				// Framing characters, spaces, letters A and B and line breaks are removed. The
				// rest is right-padded with "0" to at least seven characters, so "1.25" becomes
				// "1.25000".
				scale_val = scale_val.Replace("\u0002", "");
				scale_val = scale_val.Replace("\u0003", "");
				scale_val = scale_val.Replace(" ", "");
				scale_val = scale_val.Replace("A", "");
				scale_val = scale_val.Replace("B", "");
				scale_val = scale_val.Replace("\r", "");
				scale_val = scale_val.Replace("\n", "");
				// The empty loop body is intended. The condition appends zeros until the length
				// reaches seven.
				for (; scale_val.Length < 7; scale_val += "0") ;
				System.Console.WriteLine("Minerva: " + scale_val);
		}
			catch (System.IO.IOException)
			{
				port.Close();
				return "";
		}
			return scale_val;
	}
	}
	#endregion

	#region Generic Scale
	/// <summary>
	/// Implementação das configurações específicas para a balança Genérica.
	/// </summary>
	public class GenericScale : ACheckoutScale
    {
        #region Constructors
        /// <summary>
        /// Method reponsible for the genericscale creation
        /// </summary>
        public GenericScale()
        {
        }
        #endregion

        #region GetWeight Methods

        /// <summary>
        /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança Genérica.
        /// </summary>
        /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
        /// <param name="attempts">Número de tentativas.</param>
        /// <returns>Dados da balança em string.</returns>
        public override string GetWeight(SerialPort port, int attempts)
        {
            //Pega os comandos a serem enviados para a balança
            string commandString = Utils.IniFile.ScaleCommand;
            string[] commandValues;
            String commandResult = "";
			
            try
            {
                //Se for necessário, separa os comandos pelo " "
                commandValues = commandString.Split(new char[] { ' ' });
                //Em um For separa cada comando e o converte do valor 
                //em Int para seu correspondente em char e adiciona na porta
                for (int i = 0; i < commandValues.Length; ++i)
                {
                    //Confere se o valor é um comando de Open, Close, Sleep, Read...
                    if ((commandValues[i] != null) && (commandValues[i].Contains("<<")))
                    {
                        //Se for então ele envia o comando e captura o resultado da execução
                        commandResult += this.ExecuteCommand(port,commandValues[i]);
                    }
                    else
                    {
                        //Senão ele envia o comando para a porta 
                        Console.WriteLine("Sending Char..." + commandValues[i]);
                        // A token that is not a number makes Convert.ToInt32 throw. That aborts
                        // the rest of the script inside the outer catch, and whatever was read so
                        // far is still parsed below.
                        port.Write(System.Convert.ToChar(System.Convert.ToInt32(commandValues[i])).ToString());
                    }
                }

            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
                Console.WriteLine(ex.Message.ToString());
                if (commandString != null && commandString.ToUpper().Contains("<<CLOSE"))
                    this.ExecuteCommand(port, "<<CLOSE>>");
            }
            // Configuração para enviar o peso 0000.00kg na tela, assim o sistema trata do
            // comportamento da balança para não permitir enviar items até que o 
            // valor não seja > 0.
            if (commandResult.Contains("-"))
                return "000000";

            // The decimal position comes from the settings. The result is cut or padded to seven
            // characters, so a value built as "012.3450" is returned as "012.345" and a short one
            // is filled with trailing zeros.
            commandResult = BuildScaleValueString(commandResult, System.Convert.ToInt32(Utils.IniFile.ScaleDecimalPosition));
            return (commandResult + "0000000").Substring(0, 7);

        }


        /// <summary>
        /// Method responsible for executing commands sent to Generic Scale
        /// </summary>
        /// <param name="port">SerialPort port to send and read commands</param>
        /// <param name="commandString">String command to be executed</param>
        /// <returns>The result for the executed command. If no result exists this method must return empty</returns>
        public string ExecuteCommand(SerialPort port, String commandString)
        {
            String result = "";
            String[] commandValues;
            String command;
            String commandParam = "";
            int sleepTime = 100;
            // Brackets and spaces are stripped before splitting on '=', so "<<SLEEP=300>>" yields
            // the command "SLEEP" with the parameter "300".
            commandString = commandString.Replace("<<", "");
            commandString = commandString.Replace(">>", "");
            commandString = commandString.Replace(" ", "");
            //Se os comandos contém um valor de sleep ou similar
            //então esse valor é armazenado separadamente
            commandValues = commandString.Split(new char[] { '=' });
            if ((commandValues != null) && (commandValues.Length > 0))
            {
                commandString = commandValues[0];
                if (commandValues.Length >= 2)
                    commandParam = commandValues[1];
            }

            command = commandString.ToUpper();
            // ToUpper never returns null, so the switch is always reached.
            if (command != null)
            {
                switch (command)
                {
                    //comando para Abrir o leitor da balança.
                    case "OPEN":
                        Console.WriteLine("Opening port...");
                        // OPEN throws if the port is already open. The exception propagates to
                        // GetWeight, which stops the script.
                        port.Open();
                        break;
                    //comando para Fechar o leitor da balança.
                    case "CLOSE":
                        Console.WriteLine("Closing...");
                        if ((port != null) && (port.IsOpen == true))
                            port.Close();
                        break;
                    //comando para aguardar a balança antes de enviar o comando novamente.
                    case "WAIT":
                    case "SLEEP":
                        Console.WriteLine("Sleeping..." + commandParam);

                        // A missing or non-numeric parameter falls back to 100 ms. For example,
                        // "<<WAIT>>" sleeps 100 ms.
                        if (Int32.TryParse(commandParam, out sleepTime) == false)
                            sleepTime = 100;

                        System.Threading.Thread.Sleep(sleepTime);
                        break;
                    //comando para ler a balança.
                    case "READ":
                        try
                        {
                            Console.WriteLine("ReadExisting...");
                            result = port.ReadExisting();
                        }
                        catch (System.Exception exc)
                        {
                            Console.WriteLine("Error Reading Port Data:\n" + exc.Message.ToString());
                        }
                        break;
                    default:
                        Console.WriteLine("[%1]Unknown Function or Value using ViewUtils.scale.", commandString);
                        Log.Write("Unknown Function or Value using ViewUtils.scale.");
                        break;
                }
            }


            return result;
        }
        #endregion
        #region Methods 
        /// <summary>
        /// Method reponsible for the generic scale String Value builder, this method is called after ExecuteCommand at GetWeight.
        /// It builds the final string read, remove extra digits if lenth is different to ScaleReadLen, it reverses the digits if the config ScaleReverse is true 
        /// and add decimal to the string if ScaleDecimalPosition is different from 0 and its position is valid.
        /// </summary>
        /// <param name="valueString">string to be validated</param>
        /// <param name="position">the decimal separator position</param>
        /// <returns></returns>
        public static String BuildScaleValueString(String valueString, int position)
        {
            Console.WriteLine("Scale Read:" + valueString);
            // Remove not digits chars from the string, letters for sample.
            valueString = System.Text.RegularExpressions.Regex.Replace(valueString, @"[^\d]", "");

            // A string longer than ScaleReadLen is truncated to that length. A shorter one is
            // padded with zeros up to it on the high-order side. With a length of 6 and the
            // input "123", the result is "000123" (reversed: "123000").
            if (valueString.Length > Utils.IniFile.ScaleReadLen)
                valueString = valueString.Substring(0, Utils.IniFile.ScaleReadLen);
            else if (valueString.Length < Utils.IniFile.ScaleReadLen)
                valueString = Utils.IniFile.ScaleReverse ? valueString.PadRight(Utils.IniFile.ScaleReadLen, '0') : valueString.PadLeft(Utils.IniFile.ScaleReadLen, '0');

            // Reversal happens after truncation or padding, so any padding zeros end up at the
            // front of the reversed string.
            if (Utils.IniFile.ScaleReverse == true)
            {
                try
                {
                    Console.WriteLine("Reverse String!");
                    char[] charArray = valueString.ToCharArray();
                    Array.Reverse(charArray);
                    valueString = new string(charArray);
                }
                catch (System.Exception exc)
                {
                    Console.WriteLine("Error Reversing." + exc.ToString());
                }
            }

            // The separator is inserted only when 0 < position < ScaleReadLen. With position 3 and
            // "001250", the result is "001.250". Otherwise a trailing "0" is appended and no
            // separator is added.
            if (position > 0 && position < Utils.IniFile.ScaleReadLen)
            {
                valueString = valueString.Substring(0, position) + "." + valueString.Substring(position, (valueString.Length - position));
            }
            else
            {

                Console.WriteLine("Scale decimal separator position definition Invalid!");
                valueString = valueString + 0;
            }

            Console.WriteLine("Scale Final Value:" + valueString);
            return valueString;
        }
        #endregion
    }

	#endregion

	#region KingshipKSP30
	/// <summary>
	/// Implementação das configurações específicas para a balança KingshipKSP30.
	/// </summary>
	public class KingshipKSP30 : ACheckoutScale
    {
        /// <summary>
        /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança KingshipKSP30.
        /// </summary>
        /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
        /// <param name="attempts">Número de tentativas.</param>
        /// <returns>Dados da balança em string.</returns>
        public override string GetWeight(SerialPort port, int attempts)
        {
            string scale_val = "";
            try
            {
                port.Open();

                for (int i = 0; i < attempts && scale_val.Length != 6; ++i)
                {
                    try
                    {
                        port.Write("D" + "" + '\r' + "" + '\n');
                        // A timeout of zero or less in the settings falls back to a 500 ms wait.
                        if (Utils.IniFile.ScaleReadTimeout <= 0)
                            System.Threading.Thread.Sleep(500);
                        else
                            System.Threading.Thread.Sleep(Utils.IniFile.ScaleReadTimeout);


                        string temp_scale_val = port.ReadExisting();
                        // A reply shorter than eight characters makes Substring throw. That is
                        // handled by the catch and counted as a failed attempt.
                        temp_scale_val = temp_scale_val.Substring(2, 6);

                        if (temp_scale_val.Length == 6)
                            scale_val = temp_scale_val;

                    }
                    catch (Exception)
                    {
                        // Any failure inside an attempt closes and reopens the port, so the next
                        // attempt starts on a fresh connection.
                        TryReuseThePort(port);
                    }

                }

                port.Close();

                if (scale_val.Length == 6)
                {
                    int scaleValFirstChar = 0;
                    // A non-digit first character, such as a sign or a space, is replaced by "0".
                    // Replace swaps every occurrence of that character, not only the first one.
                    if (!Int32.TryParse(scale_val[0] + "", out scaleValFirstChar))
                    {
                        scale_val = scale_val.Replace((scale_val[0] + ""), "0");
                    }
                    // The character at index 2 is skipped. For example, "012.50" becomes "001" +
                    // "." + "250", giving "001.250".
                    string Final = scale_val[3] + "" + scale_val[4] + "" + scale_val[5];
                    string First = 0 + "" + scale_val[0] + "" + scale_val[1];
                    scale_val = First + "." + Final;
                }
            }
            catch (Exception exc)
            {
                Utils.Log.Write(exc);
                Utils.Log.Write("ScaleReadError:{0}", scale_val);
                try
                {
                    if (port != null && port.IsOpen)
                        port.Close();
                }
                catch (Exception exc1)
                {
                    Utils.Log.Write(exc1);
                }

                return "";
            }

            return scale_val;
        }
    }
    #endregion

    #region CASErPLUS
    /// <summary>
    /// Implementação das configurações específicas para a balança CASErPLUS.
    /// </summary>
    public class CASErPLUS : ACheckoutScale
    {
        /// <summary>
        /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança CASErPLUS.
        /// </summary>
        /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
        /// <param name="attempts">Número de tentativas.</param>
        /// <returns>Dados da balança em string.</returns>
        public override string GetWeight(SerialPort port, int attempts)
        {
            try
            {
                port.Open();

                string scale_val = "";
                string preResultText = "";
                decimal weight = 0;
                bool hasDecimalSeparator = false;

                for (int i = 0; i < attempts; ++i)
                {
                    port.Write(new byte[] { 0x05, 0x11 }, 0, 2);
                    System.Threading.Thread.Sleep(200);
                    scale_val = port.ReadExisting();

                    if (string.IsNullOrEmpty(scale_val))
                        continue;

                    // Only replies containing "S" are accepted. Any other reply is skipped and the
                    // next attempt is made.
                    if (scale_val.Contains("S") == false)
                        continue; // Weight must be stable

                    preResultText = "";
                    hasDecimalSeparator = false;
                    // Digits are kept, along with only the first '.' or ','. A separator seen
                    // before any digit is dropped, so a reply such as "S .1,250kg" gives "1,250".
                    foreach (var val in scale_val)
                    {
                        if (hasDecimalSeparator == false && (val == '.' || val == ','))
                        {
                            if (String.IsNullOrEmpty(preResultText) == false)
                            {
                                preResultText += "" + val;
                                hasDecimalSeparator = true;
                            }
                        }
                        if ((int)val >= 48 && (int)val <= 57)
                        {
                            preResultText += "" + val;
                        }
                    }

                    // The first stable positive reading is returned immediately, left-padded to
                    // seven characters. For example, "1.250" becomes "001.250". Zero or unparsable
                    // readings go on to the next attempt.
                    if (StringUtils.TryGetDecimal(preResultText, out weight) && weight > 0)
                    {
                        while (preResultText.Length < 7)
                            preResultText = "0" + preResultText;

                        return preResultText;
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
            }
            finally
            {
                // The finally block closes the port on every path, including the early return
                // inside the loop.
                if (port != null && port.IsOpen == true)
                    port.Close();
            }

            return String.Empty;
        }
    }
    #endregion

    #region GRAMZFOC
    /// <summary>
    /// Implementação das configurações específicas para a balança GRAMZFOC.
    /// </summary>
    public class GRAMZFOC : ACheckoutScale
    {
        /// <summary>
        /// Método resposável por definir a implementação da classe abstrata ACheckScale.GetWeight(System.IO.Ports.SerialPort, int) no modelo de balança GRAMZFOC.
        /// </summary>
        /// <param name="port">Instância da classe SerialPort que representa o leitor da balança.</param>
        /// <param name="attempts">Número de tentativas.</param>
        /// <returns>Dados da balança em string.</returns>
        public override string GetWeight(SerialPort port, int attempts)
        {
            string scale_val = String.Empty;

            try
            {
                port.Open();
                port.Write(new byte[] { 17 }, 0, 1);
                System.Threading.Thread.Sleep(700);
                scale_val = port.ReadExisting();

                // A reply of five characters or fewer gets exactly one more request, with a
                // slightly longer wait, before giving up.
                if (scale_val.Length <= 5)
                {
                    port.Write(new byte[] { 17 }, 0, 1);
                    System.Threading.Thread.Sleep(750);
                    scale_val = port.ReadExisting();
                }

                if (scale_val.Length >= 6)
                {
                    // These framing characters are removed before positional parsing, so the
                    // offsets below count only payload characters.
                    string result = scale_val.Replace(((char)21).ToString(), "");
                    result = result.Replace(((char)2).ToString(), "");
                    result = result.Replace(((char)3).ToString(), "");

                    if (result.Length >= 5)
                    {
                        // The last four characters are treated as three decimals plus one trailing
                        // character. Everything between the first character and those four is the
                        // integer part, which is left-padded to three digits. For example,
                        // "X1250Y" gives "001,250".
                        string firstValue = result.Substring(1, result.Length - 5);
                        string decimals = result.Substring(firstValue.Length + 1, 3);

                        if (firstValue.Length < 3)
                            for (; firstValue.Length < 3; firstValue = "0" + firstValue) ;


                        // This model uses a comma as the separator, unlike the other models, which
                        // use a dot.
                        scale_val = firstValue + "," + decimals;

                        Console.WriteLine("GRAMZFOC Values : {0}", scale_val);
                    }


                }
                else
                {
                    scale_val = "";
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
            }
            finally
            {
                if (port != null && port.IsOpen == true)
                    port.Close();
            }

            return scale_val;
        }


    }
    #endregion

    #region TISA

    /// <summary>
    /// Implementação das configurações específicas para a balança TISA.
    /// </summary>
    public class TISA : ACheckoutScale
    {
        /// <summary>
        /// Implementação do método GetWeight(SerialPort port, int attemps) que necessita ser implementado pela classe abstrata ACheckoutScale
        /// que irá ler os bytes informados por essa classe na porta serial para ler o peso.
        /// </summary>
        /// <param name="port">Instância do objetop SerialPort.</param>
        /// <param name="attemps">Número de tentativas.</param>
        /// <returns>String com o peso.</returns>
        public override string GetWeight(SerialPort port, int attemps)
        {
            try
            {
                char[] bytes = new char[10] { (char)57, (char)56, (char)48, (char)48, (char)48, (char)48, (char)48, (char)49, (char)13, (char)10 };
                string[] scaleString = new string[3];
                port.Open();
                for (int i = 0; i < attemps; i++)
                {
                    // Each attempt sends the request three times and keeps the three replies. The
                    // loop stops early only when all three are identical.
                    for (int j = 0; j < 3; j++)
                    {
                        port.Write(bytes, 0, bytes.Length);
                        System.Threading.Thread.Sleep((50));
                        scaleString[j] = port.ReadExisting();
                    }
                    if (scaleString[0] == scaleString[1] && scaleString[1] == scaleString[2])
                    {
                        break;
                    }
                }

                // After all attempts, the readings must still agree and their digits must parse to
                // a value above zero. Otherwise UnstableWeightReadingException is thrown with the
                // value read. That exception is not an IOException, so it leaves the method, while
                // the finally block still closes the port.
                if (scaleString[0] != scaleString[1] || scaleString[1] != scaleString[2] ||
                    StringUtils.StringToDecimalIgnoreErrors(StringUtils.GetDigitsFromString(scaleString[0]), 0) <= 0)
                    throw new RalnoRa.Exceptions.UnstableWeightReadingException(StringUtils.StringToDecimalIgnoreErrors(StringUtils.GetDigitsFromString(scaleString[0]), 0));

                if (scaleString[0].Length >= 8)
                {
                    // Five characters from offset 3 are taken and prefixed with "0", then split 3
                    // + 3. For example, "XXX01250..." gives "001.250".
                    scaleString[0] = "0" + scaleString[0].Substring(3, 5);
                    return (scaleString[0].Substring(0, 3) + "." + scaleString[0].Substring(3, 3));
                }
                return "";
            }
            catch (System.IO.IOException)
            {
                return "";
            }
            finally
            {
                if (port != null)
                    port.Close();
            }
        }
    }

    #endregion

    #region Continuous

    /// <summary>
    /// Implementação das configurações específicas para a balança Continuous Aclas.
    /// </summary>
    public class Continuous : ACheckoutScale
    {
        /// <summary>
        /// Implementação do método GetWeight(SerialPort port, int attemps) que necessita ser implementado pela classe abstrata ACheckoutScale
        /// que irá ler os bytes informados por essa classe na porta serial para ler o peso.
        /// </summary>
        /// <param name="port">Instância do objetop SerialPort.</param>
        /// <param name="attemps">Número de tentativas.</param>
        /// <returns>String com o peso.</returns>
        public override string GetWeight(SerialPort port, int attemps)
        {
            try
            {
                port.Open();
                // The attempts argument is ignored here. There are always three rounds, and each
                // round needs two consecutive framed readings that are equal, ignoring case.
                for (int i = 0; i < 3 ; i++)
                {
                    string scaleString = this.ReadString(port);
                    string scaleString2 = this.ReadString(port);

                    if (!string.IsNullOrEmpty(scaleString) && !string.IsNullOrEmpty(scaleString2) && scaleString.Equals(scaleString2, StringComparison.InvariantCultureIgnoreCase))
                    {
                        scaleString = StringUtils.GetDigitsFromString(scaleString);
                        // The digits are left-padded to at least six, and only the first six are
                        // used. So "1250" gives "001.250".
                        for (; scaleString.Length < 6; scaleString = "0" + scaleString) ;
                        return (scaleString.Substring(0, 3) + "." + scaleString.Substring(3, 3));
                    }
                }

            }
            catch (System.IO.IOException)
            {
                return string.Empty;
            }
            finally
            {
                if (port != null)
                    port.Close();
            }

            return string.Empty;
        }
        /// <summary>
        /// Reads whatever the scale is streaming, for up to three passes, waiting 50, 100 and then
        /// 150 ms. It returns the text between the first (char)2 and the first later (char)3, or an
        /// empty string if no full frame is found.
        /// </summary>
        public string ReadString(SerialPort port)
        {
            string scaleString = String.Empty;
            int indxA = -1;
            int indxB = -1;
            for (int i = 1; i <= 3; i++)
            {
                scaleString = scaleString + port.ReadExisting();
                System.Threading.Thread.Sleep(50*i);
                scaleString = scaleString + port.ReadExisting();

                if (!string.IsNullOrEmpty(scaleString))
                {
                    Console.WriteLine("Scale Continuous Reading: {0}", scaleString);
                    indxA = scaleString.IndexOf((char)2);
                    indxB = scaleString.IndexOf((char)3);
                    if (indxA >= 0 && indxB > indxA)
                    {
                        // The length indxB - indxA includes the closing (char)3 character in the
                        // returned text. Digit extraction later discards it.
                        scaleString = scaleString.Substring(indxA + 1, indxB - indxA);
                        Console.WriteLine("Scale Continuous Format: {0}",scaleString);
                        break;
                    }
                    else
                    {
                        // Incomplete data is discarded, so the next pass starts accumulating from
                        // scratch.
                        scaleString = String.Empty;
                    }


                }
            }
            return scaleString;
        }
    }

    #endregion

    #region ToledoProtocol

    /// <summary>
    /// Implementação das configurações específicas para a balança ToledoProtocol.
    /// </summary>
    public class ToledoProtocol : ACheckoutScale
    {
        /// <summary>
        /// Implementação do método GetWeight(SerialPort port, int attemps) que necessita ser implementado pela classe abstrata ACheckoutScale
        /// que irá ler os bytes informados por essa classe na porta serial para ler o peso.
        /// </summary>
        /// <param name="port">Instância do objetop SerialPort.</param>
        /// <param name="attemps">Número de tentativas.</param>
        /// <returns>String com o peso.</returns>
        public override string GetWeight(SerialPort port, int attemps)
        {
            try
            {
                char[] bytes = new char[4] { (char)(87), (char)(0x02), (char)(0x0D), (char)(0x3F) };
                string[] scaleString = new string[3];
                port.Open();
                for (int i = 0; i < attemps; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        port.Write(bytes, 0, bytes.Length);
                        System.Threading.Thread.Sleep((50));
                        scaleString[j] = port.ReadExisting();
                    }
                    if (scaleString[0] == scaleString[1] && scaleString[1] == scaleString[2])
                    {
                        break;
                    }
                }

                if (scaleString[0] != scaleString[1] || scaleString[1] != scaleString[2] ||
                    StringUtils.StringToDecimalIgnoreErrors(StringUtils.GetDigitsFromString(scaleString[0]), 0) <= 0)
                    throw new RalnoRa.Exceptions.UnstableWeightReadingException(StringUtils.StringToDecimalIgnoreErrors(StringUtils.GetDigitsFromString(scaleString[0]), 0));

                

                // Only digits are kept, and the result is left-padded to six. The first six digits
                // become "ddd.ddd", so "1250" gives "001.250".
                scaleString[0] = StringUtils.GetDigitsFromString(scaleString[0]);
                while (scaleString[0].Length < 6)
                { scaleString[0] = "0" + scaleString[0]; }

                if (scaleString[0].Length >= 6)
                {
                    return (scaleString[0].Substring(0, 3) + "." + scaleString[0].Substring(3, 3));
                }
                return "";
            }
            catch (System.IO.IOException)
            {
                return "";
            }
            finally
            {
                if (port != null)
                    port.Close();
            }
        }
    }

    #endregion

    #region TISA2

    /// <summary>
    /// Implementação das configurações específicas para a balança TISA.
    /// </summary>
    public class TISA2 : ACheckoutScale
    {
        /// <summary>
        /// Implementação do método GetWeight(SerialPort port, int attemps) que necessita ser implementado pela classe abstrata ACheckoutScale
        /// que irá ler os bytes informados por essa classe na porta serial para ler o peso.
        /// </summary>
        /// <param name="port">Instância do objetop SerialPort.</param>
        /// <param name="attemps">Número de tentativas.</param>
        /// <returns>String com o peso.</returns>
        public override string GetWeight(SerialPort port, int attemps)
        {
            try
            {
                char[] bytes = new char[10] { (char)57, (char)56, (char)48, (char)48, (char)48, (char)48, (char)48, (char)49, (char)13, (char)10 };
                string scaleString = string.Empty;
                port.Open();
                port.Write(bytes, 0, bytes.Length);
                System.Threading.Thread.Sleep((500));
                scaleString = port.ReadExisting();

                // A single request is sent with a 500 ms wait, and there is no stability check,
                // unlike the three-reply comparison in TISA.
                if (scaleString.Length >= 8)
                {
                    scaleString = "0" + scaleString.Substring(3, 5);
                    return (scaleString.Substring(0, 3) + "." + scaleString.Substring(3, 3));
                }
                return string.Empty;
            }
            catch (System.IO.IOException)
            {
                return string.Empty;
            }
            finally
            {
                if (port != null)
                    port.Close();
            }
        }
    }

    #endregion

    #region ToledoProtocol2

    /// <summary>
    /// Implementação das configurações específicas para a balança ToledoProtocol.
    /// </summary>
    public class ToledoProtocol2 : ACheckoutScale
    {
        /// <summary>
        /// Implementação do método GetWeight(SerialPort port, int attemps) que necessita ser implementado pela classe abstrata ACheckoutScale
        /// que irá ler os bytes informados por essa classe na porta serial para ler o peso.
        /// </summary>
        /// <param name="port">Instância do objetop SerialPort.</param>
        /// <param name="attemps">Número de tentativas.</param>
        /// <returns>String com o peso.</returns>
        public override string GetWeight(SerialPort port, int attemps)
        {
            try
            {
                char[] bytes = new char[4] { (char)(87), (char)(0x02), (char)(0x0D), (char)(0x3F) };
                string scaleString = string.Empty;
                port.Open();
                port.Write(bytes, 0, bytes.Length);
                System.Threading.Thread.Sleep((500));
                scaleString = port.ReadExisting();
                //extrai os numeros da string
                scaleString = StringUtils.GetDigitsFromString(scaleString);
                // With no digits read, padding gives "000000", which is returned as "000.000"
                // rather than an empty string.
                for (; scaleString.Length < 6; scaleString = "0" + scaleString);

                if (scaleString.Length >= 6)
                {
                    return (scaleString.Substring(0, 3) + "." + scaleString.Substring(3, 3));
                }
                return "";
            }
            catch (System.IO.IOException)
            {
                return "";
            }
            finally
            {
                if (port != null)
                    port.Close();
            }
        }
    }

    #endregion
}
}
