/*
 * Reads a large scale through the native xGatDll functions and parses its weight from the display
 * text. ALargeScale's constructor fetches that text once through the subclass's GetScaleContent
 * and caches it in ScaleContent. GetWeight only parses the cached text, so each fresh reading
 * needs a new instance.
 */
using System;
using System.Text;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices
{
    public class ScalesLarge
    {
        public abstract class ALargeScale
        {
            private string scaleContent;
            private string portName;

            protected abstract string GetScaleContent();

            public ALargeScale(string portName)
            {
                PortName = portName;
                ScaleContent = GetScaleContent();
            }

            protected string PortName
            {
                get { return portName; }
                set { portName = value; }
            }

            protected string ScaleContent
            {
                get { return scaleContent; }
                set { scaleContent = value; }
            }

            /// <summary>
            /// Builds "0dd.ddd" from a six-character field, ignoring its first character: "X12345"
            /// gives integer part "012" and decimal part "345", so "012.345". Any other length
            /// yields "".
            /// </summary>
            protected string GenerateWeight(string weightData)
            {
                if (weightData.Length == 6)
                {

                    string parteDecimal = weightData[3] + "" + weightData[4] + "" + weightData[5];
                    string parteInteira = 0 + "" + weightData[1] + "" + weightData[2];

                    weightData = parteInteira + "." + parteDecimal;
                    return weightData;
                }
                else
                {
                    return "";
                }
            }

            /// <summary>
            /// "COM3" gives 3 and non-numeric text after COM gives 0 from TryParse. Off Windows, or
            /// without COM, the result is -1.
            /// </summary>
            protected int GetPortNumber(string portName)
            {
                int returnValue = -1;

                if (Platform.IsWindows)
                {
                    if (portName.Contains("COM"))
                    {
                        string result = portName.Replace("COM", "");
                        int.TryParse(result, out returnValue);
                    }
                }
                return returnValue;
            }

            public virtual string GetWeight()
            {
                return "";
            }

            public virtual string GetPrice()
            {
                return "";
            }

            public virtual string GetQuantity()
            {
                return "";
            }
        }

        public class RubyDelta : ALargeScale
        {

            public RubyDelta(string portName) : base(portName) { }

            protected override string GetScaleContent()
            {
                StringBuilder txtRX = new StringBuilder(3500);

                // The native index is one below the COM number, so COM3 becomes 2.
                int portNumber = GetPortNumber(PortName) - 1;
                string result;

                try
                {
                    ScalesLargeInterops.RubyDelta.openport(portNumber, 8, 0, 4, 0, 0, 2);

                    // Only a zero return counts as a reading; the native call fills txtRX, whose
                    // 3500 capacity sizes the buffer.
                    if (ScalesLargeInterops.RubyDelta.Displayr(83, 0, txtRX) == 0)
                    {
                        result = txtRX.ToString();
                    }
                    else
                    {
                        result = "";
                    }

                    ScalesLargeInterops.RubyDelta.closeport();
                }
                catch (System.IO.IOException)
                {
                    // Only IOException becomes an empty result; other exceptions reach whoever
                    // constructs the scale.
                    result = "";
                }

                return result;
            }

            public override string GetWeight()
            {
                if (ScaleContent.Length >= 21)
                {
                    // The weight field is characters 15 to 20, so at least 21 are needed. Shorter
                    // content, including "" after a failed read, gives "".
                    string weightData = ScaleContent.Substring(15, 6);
                    return GenerateWeight(weightData);
                }
                else
                {
                    return "";
                }
            }

        }

    }
}
