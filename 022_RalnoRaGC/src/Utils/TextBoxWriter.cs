/*
 * A TextWriter that appends each written character to the given TextBox and reports UTF-8 as its
 * encoding.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace RalnoRa.GC.Utils
{
    public class TextBoxWriter : TextWriter
    {
        private TextBox _output = new TextBox();
        public TextBoxWriter(TextBox output)
        {
            _output = output;
        }
        public override void Write(char value)
        {
            base.Write(value);
            // Other TextWriter Write overloads end in this per-character call, so strings arrive
            // one character at a time; calls must come from the TextBox's thread.
            _output.AppendText(value.ToString());
        }

        public override Encoding Encoding
        {
            get { return System.Text.Encoding.UTF8; }
        }
    }
}
