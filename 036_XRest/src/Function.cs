/*
 * Static helpers used across the point-of-sale program that read shared state from GlobalVars
 * (items, happy hours, employees, card prefixes, profiler switch) and, for some calls, the
 * database context. Happy-hour pricing picks the first active happy hour whose day, hour and
 * terminal ranges all match and prices the item through GetRetailPrice. Card numbers typed or
 * scanned are checked against the configured prefix and suffix patterns, reduced to an integer,
 * and classified by the series discount the table manager returns for them. Other helpers parse
 * offer-exclusion patterns, install a licence file with one backup, adjust Gtk button fonts and
 * append profiler lines to a log file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

using Gtk;
using Mono.Data.Sqlite;

using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using ICSharpCode.SharpZipLib.Zip;
using RalnoRa.Framework;

namespace XRest
{
    public static partial class Function 
    {
        /// <summary>The happy-hour price of the item of that key now, 0 when none applies.</summary>
        public static decimal VerifyPriceHappyHour(string itemKeyId, DbUniversal context = null)
        {
            // Items are looked up only in the in-memory item list; a key absent from it yields 0
            // without touching happy hours.
            ItemBE item = GlobalVars.GlobalListItemBE?.FirstOrDefault(x => x.KeyId == itemKeyId);
            if (item == null)
                return 0;
            FunctionResponse<decimal> response = VerifyPriceHappyHour(item, context);
            // A failed or unmatched lookup is folded into 0, so callers cannot tell "no happy
            // hour" from "happy-hour price of zero".
            return response.Success ? response.ResponseData : 0;
        }

        public static FunctionResponse<decimal> VerifyPriceHappyHour(ItemBE itemBE, DbUniversal context = null)
        {
            FunctionResponse<decimal> response = new FunctionResponse<decimal>();
		
			// Happy hours are only evaluated for the CanFlow and Rest programs; for any other
			// program, or with no happy-hour list loaded, the response is returned as created.
			if (GlobalVars.GlobalListHappyHour == null || RalnoRa.Utils.SolroMex.XDProgram != RalnoRa.License.XDProg.CanFlow && RalnoRa.Utils.SolroMex.XDProgram != RalnoRa.License.XDProg.Rest)
				return response;

			if(context == null)
				context = Db.CurrentDatabase;

			XConfigMemoryHelper cfgProvider = new XConfigMemoryHelper(context);

			// The working date is the configured session date with the current clock time, so a
			// session left open past midnight keeps pricing against the session's day; without a
			// config record the system clock is used.
			DateTime configDate = DateTime.Now;
			if (GlobalVars.GlobalListHappyHour.Count > 0) {

				XConfigBE xConfigBE = cfgProvider.Get(IniFile.ConfigID);
				if (xConfigBE != null)
					configDate = new DateTime (xConfigBE.SessionDate.Year, xConfigBE.SessionDate.Month, 
						xConfigBE.SessionDate.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);



				// The list is scanned in order and the loop stops at the first match, so when
				// windows overlap the earlier happy hour decides the price.
				foreach (HappyHourBE happyHour in GlobalVars.GlobalListHappyHour) {
					if (happyHour.Inactive == false) {
						DateTime currentDate = DateTime.MinValue;
						DateTime CurrentSaleHour = DateTime.MinValue;
						DateTime startHour = DateTime.MinValue;
						DateTime CurrentSaleHourAdjusted = DateTime.MinValue;
						DateTime startHourAdjusted = DateTime.MinValue;
						DateTime endHour = DateTime.MinValue;

						// Only the time of day of StartHour and EndHour is used here; comparing
						// them as TimeSpans tells a same-day window from one that crosses
						// midnight.
						TimeSpan startTimeSpan = new TimeSpan (0, happyHour.StartHour.Hour, happyHour.StartHour.Minute, happyHour.StartHour.Second);
						TimeSpan endTimeSpan = new TimeSpan (0, happyHour.EndHour.Hour, happyHour.EndHour.Minute, happyHour.EndHour.Second);

						//Datas
						DateTime happyHourDtStart = new DateTime (happyHour.StartDate.Date.Year, happyHour.StartDate.Date.Month, 
							happyHour.StartDate.Date.Day, 0, 0, 0);
						// Start and end dates are cut to midnight, so the date range below is
						// inclusive on both whole days.
						DateTime happyDtEnd = new DateTime (happyHour.EndDate.Date.Year, happyHour.EndDate.Date.Month, 
							happyHour.EndDate.Date.Day, 0, 0, 0);

						//Horas
						if (happyHour.UseOSDate) {
							// UseOSDate makes this happy hour follow the machine's calendar day
							// instead of the session date.
							currentDate = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
							CurrentSaleHour = DateTime.Now;
							startHour = new DateTime (DateTime.Now.Year, DateTime.Now.Month, 
								DateTime.Now.Day, happyHour.StartHour.Hour, happyHour.StartHour.Minute, happyHour.StartHour.Second);
						} else {
							currentDate = new DateTime (configDate.Year, configDate.Month, configDate.Day, 0, 0, 0);
							CurrentSaleHour = new DateTime (configDate.Year, configDate.Month, configDate.Day, 
								DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
							startHour = new DateTime (configDate.Year, configDate.Month, configDate.Day, 
								happyHour.StartHour.Hour, happyHour.StartHour.Minute, happyHour.StartHour.Second);
						}

						// The weekday test runs on the chosen current date, so for a window
						// crossing midnight the hours after midnight are checked against the new
						// day's weekday.
						if (happyHour.IsWeekDayActive(RalnoRa.Utils.Utils.GetWeekDayFromDate(currentDate))) {
							// Overnight windows are split into two ranges. Example: 22:00 to 02:00
							// gives startHour..23:59:59 and 00:00..02:00, so a sale at 23:30
							// matches the first range and one at 01:15 the second.
							if (startTimeSpan > endTimeSpan) {
								startHourAdjusted = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
								CurrentSaleHourAdjusted = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
								endHour = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, happyHour.EndHour.Hour, happyHour.EndHour.Minute, happyHour.EndHour.Second);
							}else {
								// For a same-day window the second range reuses the start hour, so
								// both bounds of the active range are start and end on the start
								// hour's day.
								CurrentSaleHourAdjusted = startHour;
								// In the same-day case startHourAdjusted stays at
								// DateTime.MinValue, so the first range of the test below can
								// never match and only startHour..endHour counts; for 12:00 to
								// 14:00, a sale at 13:30 matches.
								endHour = new DateTime (startHour.Year, startHour.Month, startHour.Day, 
									happyHour.EndHour.Hour, happyHour.EndHour.Minute, happyHour.EndHour.Second);
							}

							// The day must fall within the happy hour's dates, the sale time
							// within one of the two ranges, and this terminal's number within
							// StartTerminal..EndTerminal, all inclusive.
							if (currentDate >= happyHourDtStart && currentDate <= happyDtEnd) {
								if((CurrentSaleHour >= startHour && CurrentSaleHour <= startHourAdjusted || CurrentSaleHour >= CurrentSaleHourAdjusted && CurrentSaleHour <= endHour) && 
									IniFile.Terminal >= happyHour.StartTerminal && IniFile.Terminal <= happyHour.EndTerminal){

									response.Success = true;
									// The returned price is not the happy-hour Price as stored but
									// the result of GetRetailPrice applied to it for this item.
									response.ResponseData = GetRetailPrice(itemBE, happyHour.Price, false, context);
									break;
								}
							}
						}
					}
				}
			}	

            return response;
        }

        public static decimal GetMaxDiscount(int employeeNumber)
        {
            // Employee number 0 means no employee and always gives no discount allowance.
            if (employeeNumber == 0)
                return decimal.Zero;

            UserBE u = GlobalVars.GlobalListEmployee.Find(l => l.Id == employeeNumber);
            return u.MaxDiscount;
        }

		public static void ChangeSteticButtonLabelFont(Gtk.Button button, Pango.FontDescription font)
		{
			// Buttons laid out with an icon are expected as Alignment, then HBox, with the text
			// label as the HBox's second child; any cast or index failure falls through to the
			// plain layout.
			try
			{
				var aligniment = button.Child as Gtk.Alignment;
				var hbox = aligniment.Child as Gtk.HBox;
				((Gtk.Label)hbox.Children[1]).ModifyFont(font);
			}
			catch(Exception)
			{
				// A button holding only a Label gets the font directly; any other layout is left
				// unchanged and the error is swallowed.
				try
				{
					((Gtk.Label)button.Child).ModifyFont(font);
				}
				catch(Exception)
				{}	
			}
		}

        public static void Profile(string description)
        {
            if (GlobalVars.RunProfiler == false)
                return;

            // Same as calling the two-argument form with resetTimer false, which writes an arrow
            // line rather than a section header.
            Profile(description, false);
        }

        public static void Profile(string description, bool resetTimer)
        {
            if (GlobalVars.RunProfiler == false)
                return;

            string text = "";
            if (resetTimer)
            {
                // Resetting stores the current time in ProfilerTime and writes a bracketed header
                // line marking the start of a new timed section.
                ProfilerTime = DateTime.Now;
                text = DateTime.Now.ToString("HH:mm:ss fff") + " [" + description + "]  ----------------------------------------------------";
            }
            else
                text = DateTime.Now.ToString("HH:mm:ss fff") + " -> " + description;

            try
            {
                // The log is opened in append mode and closed after each line, so every call adds
                // one line to profiler.xd; write errors are ignored so profiling never interrupts
                // the caller.
                StreamWriter sw = new StreamWriter(Constant.PathLog + "profiler.xd", true);
                sw.WriteLine(text);
                sw.Close();
            }
            catch (Exception)
            {
            }
        }

        public static bool VerifyCardActivated(int boardNumber)
        {
            return 	TableManager.GetInstance().VerifyCardActivated(boardNumber);
        }

        public static bool ActivateCard(int boardNumber)
        {
            // Outside CanFlow there is nothing to activate, so every card counts as activated.
            if(RalnoRa.Utils.SolroMex.XDProgram != RalnoRa.License.XDProg.CanFlow)
                return true;
			
            try {
                var svActivate = new SaleZoneAreaObjectProvider ();
                var cardActivate = svActivate.Get (boardNumber);

                if (cardActivate != null) {
                    // An existing record only has its status set to 0x04 and is saved with false
                    // as the last argument; a missing one is created in sale zone area 1 with the
                    // card number as id and description and saved with true.
                    cardActivate.Status = 0x04;
                    DataOperationsManager.Save<SaleZoneAreaObjectBE, int> (svActivate, cardActivate, false);
                } else {
                    cardActivate = new SaleZoneAreaObjectBE () {
                        Id = boardNumber, SaleZoneAreaId = 1, Description = boardNumber.ToString (), Status = 0x04, Total = 0
                    };
                    DataOperationsManager.Save<SaleZoneAreaObjectBE, int> (svActivate, cardActivate, true);
                }
                return true;
            } catch (Exception ex) {
                // Any failure is logged and reported as false instead of being thrown.
                Log.Write (ex);
            }

            return false;
        }

        public static bool VerifyCardIsPrepaid(int cardNumber)
        {
            try
            {
                // Unlike the VIP and normal-prepaid checks below, errors here are logged and
                // treated as not prepaid; those two let exceptions from the table manager reach
                // the caller.
                SeriesDiscountBE serieDiscount = TableManager.GetInstance().GetSeriesDiscountForTable(cardNumber);
                if (serieDiscount != null && serieDiscount.PrepaidCards)
                    return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return false;
        }

        public static bool VerifyCardIsVIP(int cardNumber)
        {
            SeriesDiscountBE serieDiscount = TableManager.GetInstance().GetSeriesDiscountForTable(cardNumber);
            if (serieDiscount != null && serieDiscount.SerieType == SeriesDiscountType.Card)
                return true;

            return false;
        }

        public static bool VerifyCardIsNormalPrepaid(int cardNumber)
        {
            SeriesDiscountBE serieDiscount = TableManager.GetInstance().GetSeriesDiscountForTable(cardNumber);
            if (serieDiscount != null && serieDiscount.SerieType == SeriesDiscountType.Normal)
                return true;

            return false;
        }

        public static int GetCardNumber(String cardString)
        {
            int retorno = -1;
            // Dots are removed first, so a formatted number such as "1.234" is read as 1234.
            cardString = cardString.Replace(".", "");
            string prefix = "";
            string SerieCode = "";
            string sufix = "";
            string cardpf = GlobalVars.GlobalCardPrefix;
            string itempf = GlobalVars.GlobalItemPrefix;
            try
            {
                // With neither a card prefix nor a suffix configured, the whole string must parse
                // as an integer, otherwise -1.
                if (String.IsNullOrWhiteSpace(cardpf) && String.IsNullOrWhiteSpace(itempf))
                {
                    if (!int.TryParse(cardString, out retorno))
                        return -1;

                    return retorno;
                }

                // Prefix and suffix are cut by the configured lengths, wildcards included, before
                // any comparison; a string shorter than these lengths throws and is handled by the
                // catch below.
                if (GlobalVars.GlobalCardPrefix != "")
                    prefix = cardString.Substring(0, GlobalVars.GlobalCardPrefix.Length);

                if (GlobalVars.GlobalItemPrefix != "")
                    sufix = cardString.Substring(cardString.Length - itempf.Length, itempf.Length);



                // The serial is whatever remains between the cut prefix and suffix.
                SerieCode = cardString.Substring(prefix.Length, (cardString.Length - prefix.Length - sufix.Length));

                // Wildcards are dropped from both the configured and the scanned parts, so a
                // position given by "?" or "*" is only matched by length.
                prefix = prefix.Replace("?", "");
                prefix = prefix.Replace("*", "");
                sufix = sufix.Replace("?", "");
                sufix = sufix.Replace("*", "");
                cardpf = cardpf.Replace("?", "");
                cardpf = cardpf.Replace("*", "");
                itempf = itempf.Replace("?", "");
                itempf = itempf.Replace("*", "");

                if (GlobalVars.GlobalCardPrefix.Length > 0)
                {
                    // A prefix equal to the configured one, or one made only of wildcards, is
                    // discarded. Example: prefix "?" and card "7123" gives prefix "7", cardpf "",
                    // so the result is 123; prefix "AB" and card "XY123" keeps "XY" and the parse
                    // fails, giving -1.
                    if (cardpf == prefix || cardpf == "")
                        prefix = "";
                }

                if (GlobalVars.GlobalItemPrefix.Length > 0)
                {
                    if (itempf == sufix || itempf == "")
                        sufix = "";
                }


                // Any leftover prefix or suffix is glued back onto the serial, so a mismatch
                // produces a non-numeric string and -1 unless the parts are digits.
                if (!int.TryParse(prefix + SerieCode + sufix, out retorno))
                    retorno = -1;
            }
            catch (Exception)
            {
                // When cutting fails, for example on a string shorter than the prefix, the
                // dot-free string is parsed as a whole instead.
                if (!int.TryParse(cardString, out retorno))
                    retorno = -1;
            }

            return retorno;
        }

        /// <summary>
        /// Valida o prefixo e o sufixo da comanda
        /// </summary>
        /// <returns>The card prefix and sufix.</returns>
        /// <param name="validate">Card.</param>
        public static bool ValidateCardPrefixAndSufix(String validate) 
        {
            // Null settings are replaced by empty strings in GlobalVars itself, so after this call
            // later readers see "" rather than null.
            if (String.IsNullOrEmpty(GlobalVars.GlobalCardPrefix))
                GlobalVars.GlobalCardPrefix = "";

            if (String.IsNullOrEmpty(GlobalVars.GlobalItemPrefix))
                GlobalVars.GlobalItemPrefix = "";

            // Comparison is case-insensitive because both the pattern and the input are lowered.
            String prefix = GlobalVars.GlobalCardPrefix.Trim().ToLower();
            String suffix = GlobalVars.GlobalItemPrefix.Trim().ToLower();
           bool result = false;

            // Each "?" or "*" becomes \S, one non-whitespace character, so "*" stands for a single
            // character here rather than any run.
            prefix = prefix.Replace("?", "\\S");
            prefix = prefix.Replace("*", "\\S");
            suffix = suffix.Replace("?", "\\S");
            suffix = suffix.Replace("*", "\\S");

            try
            {
                // IsMatch is not anchored, so the prefix and suffix may occur anywhere in the
                // input with anything between them; for example prefix "a?" with suffix "z"
                // matches "xxab123z9".
                if (!String.IsNullOrEmpty(prefix) || !String.IsNullOrEmpty(suffix))
                    result = System.Text.RegularExpressions.Regex.IsMatch(validate.ToLower(), prefix + ".*" + suffix);
                else
                    result = true;
            }
            catch (System.Exception ex)
            {
                // An invalid pattern is logged and the card is treated as not valid.
                Log.Write(ex);
            }

            return result;
        }

        public static decimal GetTotalNotMinimum(List<DocumentBodyBE> documentsList)
        {
            try
            {
                // The join drops document lines whose ItemKeyId has no item in the global item
                // list, so those never add to the total.
                var joinedList = from c in documentsList
                    join p in GlobalVars.GlobalListItemBE on c.ItemKeyId equals p.KeyId
				select new {Document = c, NotMinConsumption = p.NotMinConsumption};

                decimal valTotal;
                valTotal = 0;

                foreach (var doc in joinedList)
                {
                    if (doc.NotMinConsumption == true)
                    {
                        // The line's percent discount is taken off before summing. Example: Total
                        // 50 with DiscountValue 10 adds 50 - 5 = 45.
                        valTotal += doc.Document.Total - (doc.Document.Total * (doc.Document.DiscountValue / 100));
                    }
                }

                return valTotal;
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
                // Any error is logged and gives 0 rather than a partial sum.
                return 0;
            }
        }

        public static bool IsOfferExclusion(string patternString, int idToValidate)
        {
            try
            {
                // Spaces are removed before parsing, so "1, 5 .. 9" is read as "1,5..9".
                patternString = patternString.Replace(" ", "");
                string[] pattern;
                string[] range;
                int startRang = 0;
                int endRang = 0;


                if (patternString.Trim().Equals("") || patternString.Trim().Equals("0"))
                {
                    //Se for em branco ou 0, não verificar na lista de exclusão, retorna false para continuar o processamento normal
                    return false;
                }

                if (patternString.Contains(","))
                {
                    //Array com vários números ou ranges separados por vírgula
                    pattern = patternString.Split(',');
                }
                else
                {
                    //Array com apenas um número ou range
                    pattern = new string[1];
                    pattern[0] = patternString;
                }

                // Ids of zero or below are never excluded once the pattern is non-empty.
                if (idToValidate > 0)
                {
                    // Entries are checked left to right and the first malformed entry ends the
                    // check with true, even if the id would have been allowed by later entries.
                    // Example: "3,10..12" excludes 3, 10 and 11, but not 12.
                    for (int i = 0; i < pattern.Length; i++)
                    {
                        if (pattern[i].ToString().Contains(".."))
                        {
                            //Verificando exclusões por range
                            range = pattern[i].ToString().Split(new String[] { ".." }, StringSplitOptions.None);
                            if (!Int32.TryParse(range[0].ToString().Trim(), out startRang))
                            {
                                //Valor de string passado incorretamente
                                return true;
                            }
                            else
                            {
                                if (!Int32.TryParse(range[1].ToString().Trim(), out endRang))
                                {
                                    //Valor de string passado incorretamente
                                    return true;
                                }
                                else
                                {
                                    if (startRang > endRang || startRang == endRang)
                                    {
                                        //Valor inicial maior que o final
                                        return true;
                                    }
                                    else
                                    {
                                        //Verificar todos os valores do range, começando do valor inicial - 1 pois o final não entra na string dos "..",
                                        //por exemplo: se estou passando 0..8, eu preciso excluir somente os números 0 até o 7, pois o 8 posso cadastrar
                                        for (int j = startRang; j < endRang; j++)
                                        {
                                            // Matching walks the range one value at a time, so the
                                            // cost grows with the width of the range.
                                            if (idToValidate == j)
                                            {
                                                //Número se encontra no range de exclusão
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            //Verificando exclusão por número individual
                            if (!Int32.TryParse(pattern[i].ToString().Trim(), out startRang))
                            {
                                //Valor de string passado incorretamente
                                return true;
                            }
                            else
                            {
                                // A single-number entry excludes only that exact id.
                                if (startRang == idToValidate)
                                {
                                    //Valor se encontra em um dos números individuais de exclusão
                                    return true;
                                }
                            }
                        }
                    }
                }

                //Finalizando sem nenhuma verificação retornar false para continuar o processamento normal. 
                //Se chegar aqui quer dizer que não tem nenhuma exclusão nesta parte, pois de dentro de alguma condição já retornei true, indicando que tem exclusão
                return false;
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
                // Errors are treated as an exclusion, the same as a malformed pattern.
                return true;
            }
        }

        public static bool InstallNewLicence()
        {
            // A visible top-level window is created to parent the file chooser.
            var toplevel = new Gtk.Window("Licence");
            toplevel.ShowAll();

            var fileChooser = new Gtk.FileChooserDialog("Licence",
                toplevel,
                FileChooserAction.Open,
                new object[] { });

            // The chooser is modal, shows only *.lic files and allows a single selection.
            fileChooser.Modal = true;
            fileChooser.TypeHint = Gdk.WindowTypeHint.Dialog;
            fileChooser.AddButton(Stock.Cancel, ResponseType.Cancel);
            fileChooser.AddButton(Stock.Open, ResponseType.Accept);

            fileChooser.Filter = new Gtk.FileFilter();
            fileChooser.Filter.AddPattern("*.lic");

            fileChooser.SelectMultiple = false;

            var fileChooserResponse = (ResponseType)fileChooser.Run();

            try
            {
                // Cancelling or closing the dialog reports false without changing the installed
                // licence.
                if (fileChooserResponse != ResponseType.Accept)
                    return false;

                InstallNewLicence(fileChooser.Filename);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The chooser is destroyed on every path, including when installation throws.
                fileChooser.Destroy();
            }
        }

        public static bool InstallNewLicence(string pathToLic)
        {
            //License instalator
            System.Console.WriteLine("Lets Get License...");

            string fileName = "xd.lic";

            // Choosing the installed file itself returns at once; otherwise the move to _bak below
            // would remove the source before it is copied. The comparison is an exact string match
            // against the full path.
            if (Path.GetFullPath(Constant.PathLicense + fileName) == pathToLic) 
            {
                return true;
            }

            try
            {
                // Only one backup is kept: the old _bak is deleted, the current licence becomes
                // the new _bak, then the chosen file is copied in.
                if (File.Exists(Constant.PathLicense + fileName + "_bak"))
                {
                    File.Delete(Constant.PathLicense + fileName + "_bak");
                }

                if (File.Exists(Constant.PathLicense + fileName))
                {
                    File.Move(Constant.PathLicense + fileName, Constant.PathLicense + fileName + "_bak");
                }

                File.Copy(pathToLic, Constant.PathLicense + fileName);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Errors are logged and rethrown; if the copy fails after the move, the previous
                // licence remains only as the _bak file.
                throw ex;
            }
        }


        public static bool IsXDRest
        {
            get
            {
                // True only for the Rest program; CanFlow and the others give false.
                if (RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.Rest)
                    return true;
                else
                    return false;
            }
        }

        public static bool UserExistes(int number)
        {
            try
            {
                {
                    // SingleOrDefault throws when two employees share the number; that, like a
                    // missing employee list, ends in the catch and reports false.
                    if (GlobalVars.GlobalListEmployee.SingleOrDefault(e => e.Id == number) != null)
                        return true;
                    else
                        return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }

    }
}
