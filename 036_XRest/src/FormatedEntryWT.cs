/*
 * Wraps a single Gtk.Entry and filters or reshapes what the user types according to the chosen
 * FormatType. Each insertion reaches OnEntry1TextInserted after the text is already in the entry.
 * CharVaidator decides whether the typed string may stay, and a rejected one is deleted again from
 * just before the reported position. Accepted input then gets per-type handling: ':' and '-'
 * separators are added for hours and dates, Email keeps at most one '@', and Decimal keeps at most
 * one '.', one ',' and a '-' only in first place. EntryType sets alignment and length limits,
 * while Text and MaxCharacters pass straight through to the entry.
 */
using System;
using Gtk;

namespace XRest
{
	[System.ComponentModel.ToolboxItem(true)]
	public class FormatedEntryWT : BinContainer
	{
		private Gtk.Entry entry1;

		/// <summary>
		/// Sets the Formatation field directly instead of going through EntryType, so the default
		/// All type leaves the entry's alignment and length limit untouched.
		/// </summary>
		public FormatedEntryWT()
		{
			this.Name = "XRest.FormatedEntryWT";
			this.entry1 = new global::Gtk.Entry();
			this.entry1.CanFocus = true;
			this.entry1.Name = "entry1";
			this.entry1.IsEditable = true;
			this.entry1.InvisibleChar = '●';
			this.Add(this.entry1);
			this.entry1.TextInserted += new global::Gtk.TextInsertedHandler(this.OnEntry1TextInserted);
			this.Formatation = FormatType.All;
		}

		/// <summary>
		/// The default branch of CharVaidator is reached only by All, so All is the one type that
		/// accepts every character unfiltered.
		/// </summary>
		public enum FormatType
		{
			/// <summary>
			/// Somente número
			/// </summary>
			NumbersOnly,
			/// <summary>
			/// Somente letras
			/// </summary>
			LatersOnly,
			/// <summary>
			/// Números e Letras
			/// </summary>
			NumbersAndLaters,
			/// <summary>
			/// Horas
			/// </summary>
			Hours,
			/// <summary>
			/// Data
			/// </summary>
			Date,
			/// <summary>
			/// Email
			/// </summary>
			Email,
			/// <summary>
			/// Decimal
			/// </summary>
			Decimal,
			/// <summary>
			/// All
			/// </summary>
			All
		}

		#region vars

		/// <summary>
		/// The setter right-aligns NumbersOnly and Decimal and left-aligns every type without its
		/// own case. It caps Hours at 8 characters (12:34:56) and Date at 10 (1234-56-78). Hours
		/// and Date keep whatever Xalign was set before. A MaxLength set here stays in place when
		/// the type later changes to one that does not set it.
		/// </summary>
		public FormatType EntryType
		{
			set
			{
				Formatation = value;
				switch (Formatation)
				{
					// Números alinhado à direita
					case FormatType.NumbersOnly:
						this.entry1.Xalign = 1;
						break;
					
					// Horas
					case FormatType.Hours:
						this.entry1.MaxLength = 8;
						break;
					
					// Data
					case FormatType.Date:
						this.entry1.MaxLength = 10;
						break;

					case FormatType.Decimal:
						this.entry1.Xalign = 1;
						break;

					// Default
					default:
						this.entry1.Xalign = 0;
						break;
				}
			}

			get
			{
				return this.Formatation;
			}
		}


		/// <summary>
		/// Current type, read by the insertion handler on every keystroke; written only by the
		/// constructor and the EntryType setter.
		/// </summary>
		private FormatType Formatation;
		/// <summary>
		/// Scratch values reused by the insertion handler: tmpSRT holds the text with the
		/// just-typed character removed, and tmpINT is the position passed by ref to InsertText.
		/// </summary>
		private string tmpSRT; int tmpINT;
		/// <summary>
		/// Pass-through to the entry's MaxLength. EntryType Hours and Date overwrite it, so set it
		/// after EntryType to keep a custom limit.
		/// </summary>
		public int MaxCharacters {
			set {
				this.entry1.MaxLength = value;
			}
			get

			{
				return this.entry1.MaxLength;
			}
		}
		public string Text {
			set {
				this.entry1.Text = value;
			}
			get

			{
				return this.entry1.Text;
			}
		}

		#endregion

		#region events


		/// <summary>
		/// args.Position is the offset just after the inserted text. For one typed character, the
		/// range Position-1 to Position covers exactly that character, and both the rejection
		/// delete and the Email and Decimal checks rely on this.
		/// </summary>
		protected void OnEntry1TextInserted(object o, TextInsertedArgs args)
		{
			try {

				// A rejected character returns before the formatting switch, so no separator or
				// leading zero is added for it.
				if (!CharVaidator(Formatation, args.Text))
				{
					// Deleta o caracter digitado caso não passe na validação
					this.entry1.DeleteText(args.Position - 1, args.Position);
					return;
				}
                    switch (Formatation) {
                        //--> Insere : na HORA
                    case FormatType.Hours:
                        // Typing '1' then '2' leaves '12' (length 2), so ':' goes in at offset 2,
                        // giving '12:'. After '3' and '4' the length is 5, and '12:34' becomes
                        // '12:34:'. Two more digits reach the 8-character limit.
                        if (entry1.Text.Length == 2) {
                            tmpINT = 2;
                            entry1.InsertText(":", ref tmpINT);
                            // The insert position handed back to GTK moves the cursor past the
                            // separator, so the next digit is typed after it.
                            args.Position = entry1.Text.Length;
                        } else if (entry1.Text.Length == 5) {
                            tmpINT = 5;
                            entry1.InsertText(":", ref tmpINT);
                            args.Position = entry1.Text.Length;
                        }
                        break;

                        //--> Insere - na Data
                    case FormatType.Date:
                        // Same scheme with '-' after four and seven characters: '1234' becomes
                        // '1234-', and '1234-56' becomes '1234-56-'. The text ends at the
                        // 10-character limit with '1234-56-78'.
                        if (entry1.Text.Length == 4) {
                            tmpINT = 4;
                            entry1.InsertText("-", ref tmpINT);
                            args.Position = entry1.Text.Length;
                        } else if (entry1.Text.Length == 7) {
                            tmpINT = 7;
                            entry1.InsertText("-", ref tmpINT);
                            args.Position = entry1.Text.Length;
                        }
                        break;

                        //--> No Email valida @
                    case FormatType.Email:
                        // Removing the character at Position-1 rebuilds the text as it was before
                        // this keystroke; if that already had '@', the new one is deleted.
                        // Example: 'a@b' plus '@' gives 'a@b@' at position 4, the check text is
                        // 'a@b', and the second '@' is removed.
                        if (args.Text == "@") {
                            tmpSRT = entry1.Text;
                            tmpSRT = tmpSRT.Remove(args.Position - 1, 1);
                            if (tmpSRT.Contains("@")) {
                                entry1.DeleteText(args.Position - 1, args.Position);
                            }
                        }
                        break;

                        //--> No Decimal valida . e ,
                    case FormatType.Decimal:
                        //Verifica se já foi inserido . ou , e apaga caso já exista
                        if (args.Text == ".") {
                            // Dots and commas are checked independently, so the text can hold one
                            // of each. A lone '.' or ',' as the whole text gets '0' in front, so
                            // '.' becomes '0.'.
                            tmpSRT = entry1.Text;
                            tmpSRT = tmpSRT.Remove(args.Position - 1, 1);
                            if (tmpSRT.Contains(".")) {
                                entry1.DeleteText(args.Position - 1, args.Position);
                            } else if(entry1.Text.Length==1) {
								//Caso seja o primeiro digito inserir o 0 antes
                                tmpINT = 0;
                                entry1.InsertText("0", ref tmpINT);
                            }
                        } else if (args.Text == ",") {
                            tmpSRT = entry1.Text;
                            tmpSRT = tmpSRT.Remove(args.Position - 1, 1);
                            if (tmpSRT.Contains(",")) {
                                entry1.DeleteText(args.Position - 1, args.Position);
                            } else if (entry1.Text.Length == 1) {
								//Caso seja o primeiro digito inserir o 0 antes
								tmpINT = 0;
                                entry1.InsertText("0", ref tmpINT);
                            }
                        } else if (args.Text == "-") { 
							//Verifica se o negativo foi inserido e converte ele para posivo ou somente digitando
                            tmpSRT = entry1.Text;
                            // Example: typing '-' in front of '12' reports Position 1 and the
                            // minus stays; typing it after '12' reports Position 3 and it is
                            // deleted.
                            tmpSRT = tmpSRT.Remove(args.Position - 1, 1);
                            if (tmpSRT.Contains("-")) { //Quando ja existe - deleta o que foi inserido
                                entry1.DeleteText(args.Position - 1, args.Position);
                            } else if (args.Position != 1) {// Quando o campo é diferente da primeira posição delete
                                entry1.DeleteText(args.Position - 1, args.Position);
                            } //Caso todo não passe ele insere o - normalmente
                        }
                        break;
                    }
					
					this.ShowAll();
                } catch (Exception E) {
				// Exceptions are only written to the console; whatever text the entry holds at
				// that point remains.
				Console.WriteLine(E);
			}
		}

		#endregion

		#region Validação
		/// <summary>
		/// Each case is a reject list compared against the whole lowercased string. Uppercase
		/// letters therefore fall under the lowercase entries, so 'A' is rejected by NumbersOnly.
		/// Anything not listed is accepted, including a multi-character string, which equals none
		/// of the single-character entries.
		/// </summary>
		public bool CharVaidator(FormatType ValType, string Text)
		{
			// Passa todo o texto para minusculo
			Text = Text.ToLower();

			// Verifica os caracteres permitidos para cada tipo
			switch (ValType)
			{
				// Somente letras        !"#$%&/()=?/\
				case FormatType.LatersOnly:
					// Rejects digits and the listed symbols; space is not listed, so it is
					// accepted.
					if (Text.Equals("0") || Text.Equals("1") || Text.Equals("2") || Text.Equals("3") || Text.Equals("4") || Text.Equals("5") || Text.Equals("6") || Text.Equals("7") || Text.Equals("8") || Text.Equals("9") || Text.Equals("\\") || Text.Equals("/") || Text.Equals("|") || Text.Equals("!") || Text.Equals("\"") || Text.Equals("@") || Text.Equals("£") || Text.Equals("$") || Text.Equals("§") || Text.Equals("%") || Text.Equals("€") || Text.Equals("&") || Text.Equals("(") || Text.Equals("{") || Text.Equals("[") || Text.Equals(")") || Text.Equals("]") || Text.Equals("}") || Text.Equals("=") || Text.Equals("?") || Text.Equals("'") || Text.Equals("»") || Text.Equals("«") || Text.Equals("<") || Text.Equals(">") || Text.Equals(",") || Text.Equals(";") || Text.Equals(".") || Text.Equals(":") || Text.Equals("-") || Text.Equals("_") || Text.Equals("º") || Text.Equals("ª") || Text.Equals("#") || Text.Equals("*") || Text.Equals("+") || Text.Equals("~") || Text.Equals("^") || Text.Equals("`") || Text.Equals("´"))
					{
						return false;
					}
					return true;
				// números e letras
				case FormatType.NumbersAndLaters:
					// Same idea as LatersOnly, but digits and '-' are absent from this list and
					// pass.
					if (Text.Equals("\\") || Text.Equals("/") || Text.Equals("|") || Text.Equals("!") || Text.Equals("\"") || Text.Equals("@") || Text.Equals("#") || Text.Equals("£") || Text.Equals("$") || Text.Equals("§") || Text.Equals("%") || Text.Equals("€") || Text.Equals("&") || Text.Equals("(") || Text.Equals("{") || Text.Equals("[") || Text.Equals(")") || Text.Equals("]") || Text.Equals("}") || Text.Equals("=") || Text.Equals("?") || Text.Equals("'") || Text.Equals("»") || Text.Equals("«") || Text.Equals("<") || Text.Equals(">") || Text.Equals(",") || Text.Equals(";") || Text.Equals(".") || Text.Equals(":") || Text.Equals("_") || Text.Equals("º") || Text.Equals("ª") || Text.Equals("*") || Text.Equals("+") || Text.Equals("~") || Text.Equals("^") || Text.Equals("`") || Text.Equals("´"))
					{
						return false;
					}
					return true;
				// Somente números
				case FormatType.NumbersOnly:
					Text = Text.ToLower();
					// Rejects letters, '.', '-', space and the listed symbols, so fractions and
					// negatives need Decimal instead.
					if (Text.Equals("a") || Text.Equals("b") || Text.Equals("c") || Text.Equals("d") || Text.Equals("e") || Text.Equals("f") || Text.Equals("g") || Text.Equals("h") || Text.Equals("i") || Text.Equals("j") || Text.Equals("k") || Text.Equals("l") || Text.Equals("m") || Text.Equals("n") || Text.Equals("o") || Text.Equals("p") || Text.Equals("q") || Text.Equals("r") || Text.Equals("s") || Text.Equals("t") || Text.Equals("u") || Text.Equals("v") || Text.Equals("w") || Text.Equals("x") || Text.Equals("y") || Text.Equals("z") || Text.Equals("\\") || Text.Equals("/") || Text.Equals("|") || Text.Equals("!") || Text.Equals("\"") || Text.Equals("@") || Text.Equals("#") || Text.Equals("`") || Text.Equals("´") || Text.Equals("£") || Text.Equals("$") || Text.Equals("§") || Text.Equals("%") || Text.Equals("€") || Text.Equals("&") || Text.Equals("(") || Text.Equals("{") || Text.Equals("[") || Text.Equals(")") || Text.Equals("]") || Text.Equals("}") || Text.Equals("=") || Text.Equals("?") || Text.Equals("'") || Text.Equals("»") || Text.Equals("«") || Text.Equals("<") || Text.Equals(">") || Text.Equals(",") || Text.Equals(";") || Text.Equals(":") || Text.Equals("_") || Text.Equals("º") || Text.Equals("ª") || Text.Equals("~") || Text.Equals("^") || Text.Equals("*") || Text.Equals(" ") || Text.Equals(".") || Text.Equals("-"))
					{
						return false;
					}
					return true;
				// Números de Horas
				case FormatType.Hours:
					Text = Text.ToLower();
					// ':' is absent from this list, which lets the ':' separator inserted by the
					// handler pass validation.
					if (Text.Equals("a") || Text.Equals("b") || Text.Equals("c") || Text.Equals("d") || Text.Equals("e") || Text.Equals("f") || Text.Equals("g") || Text.Equals("h") || Text.Equals("i") || Text.Equals("j") || Text.Equals("k") || Text.Equals("l") || Text.Equals("m") || Text.Equals("n") || Text.Equals("o") || Text.Equals("p") || Text.Equals("q") || Text.Equals("r") || Text.Equals("s") || Text.Equals("t") || Text.Equals("u") || Text.Equals("v") || Text.Equals("w") || Text.Equals("x") || Text.Equals("y") || Text.Equals("z") || Text.Equals("\\") || Text.Equals("/") || Text.Equals("|") || Text.Equals("!") || Text.Equals("\"") || Text.Equals("@") || Text.Equals("#") || Text.Equals("`") || Text.Equals("´") || Text.Equals("£") || Text.Equals("$") || Text.Equals("§") || Text.Equals("%") || Text.Equals("€") || Text.Equals("&") || Text.Equals("(") || Text.Equals("{") || Text.Equals("[") || Text.Equals(")") || Text.Equals("]") || Text.Equals("}") || Text.Equals("=") || Text.Equals("?") || Text.Equals("'") || Text.Equals("»") || Text.Equals("«") || Text.Equals("<") || Text.Equals(">") || Text.Equals(",") || Text.Equals(";") || Text.Equals(".") || Text.Equals("-") || Text.Equals("_") || Text.Equals("º") || Text.Equals("ª") || Text.Equals("^") || Text.Equals("*") || Text.Equals("+") || Text.Equals("~") || Text.Equals(" "))
					{
						return false;
					}
					return true;
				// Números de Data
				case FormatType.Date:
					// '-' and '/' are absent here, so the inserted '-' separator passes, while ':'
					// is rejected.
					if (Text.Equals("a") || Text.Equals("b") || Text.Equals("c") || Text.Equals("d") || Text.Equals("e") || Text.Equals("f") || Text.Equals("g") || Text.Equals("h") || Text.Equals("i") || Text.Equals("j") || Text.Equals("k") || Text.Equals("l") || Text.Equals("m") || Text.Equals("n") || Text.Equals("o") || Text.Equals("p") || Text.Equals("q") || Text.Equals("r") || Text.Equals("s") || Text.Equals("t") || Text.Equals("u") || Text.Equals("v") || Text.Equals("w") || Text.Equals("x") || Text.Equals("y") || Text.Equals("z") || Text.Equals("\\") || Text.Equals(":") || Text.Equals("|") || Text.Equals("!") || Text.Equals("\"") || Text.Equals("@") || Text.Equals("#") || Text.Equals("`") || Text.Equals("´") || Text.Equals("£") || Text.Equals("$") || Text.Equals("§") || Text.Equals("%") || Text.Equals("€") || Text.Equals("&") || Text.Equals("(") || Text.Equals("{") || Text.Equals("[") || Text.Equals(")") || Text.Equals("]") || Text.Equals("}") || Text.Equals("=") || Text.Equals("?") || Text.Equals("'") || Text.Equals("»") || Text.Equals("«") || Text.Equals("<") || Text.Equals(">") || Text.Equals(",") || Text.Equals(";") || Text.Equals(".") || Text.Equals("_") || Text.Equals("º") || Text.Equals("ª") || Text.Equals("^") || Text.Equals("*") || Text.Equals("+") || Text.Equals("~") || Text.Equals(" "))
					{
						return false;
					}
					return true;
				//Email
				case FormatType.Email:
					// Short reject list: symbols such as '@', '.', '-' and '_' are accepted here,
					// and the single-'@' rule is enforced in the insertion handler.
					if (Text.Equals("\\") || Text.Equals(":") || Text.Equals(" ") || Text.Equals("ª") || Text.Equals("!") || Text.Equals("´") || Text.Equals(",") || Text.Equals("º") || Text.Equals("£") || Text.Equals("§") || Text.Equals("€") || Text.Equals("(") || Text.Equals("[") || Text.Equals(")") || Text.Equals("]") || Text.Equals(";") || Text.Equals("»") || Text.Equals("«") || Text.Equals("<") || Text.Equals(">"))
					{
						return false;
					}
					return true;

				//Números Decimais
				case FormatType.Decimal:
					// Digits, '.', ',' and '-' pass here; the insertion handler then limits how
					// many of each may appear and where.
					if(Text.Equals("a") || Text.Equals("b") || Text.Equals("c") || Text.Equals("d") || Text.Equals("e") || Text.Equals("f") || Text.Equals("g") || Text.Equals("h") || Text.Equals("i") || Text.Equals("j") || Text.Equals("k") || Text.Equals("l") || Text.Equals("m") || Text.Equals("n") || Text.Equals("o") || Text.Equals("p") || Text.Equals("q") || Text.Equals("r") || Text.Equals("s") || Text.Equals("t") || Text.Equals("u") || Text.Equals("v") || Text.Equals("w") || Text.Equals("x") || Text.Equals("y") || Text.Equals("z") || Text.Equals("\\") || Text.Equals("/") || Text.Equals("|") || Text.Equals("!") || Text.Equals("\"") || Text.Equals("@") || Text.Equals("#") || Text.Equals("`") || Text.Equals("´") || Text.Equals("£") || Text.Equals("$") || Text.Equals("§") || Text.Equals("%") || Text.Equals("€") || Text.Equals("&") || Text.Equals("(") || Text.Equals("{") || Text.Equals("[") || Text.Equals(")") || Text.Equals("]") || Text.Equals("}") || Text.Equals("=") || Text.Equals("?") || Text.Equals("'") || Text.Equals("»") || Text.Equals("«") || Text.Equals("<") || Text.Equals(">") || Text.Equals(";") || Text.Equals(":") || Text.Equals("_") || Text.Equals("º") || Text.Equals("ª") || Text.Equals("~") || Text.Equals("^") || Text.Equals("*") || Text.Equals(" "))
					{
						return false;
					}
					return true;

				default:
					return true;
			}
		}

		/// <summary>
		/// Valida Email.
		/// </summary>
		/// <returns><c>true</c>, if regex email was valid, <c>false</c> otherwise.</returns>
		/// <param name="email">Email.</param>
		public static bool emailRegex(string email)
		{
			string _phoenPattern = @"^[a-zA-Z]+(([\'\,\.\- ][a-zA-Z ])?[a-zA-Z]*)*\s+<(\w[-._\w]*\w@\w[-._\w]*\w\.\w{2,})>$|^(\w[-._\w]*\w@\w[-._\w]*\w\.\w{2,})$";
			return System.Text.RegularExpressions.Regex.Match(email, _phoenPattern).Success;
		}

		/// <summary>
		/// Se contem letra a letra.
		/// </summary>
		/// <returns><c>true</c>, if letter was containsed, <c>false</c> otherwise.</returns>
		/// <param name="str">String.</param>
		public static bool ContainsLetter(string str)
		{
			// Returns at the first letter found; an empty string gives false.
			for (int n = 0; n < str.Length; n++)
			{
				if (Char.IsLetter(str[n]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Se contem numero.
		/// </summary>
		/// <returns><c>true</c>, if number contains, <c>false</c> otherwise.</returns>
		/// <param name="str">String.</param>
		public static bool ContainsNumber(string str)
		{
			// Char.IsNumber also counts non-ASCII numerals such as '½' or '²', not only 0-9; an
			// empty string gives false.
			for (int n = 0; n < str.Length; n++)
			{
				if (Char.IsNumber(str[n]))
				{
					return true;
				}
			}
			return false;
		}
		#endregion

	}
}
