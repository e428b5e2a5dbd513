using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalnoRa.Utils;
using System.IO.Ports;
using System.Threading;
using System.Text.RegularExpressions;

namespace RalnoRa.PosDevices
{
    /// <summary>
    /// Container only: it holds no state, and every driver is a nested class that keeps nothing
    /// between calls except the port it is given.
    /// </summary>
    public class ScalesCheckout
    {
        /// <summary>
        /// Base for every driver below. The port passed in must be closed, because the readers call
        /// port.Open() themselves and SerialPort.Open throws InvalidOperationException on an open
        /// port, which the IOException handlers below do not catch. A call with only port and
        /// attempts binds to the abstract two-argument GetWeight rather than to the overload with a
        /// defaulted price, because C# prefers the candidate that needs no default value filled in.
        /// </summary>
        public abstract class ACheckoutScale
        {
            /// <summary>
            /// In the looping readers, attempts bounds the number of request/read cycles, and a
            /// value of 0 or less skips the loop so the result is empty. Many single-shot readers
            /// below ignore it.
            /// </summary>
            public abstract String GetWeight(SerialPort port, int attempts);

            /// <summary>
            /// Instead of getting all weight, the price the user wants to nourish can be used.
            /// </summary>
            public virtual String GetWeight(SerialPort port, int attempts, decimal itemPrice = 0)
            {
                // The price-aware overload yields null here, so it gives a weight only in a
                // subclass that overrides it, which below is BizerbaCS300.
                return null;
            }

            private String GenerateWeight(String weight)
            {
                return "";
            }

            /// <summary>
            /// Closes the port if it is open, then opens it again. Each phase gets up to three
            /// tries 200 ms apart, and every failure is logged and swallowed. KingshipKSP30 calls
            /// this after a failed attempt.
            /// </summary>
            public void TryReuseThePort(System.IO.Ports.SerialPort port)
            {
                int attemp = 0;
                do
                {
                    // Success sets attemp to 0, which ends the loop. Each failure is logged, waits
                    // 200 ms and counts, so the loop stops after the third failure.
                    try { if (port.IsOpen) port.Close(); attemp = 0; }
                    catch (Exception ex) { RalnoRa.Utils.Log.Write(ex); System.Threading.Thread.Sleep(200); attemp++; }
                } while (attemp > 0 && attemp < 3);

                // Reset so that the open phase counts its own three tries, whatever happened while
                // closing.
                attemp = 0;
                do
                {
                    // If all three opens fail, the method still returns normally and the caller is
                    // left with a closed port.
                    try { port.Open(); attemp = 0; }
                    catch (Exception ex) { RalnoRa.Utils.Log.Write(ex); System.Threading.Thread.Sleep(200); attemp++; }
                } while (attemp > 0 && attemp < 3);
            }
        }
        

        public class BizerbaCS300 : ACheckoutScale
        {
            /// <summary>
            /// Sends the item price to the scale, requests a reading, and then queries a status.
            /// The reading is accepted only when that status reply carries '0' at index 4. There is
            /// one such cycle per attempt.
            /// </summary>
            public override string GetWeight(SerialPort port, int attempts, decimal itemPrice)
            {
                string returnWeight = "";

                // A price of 0 or less is sent as 1.00, i.e. 100 cents. This is also what the
                // two-argument call sends.
                if (itemPrice <= 0)
                    itemPrice = 1;
                // Cents are truncated, not rounded: 2.499 gives (int)249.9 = 249, which is padded
                // to "000249".
                int priceCents = (int)(itemPrice * 100);

                string convertedPrice = priceCents.ToString().PadLeft(6, '0');

                // More than six digits, i.e. 10000.00 and above, is replaced by six zeros, so
                // convertedPrice is exactly six characters from here on.
                convertedPrice = convertedPrice.Length > 6 ? "0".PadLeft(6, '0') : convertedPrice;

                // ASCII gives one byte per digit, so bytePrice always has six bytes.
                byte[] bytePrice = System.Text.Encoding.ASCII.GetBytes(convertedPrice);

                //set the attempts for reading.
                try
                {
                    // An IOException from opening is caught by the outer handler and returns an
                    // empty string. Other exceptions from Open leave the method.
                    port.Open();

                    int attemps = 0;

                    while (attemps < attempts)
                    {
                        try
                        {
                            // The frame is rebuilt on each attempt because the price digits are
                            // patched into it below. Its fixed bytes are used as given.
                            byte[] cmdBytes = new byte[] { 0x04, 0x02, 0x30, 0x34, 0x1B, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x1B, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x03 };

                            //if input value else scale min value
                            if (bytePrice.Length == 6)
                            {
                                // Copies the six price digits into positions 5 to 10 of the frame.
                                // bytePrice is always six bytes here, so the guard above always
                                // holds.
                                for (int i = 5; i < 11; i++)
                                {
                                    cmdBytes[i] = bytePrice[i - 5];
                                }
                            }

                            // No reply to the price frame is read. Anything the scale sends back
                            // stays buffered and is taken by the Read below, together with the
                            // reply to the next frame.
                            port.Write(cmdBytes, 0, cmdBytes.Length);
                            Thread.Sleep(100);

                            string tempVal = string.Empty;

                            cmdBytes = new byte[] { 0x04, 0x05 };
                            port.Write(cmdBytes, 0, cmdBytes.Length);
                            Thread.Sleep(200);

                            // Takes everything buffered after the 200 ms wait in one read.
                            byte[] data = new byte[port.BytesToRead];
                            port.Read(data, 0, port.BytesToRead);

                            string val = String.Empty;

                            // Only a reply of exactly 27 bytes is parsed, and its characters 7 to
                            // 11 form the five-character weight field. Any other length leaves val
                            // empty.
                            if (data.Length == 27)
                            {
                                val = System.Text.Encoding.ASCII.GetString(data).Substring(7, 5);
                            }

                            // A third frame is sent and its reply is read as text. A reply shorter
                            // than five characters throws IndexOutOfRangeException at the index-4
                            // test, and the catch below turns that into a used attempt.
                            cmdBytes = new byte[] { 0x04, 0x02, 0x30, 0x38, 0x03 };
                            port.Write(cmdBytes, 0, cmdBytes.Length);
                            Thread.Sleep(200);
                            tempVal = port.ReadExisting();

                            if (tempVal[4] == '0')
                            {
                                returnWeight = val;
                                break;
                            }

                        }
                        catch (System.IO.IOException) { }
                        catch (Exception) { }

                        // The count is incremented after the try, so any exception, not only
                        // IOException, uses up one attempt.
                        attemps++;
                    }

                    // On a normal exit from the loop the port is closed here, before formatting.
                    port.Close();

                    // Five characters become units and thousandths with a leading zero. Spaces
                    // become zeros first, so " 1250" -> "01250" -> units "001", fraction "250" ->
                    // "001.250". Any other length is returned as it is.
                    if (returnWeight.Length == 5)
                    {
                        returnWeight = returnWeight.Replace(' ', '0');
                        var cents = returnWeight[2].ToString() + returnWeight[3].ToString() + returnWeight[4].ToString();
                        var units = 0.ToString() + returnWeight[0].ToString() + returnWeight[1].ToString();
                        returnWeight = units + "." + cents;
                    }

                    return returnWeight;
                }
                catch (System.IO.IOException) { return ""; }
            }

            public override string GetWeight(SerialPort port, int attempts)
            {
                // Two-argument callers get the price path with price 0, which is sent as 1.00.
                return GetWeight(port, attempts, 0m);
            }
        }
        
        public class Prix3 : ACheckoutScale
        {
            /// <summary>
            /// Polls with the single byte 0x05, waits 100 ms, and accepts a reply of exactly seven
            /// characters, keeping its characters 1 to 5.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;

                    while (attemps < attempts && weight.Length != 7)
                    {
                        try
                        {
                            port.Write(((char)0x05).ToString());
                            Thread.Sleep(100);

                            string val = port.ReadExisting();

                            // A reply of another length leaves weight unchanged, so an earlier
                            // good reading survives a later bad one.
                            if (val.Length == 7)
                            {
                                weight = val.Substring(1, 5);
                            }

                        }
                        catch (System.IO.IOException) { }

                        attemps++;
                    }

                    port.Close();

                    // Example: the field "0 750" -> "00750" -> units "000", fraction "750" ->
                    // "000.750".
                    if (weight.Length == 5)
                    {
                        weight = weight.Replace(' ', '0');
                        var cents = weight[2].ToString() + weight[3].ToString() + weight[4].ToString();
                        var units = 0.ToString() + weight[0].ToString() + weight[1].ToString();
                        weight = units + "." + cents;
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }
        }
        
        /// <summary>
        /// Uses Prix3's exchange and parsing unchanged.
        /// </summary>
        public class Prix3Light : Prix3 { }

        public class Asep30 : ACheckoutScale
        {
            /// <summary>
            /// Returns the raw reply text rather than a reformatted field. It returns null instead
            /// of an empty string when opening fails with IOException.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                try
                {
                    port.Open();

                    int attemps = 0;

                    // The pattern is not anchored, so any reply that contains three digits, a
                    // point and three digits anywhere stops the loop. The whole reply, with
                    // whatever surrounds that number, is returned.
                    while (!Regex.IsMatch(weight, @"[0-9]{3}\.[0-9]{3}") && attemps < attempts)
                    {
                        try
                        {
                            // The request is this literal text, encoded with the port's Encoding.
                            port.Write("<$>(0x24, 36d)\n");
                            // The reply is read after the ScaleReadTimeout wait, or 500 ms when
                            // that is zero or less.
                            if (RalnoRa.Utils.IniFile.ScaleReadTimeout <= 0) Thread.Sleep(500);
                            else Thread.Sleep(RalnoRa.Utils.IniFile.ScaleReadTimeout);
                            weight = port.ReadExisting();

                            Console.WriteLine(weight);
                        }
                        catch (Exception) { }

                        // Every exception is swallowed and still counts as an attempt. weight
                        // keeps the last reply read, and that reply is returned even when it never
                        // matched.
                        attemps++;
                    }

                    port.Close();

                    return weight;
                }
                catch (System.IO.IOException)
                {
                    // Unlike most drivers here, an IOException yields null.
                    return null;
                }
            }
        }

        public class Ruby : ACheckoutScale
        {
            /// <summary>
            /// Uses the same polling byte as Prix3 with a 150 ms wait. It expects ten-character
            /// replies and keeps their characters 1 to 7, and the first such reply ends the loop.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;

                    while (attemps < attempts && weight.Length != 7)
                    {
                        try
                        {
                            port.Write(((char)0x05).ToString());
                            Thread.Sleep(150);

                            string val = port.ReadExisting();

                            if (val.Length == 10)
                            {
                                weight = val.Substring(1, 7);
                            }

                        }
                        catch (System.IO.IOException) { }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 7)
                    {
                        weight = weight.Replace(' ', '0');
                        // The digits arrive least significant first and are reversed in two groups
                        // of three, and character 6 is not copied. Example: "0520000" -> fraction
                        // "250", units "000" -> "000.250".
                        var cents = weight[2].ToString() + weight[1].ToString() + weight[0].ToString();
                        var units = weight[5].ToString() + weight[4].ToString() + weight[3].ToString();
                        weight = units + "." + cents;
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }
        }

        public class RubyBA50 : ACheckoutScale
        {
            /// <summary>
            /// Sends nothing: it only reads what the scale transmits on its own, once every 150 ms.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;

                    while (attemps < attempts && weight.Length != 6)
                    {
                        try
                        {
                            Thread.Sleep(150);

                            string val = port.ReadExisting();

                            // The read is split into lines, and the line whose index equals the
                            // attempt number is examined. Attempt 0 looks at the first line of the
                            // first read, attempt 1 at the second line of the second read, and so
                            // on. Too few lines throw IndexOutOfRangeException, which is caught as
                            // a used attempt.
                            var str = val.Split('\n');

                            // An eight-character line yields its characters 1 to 6, and that also
                            // ends the loop.
                            if (str[attemps].Length == 8)
                            {
                                weight = str[attemps].Substring(1, 6);
                            }

                        }
                        catch (System.IO.IOException) { }
                        catch (IndexOutOfRangeException) { }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 6)
                    {
                        // The result is seven characters with no decimal point added: " 01250" ->
                        // "001250" -> "0001250".
                        weight = "0" + weight.Replace(' ', '0');
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }
        }
        
        public class DibaG : ACheckoutScale
        {
            /// <summary>
            /// Polls with 0x05, waits 100 ms, and accepts only 15-character replies.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;

                    while (attemps < attempts && weight.Length != 5)
                    {
                        try
                        {
                            port.Write(((char)0x05).ToString());
                            Thread.Sleep(100);

                            string val = port.ReadExisting();

                            if (val.Length == 15)
                            {
                                // Substring(5, 8) followed by removing three characters leaves
                                // characters 8 to 12 of the reply. That five-character field also
                                // ends the loop.
                                weight = val.Substring(5, 8).Remove(0, 3);
                            }

                        }
                        catch (System.IO.IOException) { }

                        attemps++;
                    }

                    port.Close();

                    // Spaces are not turned into zeros here, so they pass into the result.
                    // Example: "01250" -> "001.250".
                    if (weight.Length == 5)
                    {
                        var cents = weight[2].ToString() + weight[3].ToString() + weight[4].ToString();
                        var units = 0.ToString() + weight[0].ToString() + weight[1].ToString();
                        weight = units + "." + cents;
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }
        }

        public class HoneyWell : ACheckoutScale
        {
            /// <summary>
            /// Requests with "W", waits 100 ms, and takes characters 1 to 6 of an eight-character
            /// reply. The first such reply ends the loop.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;

                    while (attemps < attempts && weight.Length != 6)
                    {
                        try
                        {
                            port.Write("W");
                            Thread.Sleep(100);

                            string val = port.ReadExisting();

                            if (val.Length == 8)
                            {
                                weight = val.Substring(1, 6);
                            }

                        }
                        catch (System.IO.IOException) { }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 6)
                    {
                        // Only a leading zero is added, and the field's own characters, including
                        // any spaces, are kept: "001250" -> "0001250".
                        weight = "0" + weight;
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }
        }

        public class GramXFOC : ACheckoutScale
        {
            /// <summary>
            /// Requests with the byte 0x24 and waits 500 ms. A 12-character reply gives its
            /// characters 4 to 9.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                string weight = "";
                string val = "";

                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;

                    while (attemps < attempts && weight.Length != 6)
                    {
                        try
                        {
                            port.Write(new byte[] { 0x24 }, 0, 1);
                            Thread.Sleep(500);

                            val = port.ReadExisting();

                            if (val.Length == 12)
                            {
                                weight = val.Substring(4, 6);
                            }

                        }
                        catch (System.IO.IOException) { }

                        attemps++;
                    }

                    port.Close();

                    // Spaces become zeros and then a zero is prefixed: "  1250" -> "001250" ->
                    // "0001250".
                    if (weight.Length == 6)
                    {
                        weight = weight.Replace(" ", "0");
                        weight = "0" + weight;
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }
        }

        public class Tissot : ACheckoutScale
        {
            /// <summary>
            /// Sends the two bytes 0x77 and 0x0D, waits 500 ms, and takes characters 1 to 6 of a
            /// 16-character reply.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                string weight = "";
                string val = "";

                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;

                    while (attemps < attempts && weight.Length != 6)
                    {
                        try
                        {
                            port.Write(new byte[] { 0x77, 0x0d }, 0, 2);
                            Thread.Sleep(500);

                            val = port.ReadExisting();

                            if (val.Length == 16)
                            {
                                weight = val.Substring(1, 6);
                            }

                        }
                        catch (System.IO.IOException) { }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 6)
                    {
                        // Spaces are left as they are here, unlike in GramXFOC and PDII. Only a
                        // leading zero is added.
                        weight = "0" + weight;
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }
        }

        public class PDII : ACheckoutScale
        {
            /// <summary>
            /// Sends 0x05 and 0x11, waits 500 ms, and takes characters 5 to 10 of a 16-character
            /// reply. Spaces become zeros before a zero is prefixed, which gives seven characters.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                string weight = "";
                string val = "";

                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;

                    while (attemps < attempts && weight.Length != 6)
                    {
                        try
                        {
                            port.Write(new byte[] { 0x05, 0x11 }, 0, 2);
                            Thread.Sleep(500);

                            val = port.ReadExisting();

                            if (val.Length == 16)
                            {
                                weight = val.Substring(5, 6);
                            }

                        }
                        catch (System.IO.IOException) { }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 6)
                    {
                        weight = "0" + weight.Replace(" ", "0");
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }
        }

        public class MedinesPtiType0 : ACheckoutScale
        {
            /// <summary>
            /// Listens without sending a request and waits 200 ms per attempt.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;

                    while (attemps < attempts && weight.Length != 7)
                    {
                        try
                        {
                            Thread.Sleep(200);

                            string val = port.ReadExisting();

                            // Split treats '\r' and '\n' as separate separators, so each CRLF
                            // leaves an empty entry: "A\r\nB" gives "A", "", "B". The entry at the
                            // attempt index is examined, and too few entries throw
                            // IndexOutOfRangeException, which is caught as a used attempt.
                            var w = val.Split("\r\n".ToCharArray());

                            if (w[attemps].Length == 7)
                            {
                                weight = w[attemps];
                            }

                        }
                        catch (System.IO.IOException) { }
                        catch (IndexOutOfRangeException) { }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 7)
                    {
                        // Characters 0 to 2 become the units and 4 to 6 the fraction, and
                        // character 3 is not copied: "0017250" -> "001.250".
                        var cents = weight[4].ToString() + weight[5].ToString() + weight[6].ToString();
                        var units = weight[0].ToString() + weight[1].ToString() + weight[2].ToString();
                        weight = units + "." + cents;
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }

        }

        public class MedinesPti : ACheckoutScale
        {

            /// <summary>
            /// Listens without sending. After each 100 ms wait, only the first line of the new data
            /// is examined.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;

                    while (attemps < attempts && weight.Length != 6)
                    {
                        try
                        {
                            Thread.Sleep(100);

                            string val = port.ReadExisting();

                            var w = val.Split("\r\n".ToCharArray());
                            val = w[0];

                            // A 16-character first line gives its characters 3 to 8. IOExceptions
                            // during the loop are logged and count as attempts.
                            if (val.Length == 16)
                            {
                                weight = val.Substring(3, 6);
                            }

                        }
                        catch (System.IO.IOException ioex) { Log.Write(ioex); }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 6)
                    {
                        // Units are "0" plus characters 0 and 1, the fraction is characters 2 to
                        // 4, and character 5 is not copied: "012509" -> "001.250".
                        var cents = weight[2].ToString() + weight[3].ToString() + weight[4].ToString();
                        var units = 0.ToString() + weight[0].ToString() + weight[1].ToString();
                        weight = units + "." + cents;
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }

        }

        public class B0Checkout : ACheckoutScale
        {
            /// <summary>
            /// Requests with the character 0x24, waits 150 ms, and takes characters 3 to 9 of an
            /// 11-character reply.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                //set the attempts for reading.
                try
                {
                    port.Open();
                    int attemps = 0;
                    while (attemps < attempts && weight.Length != 7)
                    {
                        try
                        {
                            port.Write((((char)0x24)).ToString());
                            Thread.Sleep(150);
                            string val = port.ReadExisting();
                            if (val.Length == 11)
                            {
                                weight = val.Substring(3, 7);
                            }

                        }
                        catch (System.IO.IOException) { }
                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 7)
                    {
                        // The trimmed field goes through StringUtils.StringToDecimal and back to
                        // text with decimal.ToString(), which uses the current culture, and is
                        // then left-padded to seven. A value printing as 1.25 becomes "0001.25",
                        // so the number of fraction digits follows the parsed value.
                        weight = StringUtils.StringToDecimal(weight.Trim()).ToString().PadLeft(7, '0');
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }
        }

        public class B0CheckoutContinuousMode : ACheckoutScale
        {
            /// <summary>
            /// Reads once, 150 ms after opening, from a scale that sends without being asked, and
            /// does not use attempts. The port is closed before any parsing.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                // "0" is the fallback. It is returned as "0000000" when no piece of the reply
                // gives an acceptable weight.
                String weight = "0";

                String[] weights = new String[0];

                try
                {
                    port.Open();

                    Thread.Sleep(150);

                    string val = port.ReadExisting();

                    bool isAntiqueB0 = true; // the first check is for the antique B0 scale

                    if (!String.IsNullOrEmpty(val))
                    {
                        // The reply is split on carriage returns. Each piece is then tried in
                        // order, and the first acceptable one wins.
                        weights = val.Split('\r');

                        isAntiqueB0 = val.Contains(((char)0x02).ToString()) || val.Contains(((char)0x04).ToString()); // antique B0 termination
                    }

                    port.Close();

                    // Only an empty or null read leaves weights empty, which returns "0000000".
                    if (weights.Length < 1) return weight.PadLeft(7, '0');

                    String matchW = String.Empty;

                    foreach (String w in weights)
                    {
                        if (isAntiqueB0)
                        {
                            // For marked replies, the first run of digits followed by a point and
                            // one to three digits is taken, e.g. "1.250" out of the surrounding
                            // text.
                            matchW = Regex.Match(w, @"\d+(\.\d{1,3})").Value;

                            if (!String.IsNullOrEmpty(matchW))
                            {
                                decimal temp = StringUtils.StringToDecimal(matchW);

                                // Zero and values above 150 are skipped so that the next piece is
                                // tried. The other branch applies the same limits.
                                if (temp == 0 || temp > 150)
                                {
                                    continue;
                                }

                                weight = temp.ToString();

                                break;
                            }
                        }
                        else
                        {
                            // For other replies, every non-digit is removed and the digits are
                            // read as thousandths: "001250" -> 1250 / 1000 = 1.25.
                            matchW = Regex.Replace(w, @"[^\d]", "");

                            if (!String.IsNullOrEmpty(matchW))
                            {
                                decimal temp = ((decimal)Convert.ToInt32(matchW)) / ((decimal)Math.Pow(10d, 3d));

                                if (temp == 0 || temp > 150)
                                {
                                    continue;
                                }

                                weight = temp.ToString();

                                break;
                            }
                        }
                    }

                    // Left-padded to seven characters. With a culture that prints 1.25 as "1.25",
                    // the result is "0001.25".
                    return weight.PadLeft(7, '0');
                }
                catch (System.IO.IOException) { return ""; }
            }
        }

        public class Aviator7000 : ACheckoutScale
        {
            /// <summary>
            /// Sends "W" followed by a carriage return, waits 150 ms, and takes the first seven
            /// characters of a 16-character reply.
            /// </summary>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;

                    while (attemps < attempts && weight.Length != 7)
                    {
                        try
                        {
                            port.Write("W\r");
                            Thread.Sleep(150);

                            string val = port.ReadExisting();

                            if (val.Length == 16)
                            {
                                weight = val.Substring(0, 7);
                            }

                        }
                        catch (System.IO.IOException) { }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 7)
                    {
                        // Units are "0" plus characters 1 and 2, and the fraction is characters 4
                        // to 6. Characters 0 and 3 are not copied: "0013250" -> "001.250".
                        var cents = weight[4].ToString() + weight[5].ToString() + weight[6].ToString();
                        var units = 0.ToString() + weight[1].ToString() + weight[2].ToString();
                        weight = units + "." + cents;
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }
        }


        public class PC100 : ACheckoutScale
        {
            /// <summary>
            /// Uses the same request, reply length, field layout and conversion as Aviator7000.
            /// </summary>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;

                    while (attemps < attempts && weight.Length != 7)
                    {
                        try
                        {
                            port.Write("W\r");
                            System.Threading.Thread.Sleep(150);

                            string val = port.ReadExisting();

                            if (val.Length == 16)
                            {
                                weight = val.Substring(0, 7);
                            }

                        }
                        catch (System.IO.IOException) { }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 7)
                    {
                        var cents = weight[4].ToString() + weight[5].ToString() + weight[6].ToString();
                        var units = 0.ToString() + weight[1].ToString() + weight[2].ToString();
                        weight = units + "." + cents;
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }
        }

        public class RubyDelta : ACheckoutScale
        {
            /// <summary>
            /// Listens without sending a request. Reads are appended to temp across attempts, so
            /// the buffer grows and earlier pieces keep their positions.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                string weight = "";
                string val = "";
                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;
                    String temp = "";
                    while (attemps < attempts && weight.Length != 4)
                    {
                        try
                        {
                            System.Threading.Thread.Sleep(100);

                            temp += port.ReadExisting();

                            // The whole buffer is split on spaces and the piece at the attempt
                            // index is examined. A seven-character piece yields its characters 3
                            // to 6, and that ends the loop.
                            var str = temp.Split(' ');

                            val = str[attemps];

                            if (val.Length == 7)
                            {
                                weight = val.Substring(3, 4);
                            }

                        }
                        catch (System.IO.IOException) { }
                        catch (IndexOutOfRangeException) { }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 4)
                    {
                        // The four characters are read least significant first: "5210" -> fraction
                        // "125", units "00" + "0" -> "000.125".
                        var cents = weight[2].ToString() + weight[1].ToString() + weight[0].ToString();
                        var units = 0.ToString() + 0.ToString() + weight[3].ToString();
                        weight = units + "." + cents;
                    }

                    return weight;
                }
                catch (System.IO.IOException)
                {
                    // Unlike most drivers, an IOException here also closes the port before the
                    // empty string is returned.
                    port.Close();
                    return "";
                }
            }
        }

        public class DibaG310 : ACheckoutScale
        {
            /// <summary>
            /// Sends "D" with CR LF and waits 1250 ms for each attempt.
            /// </summary>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;

                    while (attemps < attempts && weight.Length != 6)
                    {
                        try
                        {
                            port.Write("D\r\n");
                            System.Threading.Thread.Sleep(1250);

                            string val = port.ReadExisting();

                            // Takes characters 2 to 7 of the reply. A reply shorter than eight
                            // characters throws ArgumentOutOfRangeException, which is caught as a
                            // used attempt.
                            val = val.Substring(2, 6);

                            if (val.Length == 6)
                            {
                                weight = val;
                            }
                        }
                        catch (System.IO.IOException) { }
                        catch (ArgumentOutOfRangeException) { }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 6)
                    {
                        int w = 0;

                        // If the first character is not a digit, every occurrence of that
                        // character in the field becomes "0", not only the first. Units are then
                        // "0" plus characters 0 and 1 and the fraction is characters 3 to 5, with
                        // character 2 not copied: "X12345" -> "012345" -> "001.345".
                        if (!int.TryParse(weight[0] + "", out w))
                            weight = weight.Replace(weight[0] + "", "0");

                        var cents = weight[3].ToString() + weight[4].ToString() + weight[5].ToString();
                        var units = 0.ToString() + weight[0].ToString() + weight[1].ToString();
                        weight = units + "." + cents;
                    }

                    return weight;


                }
                catch (System.IO.IOException)
                {
                    // Closes only an open port. An IOException from Open lands here with the port
                    // still closed.
                    if (port != null && port.IsOpen)
                        port.Close();

                    return "";
                }
            }
        }

        public class UWEAM15K : ACheckoutScale
        {
            /// <summary>
            /// Listens without sending. Reads accumulate in temp, and the whole buffer is split on
            /// the exact sequence CR CR LF.
            /// </summary>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;

                    String temp = "";

                    while (attemps < attempts && weight.Length != 7)
                    {
                        try
                        {
                            System.Threading.Thread.Sleep(100);

                            temp += port.ReadExisting();

                            var str = temp.Split(new string[] { "\r\r\n" }, StringSplitOptions.None);

                            // The piece at the attempt index is used whole when it has seven
                            // characters.
                            if (str[attemps].Length == 7)
                            {
                                weight = str[attemps];
                            }

                        }
                        catch (System.IO.IOException) { }
                        catch (IndexOutOfRangeException) { }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 7)
                    {
                        // Characters 0 to 2 are the units and 4 to 6 the fraction, and character 3
                        // is not copied: "0017250" -> "001.250".
                        var cents = weight[4].ToString() + weight[5].ToString() + weight[6].ToString();
                        var units = weight[0].ToString() + weight[1].ToString() + weight[2].ToString();
                        weight = units + "." + cents;
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }
        }

        public class DataValueCO1 : ACheckoutScale
        {
            /// <summary>
            /// Listens without sending a request and waits 100 ms per attempt.
            /// </summary>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;

                    String temp = "";

                    while (attemps < attempts && weight.Length != 7)
                    {
                        try
                        {
                            System.Threading.Thread.Sleep(100);

                            temp += port.ReadExisting();

                            // CR and LF are separate separators, so each CRLF leaves an empty
                            // piece. The piece at the attempt index replaces temp, and its
                            // characters 3 to 9 are taken. Too few pieces, or a piece shorter than
                            // ten characters, throws, and that is caught as a used attempt.
                            var str = temp.Split("\r\n".ToCharArray());

                            temp = str[attemps];

                            string val = temp.Substring(3, 7);

                            if (val.Length == 7)
                            {
                                weight = val;
                            }

                        }
                        catch (System.IO.IOException) { }
                        catch (IndexOutOfRangeException) { }
                        catch (ArgumentOutOfRangeException) { }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 7)
                    {
                        // Spaces become zeros. Characters 0 to 2 and 4 to 6 are then joined with a
                        // point, as in UWEAM15K.
                        weight = weight.Replace(" ", "0");
                        var cents = weight[4].ToString() + weight[5].ToString() + weight[6].ToString();
                        var units = weight[0].ToString() + weight[1].ToString() + weight[2].ToString();
                        weight = units + "." + cents;
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }
        }

        public class DS700E : ACheckoutScale
        {
            /// <summary>
            /// Listens, waiting 500 ms per attempt, and parses only once the accumulated buffer
            /// contains a CRLF.
            /// </summary>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                //set the attempts for reading.
                try
                {
                    port.Open();
                    int attemps = 0;
                    String temp = "";
                    while (attemps < attempts && weight.Length != 7)
                    {
                        try
                        {
                            System.Threading.Thread.Sleep(500);
                            temp += port.ReadExisting();

                            if (temp.Contains("\r\n"))
                            {
                                // Split on CR and LF separately, and the piece at the attempt
                                // index replaces temp. A piece longer than eight characters is
                                // logged and its characters 3 to 9 taken, a piece of exactly seven
                                // is used whole, and any other length gives nothing on this
                                // attempt.
                                var str = temp.Split("\r\n".ToCharArray());

                                temp = str[attemps];

                                if (temp.Length > 8)
                                {
                                    Log.Write(temp);

                                    string val = temp.Substring(3, 7);

                                    if (val.Length == 7)
                                    {
                                        weight = val;
                                    }
                                }
                                else
                                {
                                if (temp.Length == 7)
                                {
                                    weight = temp;
                                }

                                }

                            }
                        }
                        catch (System.IO.IOException) { }
                        catch (IndexOutOfRangeException) { }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 7)
                    {
                        // Same conversion as DataValueCO1: spaces become zeros, and characters 0
                        // to 2 and 4 to 6 are joined with a point.
                        weight = weight.Replace(" ", "0");
                        var cents = weight[4].ToString() + weight[5].ToString() + weight[6].ToString();
                        var units = weight[0].ToString() + weight[1].ToString() + weight[2].ToString();
                        weight = units + "." + cents;
                    }

                    return weight;
                }
                catch (System.IO.IOException) { return ""; }
            }
        }

        public class RubyLCD : ACheckoutScale
        {
            /// <summary>
            /// Listens without sending. Reads accumulate and are split on spaces, and the
            /// seven-character piece at the attempt index is returned as it is, with no point
            /// added.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                string weight = "";
                string val = "";
                //set the attempts for reading.
                try
                {
                    port.Open();

                    int attemps = 0;
                    String temp = "";
                    while (attemps < attempts && weight.Length != 7)
                    {
                        try
                        {
                            System.Threading.Thread.Sleep(100);

                            temp += port.ReadExisting();
                            var str = temp.Split(' ');
                            val = str[attemps];

                            if (val.Length == 7)
                            {
                                weight = val;
                            }

                        }
                        catch (System.IO.IOException) { }
                        catch (IndexOutOfRangeException) { }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 7)
                    {
                        weight = weight.Replace(" ", "0");
                    }

                    return weight;
                }
                catch (System.IO.IOException)
                {
                    // An IOException closes the port before the empty string is returned.
                    port.Close();
                    return "";
                }
            }
        }
        
        public class Ruby200S : ACheckoutScale
        {
            /// <summary>
            /// A single exchange that ignores attempts: the byte 0x05 is sent, the method waits 250
            /// ms, and reads once.
            /// </summary>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                try
                {
                    port.Open();

                    port.Write(((char)0x05).ToString());
                    System.Threading.Thread.Sleep(250);
                    weight = port.ReadExisting();

                    port.Close();

                    // A reply of seven or more characters is reduced to its digits, so any point,
                    // sign or unit is dropped: "+ 1.250kg" -> "1250". Shorter replies are returned
                    // unchanged.
                    if (weight.Length >= 7)
                    {
                        weight = Regex.Replace(weight, @"[^\d]", "");
                        weight = weight.Replace(" ", "0");
                    }

                    return weight;
                }
                catch (System.IO.IOException)
                {
                    port.Close();
                    return "";
                }
            }
        }

        public class RubyRK100 : ACheckoutScale
        {
            /// <summary>
            /// The same single exchange as Ruby200S. A reply of seven or more characters only has
            /// its spaces turned into zeros, and that text is what is returned.
            /// </summary>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string weight = "";
                decimal d2 = 0;

                try
                {
                    port.Open();

                    port.Write(((char)0x05).ToString());
                    System.Threading.Thread.Sleep(250);
                    weight = port.ReadExisting();

                    port.Close();

                    if (weight.Length >= 7)
                    {
                        weight = weight.Replace(" ", "0");
                        StringUtils.TryGetDecimal(weight, out d2);
                    }

                    return weight;
                }
                catch (System.IO.IOException)
                {
                    port.Close();
                    return "";
                }
            }
        }

        public class Filizola : ACheckoutScale
        {
            /// <summary>
            /// A single exchange that ignores attempts. The reply is echoed to the console.
            /// </summary>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                try
                {
                    port.Open();

                    port.Write(((char)0x05).ToString());
                    System.Threading.Thread.Sleep(250);

                    weight = port.ReadExisting();
                    port.Close();

                    Console.WriteLine("FilizolaRead: " + weight);

                    // Replies shorter than six characters give an empty string.
                    if (weight.Length >= 6)
                    {
                        // With two or more space-separated pieces, the digits of the first two are
                        // compared as integers, and a piece that does not parse counts as 0. The
                        // reading is rejected with an empty string unless the first is larger:
                        // "01250 00000" -> 1250 - 0 > 0 -> "01250".
                        var str = weight.Split(' ');
                        if (str.Length >= 2)
                        {
                            str[0] = Regex.Replace(str[0], @"[^\d]", "");
                            str[1] = Regex.Replace(str[1], @"[^\d]", "");

                            int weightOne = 0;
                            int weightTwo = 0;
                            int.TryParse(str[0], out weightOne);
                            int.TryParse(str[1], out weightTwo);

                            Console.WriteLine("Filizola Values : {0} : {1}", str[0], str[1]);
                            Console.WriteLine("Filizola Values : {0} : {1}", weightOne, weightTwo);

                            if ((weightOne - weightTwo) <= 0) return "";

                            weight = str[0];
                        }
                        else
                        {
                            // A reply with no space keeps only its digits.
                            weight = Regex.Replace(weight, @"[^\d]", "");
                            weight = weight.Replace(" ", "0");
                        }
                    }
                    else
                        weight = "";

                    Console.WriteLine("Filizola return {0}", weight);

                    return weight;
                }
                catch (System.IO.IOException)
                {
                    port.Close();
                    return "";
                }
            }
        }

        public class Minerva : ACheckoutScale
        {
            /// <summary>
            /// Sends "$" with CR LF, waits 100 ms, and reads once, ignoring attempts.
            /// </summary>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string weight = "";

                try
                {
                    port.Open();

                    port.Write("$\r\n");
                    System.Threading.Thread.Sleep(100);

                    weight = port.ReadExisting();
                    port.Close();

                    Console.WriteLine("Minerva: " + weight);

                    // Removes the characters 0x02 and 0x03, spaces, the letters A and B, and line
                    // breaks, and keeps everything else, including a point. Zeros are then
                    // appended on the right until there are seven characters: "12.5" -> "12.5000",
                    // and "125" -> "1250000". Longer text is not cut.
                    weight = weight.Replace("\x02", "");
                    weight = weight.Replace("\x03", "");
                    weight = weight.Replace(" ", "");
                    weight = weight.Replace("A", "");
                    weight = weight.Replace("B", "");
                    weight = weight.Replace("\r", "");
                    weight = weight.Replace("\n", "");

                    while (weight.Length < 7) weight += "0";

                    Console.WriteLine("Minerva: " + weight);

                    return weight;
                }
                catch (System.IO.IOException)
                {
                    port.Close();
                    return "";
                }
            }
        }

        public class GenericScale : ACheckoutScale
        {
            /// <summary>
            /// Runs the script in IniFile.ScaleCommand, a space-separated list of tokens. A token
            /// containing "&lt;&lt;" is a function handled by ExecuteCommand, and any other token
            /// is a decimal character code sent as one character. Text returned by READ is
            /// concatenated into sr. Example: "&lt;&lt;OPEN&gt;&gt; 36 &lt;&lt;WAIT=200&gt;&gt;
            /// &lt;&lt;READ&gt;&gt; &lt;&lt;CLOSE&gt;&gt;" opens the port, sends character 36,
            /// waits 200 ms, reads, and closes.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                String scaleCmd = RalnoRa.Utils.IniFile.ScaleCommand;
                String[] cmd;
                String sr = "";

                try
                {
                    // The script is split on single spaces first, so a function token must contain
                    // no spaces. Two spaces in a row give an empty token that Convert.ToInt32
                    // rejects, and a null script throws here. All of these land in the catch
                    // below.
                    cmd = scaleCmd.Split(' ');

                    for (int i = 0; i < cmd.Length; i++)
                    {
                        if (cmd[i].Contains("<<"))
                        {
                            //Scale Function Command
                            sr += ExecuteCommand(port, cmd[i]);
                        }
                        else
                        {
                            //Real serial cmd;
                            Console.WriteLine("Sending Char..." + cmd[i]);
                            var c = Convert.ToInt32(cmd[i]);  //for example u want to print numeric "0" u must use convert to asc decimal numeric 048  
                            char l = (char)c;//and then parse it to char  
                            // The character is sent through Write(char[]), so it is encoded with
                            // the port's Encoding.
                            port.Write(new char[] { l }, 0, 1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After any failure the remaining tokens are skipped, except that a <<CLOSE>>
                    // in the script still closes the port, and the result is built from what was
                    // read up to that point.
                    RalnoRa.Utils.Log.Write(ex);
                    Console.WriteLine(ex.Message.ToString());
                    if (scaleCmd != null && scaleCmd.ToUpper().Contains("<<CLOSE"))
                        ExecuteCommand(port, "<<CLOSE>>");
                }

                // Any "-" in the collected text returns six zeros instead of the seven-character
                // result.
                if (sr.Contains("-"))
                {
                    return "000000";
                }
                else
                {
                    // Otherwise the text is normalised by BuildScaleValueString and forced to
                    // exactly seven characters, padded with zeros on the right or cut: "001.250"
                    // stays, and "1.25" becomes "1.25000".
                    sr = BuildScaleValueString(sr, Convert.ToInt32(RalnoRa.Utils.IniFile.ScaleDecimalPosition));
                    return (sr + "0000000").Substring(0, 7);
                }
            }

            /// <summary>
            /// Interprets one function token. Brackets and spaces are removed, the text is split at
            /// "=", the name before it is matched case-insensitively, and the part after it is the
            /// value. Only READ returns text; every other function returns an empty string.
            /// </summary>
            public String ExecuteCommand(SerialPort port, String commandString)
            {
                String currBuffer = "";
                String[] cmdArr;
                String cmdVal = "";
                int waitTime = 100;

                commandString = commandString.Replace("<<", "");
                commandString = commandString.Replace(">>", "");
                commandString = commandString.Replace(" ", "");

                cmdArr = commandString.Split('=');

                if (cmdArr == null || cmdArr.Length == 0)
                {
                    return "";
                }

                commandString = cmdArr[0];

                if (cmdArr.Length >= 2)
                    cmdVal = cmdArr[1];

                switch (commandString.ToUpper())
                {
                    case "OPEN":
                        Console.WriteLine("Opening port...");
                        // Exceptions from Open are not caught here, so they end the whole script
                        // in GetWeight's catch.
                        port.Open();
                        break;

                    case "CLOSE":
                        Console.WriteLine("Closing...");
                        if (port != null && port.IsOpen)
                            port.Close();
                        break;

                    case "WAIT":
                    case "SLEEP":
                        Console.WriteLine("Sleeping..." + cmdVal);
                        // WAIT and SLEEP do the same thing. A missing or non-numeric value waits
                        // 100 ms: "<<WAIT=abc>>" -> 100 ms, "<<SLEEP=250>>" -> 250 ms.
                        if (!Int32.TryParse(cmdVal, out waitTime))
                            waitTime = 100;

                        System.Threading.Thread.Sleep(waitTime);
                        break;

                    case "READ":
                        try
                        {
                            Console.WriteLine("ReadExisting...");
                            // Read errors are printed and yield an empty string, so the script
                            // goes on.
                            currBuffer = port.ReadExisting();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Error Reading Port Data:\n" + ex.Message.ToString());
                        }

                        break;

                    // Unknown names are logged and skipped without stopping the script.
                    default:
                        Console.WriteLine("[%1]Unknown Function or Value using ViewUtils.scale.", commandString);
                        RalnoRa.Utils.Log.Write("Unknown Function or Value using ViewUtils.scale.");
                        break;
                }

                return currBuffer;
            }

            /// <summary>
            /// Turns raw scale text into a fixed-width number. Non-digits are removed, the digits
            /// are cut or padded to IniFile.ScaleReadLen, optionally reversed when ScaleReverse is
            /// set, and a point is inserted after the first position digits.
            /// </summary>
            public static String BuildScaleValueString(String valueString, int position)
            {
                Console.WriteLine("Scale Read:" + valueString);
                valueString = Regex.Replace(valueString, @"[^\d]", "");
                //Read Size
                if (valueString.Length > RalnoRa.Utils.IniFile.ScaleReadLen)
                {
                    // Longer input keeps its first ScaleReadLen digits. With a length of 6,
                    // "0012500" -> "001250".
                    valueString = valueString.Substring(0, RalnoRa.Utils.IniFile.ScaleReadLen);
                }
                else if (valueString.Length < RalnoRa.Utils.IniFile.ScaleReadLen)
                {
                    // This pads with zeros up to ScaleReadLen on the high-order side. With
                    // ScaleReadLen 6, the digits "123" become "000123" (reversed: "123000").
                    valueString = RalnoRa.Utils.IniFile.ScaleReverse
                        ? valueString.PadRight(RalnoRa.Utils.IniFile.ScaleReadLen, '0')
                        : valueString.PadLeft(RalnoRa.Utils.IniFile.ScaleReadLen, '0');
                }

                //Reverse String
                if (RalnoRa.Utils.IniFile.ScaleReverse)
                {
                    // Reversal comes after sizing. With ScaleReverse set, "123" padded to "123000"
                    // ends up as "000321".
                    try
                    {
                        Console.WriteLine("Reverse String!");
                        char[] cr = valueString.ToCharArray();
                        Array.Reverse(cr);
                        valueString = new string(cr);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error Reversing." + ex.ToString());
                    }
                }

                //Decimal Separator
                if (position > 0 && position < RalnoRa.Utils.IniFile.ScaleReadLen)
                {
                    // With ScaleReadLen 6 and position 3, "001250" -> "001.250".
                    valueString = valueString.Substring(0, position) + "." + valueString.Substring(position, valueString.Length - position);
                }
                else
                {
                    // A position of 0 or less, or one not below ScaleReadLen, adds no point and
                    // appends one "0" instead: "001250" -> "0012500".
                    Console.WriteLine("Scale decimal separator position definition Invalid!");
                    valueString += 0.ToString();
                }

                Console.WriteLine("Scale Final Value:" + valueString);

                return valueString;
            }
        }

        public class KingshipKSP30 : ACheckoutScale
        {
            /// <summary>
            /// Uses the same exchange and field layout as DibaG310, but the wait comes from
            /// IniFile.ScaleReadTimeout, or 500 ms when that is zero or less. Any exception during
            /// an attempt, including a short reply, makes TryReuseThePort close and reopen the port
            /// before the next attempt.
            /// </summary>
            public override string GetWeight(SerialPort port, int attempts)
            {
                string weight = "";
                try
                {
                    port.Open();
                    int attemps = 0;
                    while (attemps < attempts && weight.Length != 6)
                    {
                        try
                        {
                            port.Write("D\r\n");
                            if (RalnoRa.Utils.IniFile.ScaleReadTimeout <= 0) Thread.Sleep(500);
                            else Thread.Sleep(RalnoRa.Utils.IniFile.ScaleReadTimeout);

                            string val = port.ReadExisting();

                            val = val.Substring(2, 6);

                            if (val.Length == 6)
                            {
                                weight = val;
                            }
                        }
                        catch (Exception) { TryReuseThePort(port); }

                        attemps++;
                    }

                    port.Close();

                    if (weight.Length == 6)
                    {
                        int w = 0;

                        // Converted exactly as in DibaG310: a non-digit first character is zeroed
                        // everywhere, then "0" plus characters 0 and 1, a point, and characters 3
                        // to 5.
                        if (!int.TryParse(weight[0] + "", out w))
                            weight = weight.Replace(weight[0] + "", "0");

                        var cents = weight[3].ToString() + weight[4].ToString() + weight[5].ToString();
                        var units = 0.ToString() + weight[0].ToString() + weight[1].ToString();
                        weight = units + "." + cents;
                    }

                    return weight;
                }
                catch (Exception ex)
                {
                    // An exception outside the attempts, such as a failed Open, is logged together
                    // with the partial weight. The port is closed if it is open, and an empty
                    // string is returned.
                    Log.Write(ex);
                    Log.Write("ScaleReadError:{0}", weight);
                    try { if (port != null && port.IsOpen) port.Close(); } catch (Exception ex2) { Log.Write(ex2); }
                    return "";
                }
            }
        }

        public class CASErPLUS : ACheckoutScale
        {
            /// <summary>
            /// Polls with 0x05 and 0x11 every 200 ms, for up to attempts replies, and returns the
            /// first usable reading. The finally block closes the port on every path, including the
            /// early return.
            /// </summary>
            public override string GetWeight(SerialPort port, int attempts)
            {
                try
                {
                    port.Open();

                    string weight = "";
                    string tempWeight = "";
                    decimal value = 0;
                    bool foundDecimal = false;

                    int attemp = 0;

                    while (attemp < attempts)
                    {
                        port.Write(new byte[] { 0x05, 0x11 }, 0, 2);

                        Thread.Sleep(200);

                        weight = port.ReadExisting();

                        // Only replies that contain the letter S are examined.
                        if (!String.IsNullOrEmpty(weight) && weight.Contains("S"))
                        {
                            tempWeight = "";
                            foundDecimal = false;

                            // Builds a number from the reply's digits plus the first "." or ","
                            // that follows at least one digit. Later separators and all other
                            // characters are ignored, and the separator is kept as read: "S
                            // 1.250kg" -> "1.250".
                            foreach (Char c in weight)
                            {
                                if (!foundDecimal && (c == '.' || c == ','))
                                {
                                    if (!String.IsNullOrEmpty(tempWeight))
                                    {
                                        tempWeight += c;
                                        foundDecimal = true;
                                    }
                                }

                                if (c >= '0' && c <= '9')
                                    tempWeight += c;
                            }

                            // The number is accepted only when StringUtils.TryGetDecimal reports
                            // success and the value is above zero, and it is then left-padded to
                            // seven: "1.250" -> "001.250". A zero or unparsable reading moves on
                            // to the next attempt.
                            if (StringUtils.TryGetDecimal(tempWeight, out value))
                            {
                                if (value > 0)
                                {
                                    while (tempWeight.Length < 7)
                                        tempWeight = "0" + tempWeight;

                                    return tempWeight;
                                }
                            }
                        }

                        attemp++;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends polling. It is printed, and the method returns an empty
                    // string.
                    Console.WriteLine(ex.Message);
                }
                finally
                {
                    if (port != null && port.IsOpen) port.Close();
                }

                return String.Empty;
            }
        }

        public class GRAMZFOC : ACheckoutScale
        {
            /// <summary>
            /// Sends 0x11, waits 700 ms, and reads. A reply of five characters or fewer gets one
            /// more try with a 750 ms wait, and attempts is not used.
            /// </summary>
            public override String GetWeight(SerialPort port, int attempts)
            {
                String weight = String.Empty;

                try
                {
                    port.Open();
                    port.Write(((char)0x11).ToString());
                    Thread.Sleep(700);

                    weight = port.ReadExisting();

                    if (weight.Length <= 5)
                    {
                        port.Write(((char)0x11).ToString());
                        Thread.Sleep(750);
                        weight = port.ReadExisting();
                    }

                    // A final reply shorter than six characters gives an empty string.
                    if (weight.Length >= 6)
                    {
                        // Removes the characters 0x15, 0x02 and 0x03, then splits what is left by
                        // position.
                        String resultWeight = weight.Replace(((char)0x15).ToString(), "");

                        resultWeight = resultWeight.Replace(((char)0x02).ToString(), "");

                        resultWeight = resultWeight.Replace(((char)0x03).ToString(), "");

                        if (resultWeight.Length >= 5)
                        {
                            // The integer part is everything between the first character and the
                            // last four, and the fraction is the three characters after it. The
                            // final character is not copied: "+012500" -> "01" and "250" ->
                            // "001,250".
                            String decimalWeight = resultWeight.Substring(1, resultWeight.Length - 5);
                            String fractionalWeight = resultWeight.Substring(decimalWeight.Length + 1 , 3);
                            if (decimalWeight.Length < 3)
                            {
                                while (decimalWeight.Length < 3)
                                    decimalWeight = "0" + decimalWeight;
                            }

                            // This result uses a comma, not a point, as the separator.
                            weight = decimalWeight + "," + fractionalWeight;

                            Console.WriteLine("GRAMZFOC Values : {0}", weight);
                        }
                    }
                    else
                        weight = "";
                }
                catch (Exception ex) { Log.Write(ex); }
                finally
                {
                    // The finally block closes the port on every path. If an exception follows the
                    // read, the method returns whatever weight held at that moment.
                    if (port != null && port.IsOpen)
                        port.Close();
                }

                return weight;
            }
        }

        public class TISA : ACheckoutScale
        {
            /// <summary>
            /// Each round sends the fixed command three times, 50 ms apart, and stops as soon as
            /// the three replies are identical. There are up to attemps rounds.
            /// </summary>
            public override String GetWeight(SerialPort port, int attemps)
            {
                try
                {
                    char[] command = new char[] { '9', '8', '0', '0', '0', '0', '0', '1', '\r', '\n' };
                    String[] weights = new String[3];

                    port.Open();

                    for (int i = 0; i < attemps; i++)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            port.Write(command, 0, command.Length);

                            System.Threading.Thread.Sleep(50);

                            weights[j] = port.ReadExisting();
                        }

                        if (weights[0] == weights[1] && weights[1] == weights[2])
                            break;
                    }

                    //Verify that weight is not inconsistent
                    if (weights[0] != weights[1] || weights[1] != weights[2] || StringUtils.StringToDecimalIgnoreErrors(StringUtils.GetDigitsFromString(weights[0]), 0) <= 0)
                        throw new Exceptions.UnstableWeightReadingException(StringUtils.StringToDecimalIgnoreErrors(StringUtils.GetDigitsFromString(weights[0]), 0));

                    // Reaching this point means the three replies matched and their digits were
                    // above zero. Otherwise UnstableWeightReadingException was thrown; the
                    // IOException handler does not catch it, so it reaches the caller after the
                    // port is closed. A reply of eight or more characters gives "0" plus its
                    // characters 3 to 7: "abc01250" -> "001250" -> "001.250".
                    if (weights[0].Length >= 8)
                    {
                        weights[0] = "0" + weights[0].Substring(3, 5);

                        return weights[0].Substring(0, 3) + "." + weights[0].Substring(3, 3);
                    }

                    return "";
                }
                catch (System.IO.IOException)
                {
                    return "";
                }
                finally
                {
                    // Closes the port on every exit, including the thrown exception.
                    if (port != null)
                        port.Close();
                }
            }
        }

        public class Continuous : ACheckoutScale
        {
            /// <summary>
            /// Expects a scale that transmits framed readings on its own, and attemps is not used.
            /// Up to three rounds read two frames each, and the first round whose two frames match,
            /// ignoring case, wins.
            /// </summary>
            public override String GetWeight(SerialPort port, int attemps)
            {
                try
                {
                    port.Open();

                    for (int i = 0; i < 3; i++)
                    {
                        String weight = ReadString(port);
                        String weight_check = ReadString(port);


                        if (!String.IsNullOrEmpty(weight) && !String.IsNullOrEmpty(weight_check) && weight.Equals(weight_check, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Only digits are kept and left-padded to six, and the first six are
                            // split into two groups of three: "1250" -> "001250" -> "001.250".
                            weight = StringUtils.GetDigitsFromString(weight);

                            while (weight.Length < 6) weight = "0" + weight;

                            return weight.Substring(0, 3) + "." + weight.Substring(3, 3);
                        }
                    }

                }
                catch (System.IO.IOException)
                {
                    return String.Empty;
                }
                finally
                {
                    if (port != null)
                        port.Close();
                }

                return String.Empty;
            }

            /// <summary>
            /// Collects one frame in up to three passes, sleeping 50, then 100, then 150 ms between
            /// the two reads of each pass.
            /// </summary>
            public String ReadString(SerialPort port)
            {
                string read = string.Empty;
                int start = -1;
                int end = -1;

                for (int j = 1; j != 4; j++)
                {
                    read += port.ReadExisting();

                    System.Threading.Thread.Sleep(j * 50);

                    read += port.ReadExisting();

                    if (!String.IsNullOrEmpty(read))
                    {
                        Console.WriteLine("Scale Continuous Reading: {0}", read);

                        // A frame starts at character 2 and ends at the first character 3 after
                        // it. The returned text runs from just after the start marker through the
                        // end marker. A buffer without a complete frame is discarded rather than
                        // carried to the next pass, and an empty string is returned after three
                        // passes.
                        start = read.IndexOf((char)2);
                        end = read.IndexOf((char)3);

                        if (start >= 0 && end > start)
                        {
                            read = read.Substring(start + 1, end - start);

                            Console.WriteLine("Scale Continuous Format: {0}", read);

                            break;
                        }

                        read = String.Empty;
                    }
                }

                return read;
            }
        }

        public class ToledoProtocol : ACheckoutScale
        {
            /// <summary>
            /// Uses the same three-reply stability check and exception as TISA, with this command.
            /// </summary>
            public override String GetWeight(SerialPort port, int attemps)
            {
                try
                {
                    // W\x02\r? -> R1 REQUEST

                    char[] command = new char[] { 'W', '\x02', '\r', '?'};
                    String[] weights = new String[3];

                    port.Open();

                    for (int i = 0; i < attemps; i++)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            port.Write(command, 0, command.Length);

                            System.Threading.Thread.Sleep(50);

                            weights[j] = port.ReadExisting();
                        }

                        if (weights[0] == weights[1] && weights[1] == weights[2])
                            break;
                    }

                    //Verify that weight is not inconsistent
                    if (weights[0] != weights[1] || weights[1] != weights[2] || StringUtils.StringToDecimalIgnoreErrors(StringUtils.GetDigitsFromString(weights[0]), 0) <= 0)
                        throw new Exceptions.UnstableWeightReadingException(StringUtils.StringToDecimalIgnoreErrors(StringUtils.GetDigitsFromString(weights[0]), 0));

                    // Only digits are kept and left-padded to six. When there are more than six,
                    // only the first six are used: "1250" -> "001.250".
                    weights[0] = StringUtils.GetDigitsFromString(weights[0]);

                    while (weights[0].Length < 6) weights[0] = "0" + weights[0];

                    if (weights[0].Length >= 6)
                        return weights[0].Substring(0, 3) + "." + weights[0].Substring(3, 3);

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

        public class TISA2 : ACheckoutScale
        {
            /// <summary>
            /// Single-shot form of TISA: one command, a 500 ms wait, no stability check, and the
            /// same field layout.
            /// </summary>
            public override String GetWeight(SerialPort port, int attemps)
            {
                try
                {
                    char[] command = new char[] { '9', '8', '0', '0', '0', '0', '0', '1', '\r', '\n' };

                    String weight = String.Empty;

                    port.Open();

                    port.Write(command, 0, command.Length);

                    System.Threading.Thread.Sleep(500);

                    weight = port.ReadExisting();

                    if (weight.Length >= 8)
                    {
                        weight = "0" + weight.Substring(3, 5);

                        return weight.Substring(0, 3) + "." + weight.Substring(3, 3);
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

        public class ToledoProtocol2 : ACheckoutScale
        {
            /// <summary>
            /// Single-shot form of ToledoProtocol: one command, a 500 ms wait, no stability check,
            /// and the same digit handling.
            /// </summary>
            public override String GetWeight(SerialPort port, int attemps)
            {
                try
                {
                    char[] command = new char[] { 'W', '\x02', '\r', '?' };

                    String weight = String.Empty;

                    port.Open();

                    port.Write(command, 0, command.Length);

                    System.Threading.Thread.Sleep(500);

                    weight = port.ReadExisting();

                    weight = StringUtils.GetDigitsFromString(weight);

                    while (weight.Length < 6) weight = "0" + weight;

                    if (weight.Length >= 6)
                        return weight.Substring(0, 3) + "." + weight.Substring(3, 3);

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

        public class DibalGSeries : ACheckoutScale
        {
            /// <summary>
            /// Sends "D" with CR LF, waits 500 ms, and reads once. Line breaks, signs and spaces
            /// are removed, so a negative reading loses its sign, and seven zeros are prefixed: "-
            /// 1.250" -&gt; "00000001.250".
            /// </summary>
            public override String GetWeight(SerialPort port, int attemps)
            {
                try
                {
                    char[] command = new char[] { 'D', '\r', '\n' };

                    String weight = String.Empty;

                    port.Open();

                    port.Write(command, 0, command.Length);

                    System.Threading.Thread.Sleep(500);

                    weight = port.ReadExisting();

                    weight = weight.Replace("\r", "").Replace("\n", "").Replace("+", "").Replace("-", "").Replace(" ", "");

                    return "0000000" + weight;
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
    }
}
