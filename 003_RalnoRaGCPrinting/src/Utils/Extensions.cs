/*
 * Static helpers for printing. They measure a printer's widest paper, cut text out from between
 * two markers, read and write whole streams, and turn a report's parameters into values a layout
 * can read.
 */
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils.Printing;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;

namespace RalnoRa.GC.Printing.Utils
{
    public static class Extensions
    {
        /// <summary>
        /// Takes the widest of the printer's paper sizes and converts it to centimetres. An invalid
        /// printer name leaves the width at 0.
        /// </summary>
        public static decimal GetPageMaxWith(string printerName)
		{
            int maxWidth = 0;
            PrinterSettings printerSettings = new PrinterSettings();
            printerSettings.PrinterName = printerName;

            if(printerSettings.IsValid)
			{
				foreach (PaperSize size in printerSettings.PaperSizes)
				{
					maxWidth = Math.Max(size.Width,maxWidth);
                }
			}

            // PaperSize widths are in hundredths of an inch, so 850 becomes 8.5 in × 2.54 = 21.59
            // cm.
            decimal widthInCm = (decimal)maxWidth / 100m * 2.54m;
			return widthInCm;

        }

        public static string TextBetween(this string src, string findfrom, string findto)
			{
			 return src.TextBetween<string>(findfrom, findto);
			}

		/// <summary>
		/// The end marker is searched only after the end of the start marker, so equal markers
		/// still work. If either marker is missing, the result is default(T). For example, "a[b]c"
		/// with "[" and "]" gives "b".
		/// </summary>
		public static T TextBetween<T>(this string src, string findfrom, string findto)
		{
			int index1, index2;
			index1 = src.IndexOf(findfrom);
            if(index1 >= 0)
			{
				index2 = src.IndexOf(findto, index1 + findfrom.Length);
				if (index1 < 0 || index2 < 0)
					return default(T);
				string containing = src.Substring(index1 + findfrom.Length, index2 - index1 - findfrom.Length);
                // Convert.ChangeType throws if the text does not convert to T.
                return (T)Convert.ChangeType(containing, typeof(T));
            } 
            return default(T);
        }

        public static string StreamToString(this Stream stream)
		{

			// The stream must be seekable, because reading restarts at position 0. It is copied
			// whole to a memory stream and decoded as UTF-8, and the source is left positioned at
			// its end.
			stream.Position = 0;
			string content;
			Stream mem = new MemoryStream();
			stream.CopyTo(mem);
			mem.Position = 0;
			using (StreamReader reader = new StreamReader(mem, Encoding.UTF8))
			{
				
				content = reader.ReadToEnd();
			}
			return content;
		
		}
	
		/// <summary>
		/// The report's parameters as values a layout reads (Parameters.Caption, the caption without
		/// colons): dates as DateTime, an empty value as null; a value that does not convert is left out.
		/// </summary>
		public static List<ReportPrintParameter> GetReportParameters(this ReportBase report)
		{
			List<ReportPrintParameter> reportParameters = new List<ReportPrintParameter>();

			foreach (ReportParameterGroup group in report.ParameterGroups)
			{
				foreach (ReportParameter parameter in group.Parameters)
				{
					try
					{
						// Framework Date values are converted as DateTime, since that is the type
						// the layout receives.
						Type parameterType = (parameter.ParameterType == typeof(RalnoRa.Framework.Date)) ? typeof(DateTime) : parameter.ParameterType;
						if (String.IsNullOrEmpty(parameter.ParamValue))
						{
							reportParameters.Add(new ReportPrintParameter(parameter.Caption.Replace(":", ""), null));
						}
						else
						{
							reportParameters.Add(new ReportPrintParameter(parameter.Caption.Replace(":", ""), Convert.ChangeType(parameter.ParamValue, parameterType)));
						}
					}
					catch
					{
						// Any exception while reading or converting this parameter drops it, and
						// the loop moves on to the rest.
						continue;
					}
				}
			}

			return reportParameters;
		}

		/// <summary>Replaces the stream's content with the file's.</summary>
		public static void FromFile(this Stream stream, string fileName)
		{
			byte[] content = File.ReadAllBytes(fileName);
			// Truncating first means a file shorter than the old content leaves no stale trailing
			// bytes.
			stream.SetLength(0);
			stream.Write(content, 0, content.Length);
			stream.Position = 0;
		}

		/// <summary>Writes the whole stream to the file.</summary>
		public static void ToFile(this Stream stream, string fileName)
		{
			stream.Position = 0;
			using (FileStream file = File.Create(fileName))
			{
				stream.CopyTo(file);
			}
			// Rewound so the caller can read the stream again from the start.
			stream.Position = 0;
		}
	}
}
