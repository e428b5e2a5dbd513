/*
 * Drives a scale whose port settings and request sequence come from IniFile. GetWeight splits
 * ScaleCommand on spaces and runs it token by token. Tokens containing "<<" go to ExecuteCommand,
 * whose READ output is collected, and every other token is sent as a single character.
 * BuildScaleValueString then turns the collected text into digits with a decimal point, and
 * GetWeight cuts or pads the result to seven characters.
 */
namespace RalnoRa.PosDevices.CheckoutScales
{
    using System;
    using System.IO.Ports;
    using System.Text.RegularExpressions;
    using System.Threading;
    using RalnoRa.Utils;


    public class GenericScale : WeightCheckoutScale
    {
        /*
         No Compatible Brands / Models Specified.
         Is used to send your scale a command to get the weight value.
        */

        public override SerialPort GetOwnSerialPort()
        {
            return new SerialPort()
            {
                BaudRate = IniFile.ScaleBaudrate,
                Parity = (Parity)IniFile.ScaleParity,
                DataBits = IniFile.ScaleDatabits,
                StopBits = (StopBits)IniFile.ScaleStopbits,
                ReadTimeout = IniFile.ScaleReadTimeout,
                WriteTimeout = IniFile.ScaleWriteTimeout
            };
        }

        public override string GetWeight(int attempts)
        {
            string commandString = IniFile.ScaleCommand;
            string[] commandSet;
            string valueString = "";

            try
            {
                // Example: "<<OPEN>> 5 <<WAIT=300>> <<READ>> <<CLOSE>>" opens the port, writes the
                // character with code 5, sleeps 300 ms, reads and closes. An OPEN token must come
                // before any write or read.
                commandSet = commandString.Split(' ');
                for (int i = 0; i < commandSet.Length; i++)
                {
                    if (commandSet[i].Contains("<<"))
                        valueString += ExecuteCommand(OwnSerialPort, commandSet[i]);
                    else
                    {        //Se enviam diretamente os bytes da balança sem adaptações
                        Console.WriteLine("Sending Char..." + commandSet[i]);
                        // A token that is not an integer throws here. The catch then stops the
                        // sequence, closes the port and keeps what was read so far.
                        Char charCommand = (char)(Convert.ToInt32(commandSet[i]));
                        OwnSerialPort.Write(new char[] { charCommand }, 0, 1);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                Console.WriteLine(e.Message.ToString());
                if (OwnSerialPort != null && OwnSerialPort.IsOpen)
                    OwnSerialPort.Close();
            }

            // Any '-' in the raw text returns "000000", which has six characters rather than
            // seven.
            if (valueString.Contains("-"))
                return "000000";

            valueString = BuildScaleValueString(valueString, Convert.ToInt32(IniFile.ScaleDecimalPosition));
            return (valueString + "0000000").Substring(0, 7);
        }

        /// <summary>
        /// Strips "&lt;&lt;", "&gt;&gt;" and spaces, splits at '=' into a name and an optional
        /// argument, and matches the name case-insensitively. Only READ returns text, and every
        /// other command returns an empty string.
        /// </summary>
        string ExecuteCommand(SerialPort port, string commandString)
        {
            string value = "";
            string[] commandSet;
            string valueString = "";
            int sleepTime = 100;

            commandString = commandString.Replace("<<", "");
            commandString = commandString.Replace(">>", "");
            commandString = commandString.Replace(" ", "");

            commandSet = commandString.Split('=');
            if (commandSet != null && commandSet.Length > 0)
            {
                commandString = commandSet[0];
                if (commandSet.Length >= 2) { valueString = commandSet[1]; }
            }

            switch (commandString.ToUpper())
            {
                case "OPEN":
                    Console.WriteLine("Opening port...");
                    port.Open();
                    break;

                case "CLOSE":
                    Console.WriteLine("Closing...");
                    if (port != null && port.IsOpen)
                    {
                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
                        port.Close();
                    }
                    break;

                case "WAIT":
                case "SLEEP":
                    Console.WriteLine("Sleeping..." + valueString);
                    // A missing or non-numeric argument falls back to 100 ms.
                    if (!int.TryParse(valueString, out sleepTime))
                        sleepTime = 100;
                    Thread.Sleep(sleepTime);
                    break;

                case "READ":
                    try
                    {
                        Console.WriteLine("ReadExisting...");
                        // Returns whatever is buffered. A read error is printed and yields an
                        // empty string.
                        value = port.ReadExisting();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error Reading Port Data:\n" + ex.Message.ToString());
                    }
                    break;

                default:
                    Console.WriteLine("[%1]Unknown Function or Value using ViewUtils.scale.", commandString);
                    Log.Write("Unknown Function or Value using ViewUtils.scale.");
                    break;
            }

            return value;
        }

        private static string BuildScaleValueString(string valueString, int position)
        {
            Console.WriteLine("Scale Read:" + valueString);
            // Every non-digit is removed, including any separator the scale sent. A reading longer
            // than ScaleReadLen keeps its first digits.
            valueString = Regex.Replace(valueString, "[^\\d]", "");
            // A short reading is padded with zeros on its high-order side up to ScaleReadLen.
            if (valueString.Length > IniFile.ScaleReadLen)
                valueString = valueString.Substring(0, IniFile.ScaleReadLen);
            else if (valueString.Length < IniFile.ScaleReadLen)
                valueString = IniFile.ScaleReverse
                    ? valueString.PadRight(IniFile.ScaleReadLen, '0')
                    : valueString.PadLeft(IniFile.ScaleReadLen, '0');
            // Example with ScaleReadLen 6: digits "0521" are padded to "052100" and reversed to
            // "001250".
            if (IniFile.ScaleReverse)
            {
                try
                {
                    Console.WriteLine("Reverse String!");
                    char[] charArray = valueString.ToCharArray();
                    Array.Reverse(charArray);
                    valueString = new string(charArray);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error Reversing." + ex.ToString());
                }
            }
            // Example with ScaleReadLen 6 and position 3: "001250" becomes "001.250". A position
            // of 0, or of ScaleReadLen or more, appends '0' instead, so "001250" becomes
            // "0012500".
            if (position > 0 && position < IniFile.ScaleReadLen)
                valueString = valueString.Substring(0, position) + '.' + valueString.Substring(position, valueString.Length - position);
            else
            {
                Console.WriteLine("Scale decimal separator position definition Invalid!");
                valueString += 0.ToString();
            }

            Console.WriteLine("Scale Final Value:" + valueString);
            return valueString;
        }
    }
}
