/*
 * Edits and saves the composition of one menu. A menu has up to eight lines of nine slots, and
 * each slot has an item entry and a matching price entry. Focus handlers open an on-screen
 * keyboard for prices and whole numbers, and a price slot whose item contains FAMI_ can hold a
 * marker text instead of a number. Confirming runs GetList, which turns each filled item entry
 * into a MenuCompositionBE through FillEntity; OnButtonOkClicked then deletes the menu's stored
 * rows, renumbers the lines without gaps, inserts the new rows and reloads the global composition
 * list. ActionCleanLine empties one line's entries and drops its rows from ListController.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Gtk;
using System.Linq;
using System.Collections.Generic;
using RalnoRa.Data.Providers;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public partial class MenuConfigDG : Gtk.Window
    {
        /// <summary>
        /// Focus-in handler for a price entry. The line and slot digits are read from fixed places
        /// in the widget name: for "entryLine3Price5", index 9 holds 3 and index 15 holds 5, so
        /// only single-digit lines and slots can be read. If the price already holds a number, the
        /// keyboard opens; otherwise the matching item entry decides, so a slot with a FAMI_ item
        /// is offered the marker text and any other slot is cleared.
        /// </summary>
        protected void EntryPriceEvent(object o, FocusInEventArgs args)
        {
            // Convert.ToInt32 throws when the character at index 9 is not a digit, so this handler
            // only works on entries whose names follow the entryLine{n}Price{m} pattern.
            var entryLine = Convert.ToInt32(((Gtk.Entry)o).Name.Substring(9, 1));
            var entryPos = Convert.ToInt32(((Gtk.Entry)o).Name.Substring(15, 1));
            // The item entry for the same slot is looked up in the right-hand table only;
            // GetValueOnEntryRight returns an empty string when no entry matches, which counts as
            // not FAMI_.
            var FAMI_Selected = GetValueOnEntryRight(string.Format("entryLine{0}Item{1}", entryLine, entryPos)).Contains("FAMI_");
            decimal val = 0.00M;

            // Text that parses, such as 12.50, takes the keyboard path; text that does not parse,
            // such as the marker text, falls through to the branches below.
            if (RalnoRa.Utils.StringUtils.TryGetDecimal(((Gtk.Entry)o).Text, out val))
            {
                // A new keyboard dialog is built for each focus event and destroyed below, so
                // nothing carries over between edits.
                KeyboardDG keyboard = new KeyboardDG(Language.Translate(71), "0", parent,
                                       DialogFlags.DestroyWithParent);
                // Only Accept writes the value, formatted with two decimals. Any other response
                // leaves the entry text as it was.
                if ((ResponseType)keyboard.Run() == ResponseType.Accept)
                    ((Gtk.Entry)o).Text = keyboard.Value.ToString("0.00");

                // Destroy and Dispose run whatever the response was, so a cancelled dialog is
                // released as well.
                keyboard.Destroy();
                keyboard.Dispose();
                // Moving focus to entryFixEventFocus takes it off the price entry, so focusing the
                // entry again raises a new focus-in event and reopens the keyboard.
                this.Focus = entryFixEventFocus;
            }
            else if (FAMI_Selected)
            {
                // The question is skipped when the entry already shows the marker text of key
                // 15059. In that case, as when the user answers No, the else branch resets the
                // price to 0.00, so focusing a marked price turns it back into a plain zero.
                if (!((Gtk.Entry)o).Text.Contains(Language.Translate(15059)) &&
                    MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName,
                    Language.Translate(15060)) == MessageDG.MessageResponse.Yes)
                {
                    ((Gtk.Entry)o).Text = Language.Translate(15059);
                    ((Gtk.Entry)o).Xalign = 0.5f;
                    // The marker is centered, as SetValueOnEntry does for non-numeric text.
                    // FillEntity later reads this exact text as price 0 with IsFamiNZeroPrice set.
                    // Focus goes to the OK button so the entry loses it.
                    buttonOk.GrabFocus();
                }
                else
                {
                    ((Gtk.Entry)o).Text = "0.00";
                    ((Gtk.Entry)o).Xalign = 1f;
                    // A plain zero is right-aligned like every numeric price.
                    buttonOk.GrabFocus();
                }
            }
            else
            {
                ((Gtk.Entry)o).Text = "";
                ((Gtk.Entry)o).Xalign = 1f;
                // A slot without a FAMI_ item whose price does not parse gets an empty price,
                // which FillEntity stores as 0.
                buttonOk.GrabFocus();
            }



        }

        /// <summary>
        /// Focus-in handler that fills the sending entry with a whole number from the keyboard,
        /// formatted with no decimals, then moves focus to entryFixEventFocus as EntryPriceEvent
        /// does.
        /// </summary>
        protected void EntryItemQuantityEvent(object o, FocusInEventArgs args)
        {
            KeyboardDG keyboard = new KeyboardDG(Language.Translate(12291), "0", parent,
                                   DialogFlags.DestroyWithParent);
            // Any response other than Accept keeps the current text.
            if ((ResponseType)keyboard.Run() == ResponseType.Accept)
                ((Gtk.Entry)o).Text = keyboard.Value.ToString("0");

            keyboard.Destroy();
            keyboard.Dispose();
            this.Focus = entryFixEventFocus;
        }

        /// <summary>
        /// Writes val into entry only when the entry's name equals name, and returns whether it
        /// did. Alignment follows the content: text that parses as a decimal is right-aligned, and
        /// anything else, such as a description or the marker text, is centered. enabled sets
        /// Sensitive, so a caller can show a value the user cannot edit.
        /// </summary>
        private bool SetValueOnEntry(Gtk.Entry entry, string name, string val, bool enabled)
        {
            // When a mismatched entry is passed, it stays unchanged and the method reports false.
            if (entry.Name != name)
                return false;

            decimal result = 0.00M;
            if (StringUtils.TryGetDecimal(val, out result))
                entry.Xalign = 1f;
            else
                entry.Xalign = 0.5f;

            entry.Text = val;
            entry.Sensitive = enabled;
            return true;
        }

        /// <summary>
        /// Depth-first search under container for a Gtk.Entry named name; the first one found gets
        /// val through SetValueOnEntry. Direct children are checked before any nested container, so
        /// a match at this level wins over a deeper one.
        /// </summary>
        private bool FindEntryFromContainerByName(String name, String val, bool enabled, Gtk.Container container)
        {
            var entry = false;

            // FirstOrDefault yields null when no child has the name, and a null item fails the is
            // test below.
            var item = container.Children.FirstOrDefault(x => x.Name == name);

            // A child that has the name but is not an Entry is not written; the search then goes
            // on into the nested containers.
            if (item is Gtk.Entry)
                return SetValueOnEntry((Gtk.Entry)item, name, val, enabled);

            // Child containers are searched in order, and the first success stops the search, so
            // at most one entry is written per call.
            foreach (var c in container.Children.Where(c => c is Gtk.Container))
            {
                entry = FindEntryFromContainerByName(name, val, enabled, (Gtk.Container)c);
                if (entry)
                    return entry;
            }

            // false means that no Entry with this name was reached below container.
            return false;

        }

        /// <summary>
        /// Writes a value into the entry called name. The left table is tried first and the right
        /// table only when nothing on the left matched, so a name present in both tables is written
        /// on the left only.
        /// </summary>
        private void FindTableOnEntry(String name, String val, bool enabled)
        {
            var found = false;
            found = FindEntryFromContainerByName(name, val, enabled, this.tableLinesLeft);

            // A name found in neither table is silently ignored.
            if (!found)
                FindEntryFromContainerByName(name, val, enabled, this.tableLinesRigth);
        }

        /// <summary>
        /// Returns the text of the entry named name, searching only two levels down: Gtk.Table
        /// children of tableLinesRigth, then Entry children of those tables. The exact-type checks
        /// skip subclasses, and entries nested deeper are not reached.
        /// </summary>
        private string GetValueOnEntryRight(string name)
        {
            foreach (var containerBox1 in this.tableLinesRigth.Children)
            {
                if (containerBox1.GetType() == typeof(Gtk.Table))
                {
                    foreach (var containerBox2 in ((Gtk.Table)containerBox1).Children)
                    {

                        // The name comparison is exact and case-sensitive.
                        if (containerBox2.GetType() == typeof(Gtk.Entry)
                           && ((Gtk.Widget)containerBox2).Name == name)
                        {
                            return (containerBox2 as Gtk.Entry).Text;
                        }

                    }
                }
            }

            // Empty string when no entry matches.
            return "";

        }

        /// <summary>
        /// Derives a price entry name from an item entry name by replacing every "Item" with
        /// "Price": "entryLine2Item4" becomes "entryLine2Price4".
        /// </summary>
        private string ConvertEntryItemToPrice(Gtk.Entry entryItem)
        {
            return ((Gtk.Widget)entryItem).Name.Replace("Item", "Price");
        }

        protected void ActionCleanLine(object o, ButtonReleaseEventArgs args)
        {
            // Convert.ToInt32 throws when the name does not end in a digit.
            var lineNumber = Convert.ToInt32(((Gtk.Widget)o).Name.Substring(((Gtk.Widget)o).Name.Length -1, 1));

            // The prompt is the translated text with the line number and " ?" appended; any answer
            // other than Yes leaves everything as it was.
            if (MessageDG.ShowQuestionYesNo(parent, Constant.ApplicationName,
                string.Format(Language.Translate(10472) + " {0} ?", lineNumber)) ==
                MessageDG.MessageResponse.Yes)
            {
                // The left side is walked as HBox, then VBox, then Table. Only tables reached
                // through that exact chain of types are considered.
                foreach (var line in this.tableLinesLeft.Children)
                {
                    if (line.GetType() == typeof(Gtk.HBox))
                    {
                        foreach (var col in ((Gtk.HBox)line).Children) 
                        {
                            if (col.GetType() == typeof(Gtk.VBox))
                            {
                                foreach (var table in ((Gtk.VBox)col).Children)
                                {
                                    if (((Gtk.Widget)table).GetType() == typeof(Gtk.Table))
                                    {
                                        foreach (var obj in ((Gtk.Table)table).Children)
                                        {
                                            // A table counts as part of the line when its name
                                            // contains the line digit anywhere, and every Entry
                                            // directly inside it is emptied.
                                            if (((Gtk.Widget)table).Name.Contains(lineNumber.ToString())
                                                 && obj.GetType() == typeof(Gtk.Entry))
                                            {
                                                ((Gtk.Entry)obj).Text = "";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // On the right side, tables sit directly under tableLinesRigth and are matched by
                // the same name rule.
                foreach (var line in this.tableLinesRigth.Children)
                {
                    if (line.GetType() == typeof(Gtk.Table)
                        && ((Gtk.Widget)line).Name.Contains(lineNumber.ToString()))
                    {
                        foreach (var obj in ((Gtk.Table)line).Children)
                        {
                            if (obj.GetType() == typeof(Gtk.Entry))
                            {
                                ((Gtk.Entry)obj).Text = "";
                            }
                        }
                    }
                }

                // ListController rows whose LineLevel equals the cleared line are removed as well;
                // rows of other lines keep their LineLevel.
                ListController.RemoveAll(l => l.LineLevel == lineNumber);
            }
        }

        /// <summary>
        /// Rebuilds ListMenuCompositionBE from the form. The eight lines are read slot by slot from
        /// 1 to 9, and each line passes its own header text, item-count entry and groupable check
        /// box. Slot 1 is passed itemRequired true and slots 2 to 9 false. Empty item entries yield
        /// null and are skipped. The list therefore holds only filled slots, ordered by line and
        /// then by position, and OnButtonOkClicked relies on that order when it renumbers.
        /// </summary>
        private void GetList()
        {
            // A fresh list replaces the previous one, so calling GetList twice never doubles the
            // rows.
            this.ListMenuCompositionBE = new List<MenuCompositionBE>();
            // Holds each FillEntity result only until it is added or dropped.
            MenuCompositionBE objMenuComposition;

            /*LINE 1*/
            objMenuComposition = FillEntity(entryLine1Item1, entryLine1Price1,
                                            entryLine1Header.Text, 1, 1, true, entryLine1Items,
                                            checkButtonGroupable1.Active);
            // FillEntity returns null for an empty item entry, so only filled slots are added.
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine1Item2, entryLine1Price2,
                                            entryLine1Header.Text, 1, 2, false, entryLine1Items,
                                            checkButtonGroupable1.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine1Item3, entryLine1Price3,
                                            entryLine1Header.Text, 1, 3, false, entryLine1Items,
                                            checkButtonGroupable1.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine1Item4, entryLine1Price4,
                                            entryLine1Header.Text, 1, 4, false, entryLine1Items,
                                            checkButtonGroupable1.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine1Item5, entryLine1Price5,
                                            entryLine1Header.Text, 1, 5, false, entryLine1Items,
                                            checkButtonGroupable1.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine1Item6, entryLine1Price6,
                                            entryLine1Header.Text, 1, 6, false, entryLine1Items,
                                            checkButtonGroupable1.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine1Item7, entryLine1Price7,
                                            entryLine1Header.Text, 1, 7, false, entryLine1Items,
                                            checkButtonGroupable1.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine1Item8, entryLine1Price8,
                                            entryLine1Header.Text, 1, 8, false, entryLine1Items,
                                            checkButtonGroupable1.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine1Item9, entryLine1Price9,
                                            entryLine1Header.Text, 1, 9, false, entryLine1Items,
                                            checkButtonGroupable1.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);

            /*LINE 2*/
            objMenuComposition = FillEntity(entryLine2Item1, entryLine2Price1,
                                            entryLine2Header.Text, 2, 1, true, entryLine2Items,
                                            checkButtonGroupable2.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine2Item2, entryLine2Price2,
                                            entryLine2Header.Text, 2, 2, false, entryLine2Items,
                                            checkButtonGroupable2.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine2Item3, entryLine2Price3,
                                            entryLine2Header.Text, 2, 3, false, entryLine2Items,
                                            checkButtonGroupable2.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine2Item4, entryLine2Price4,
                                            entryLine2Header.Text, 2, 4, false, entryLine2Items,
                                            checkButtonGroupable2.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine2Item5, entryLine2Price5,
                                            entryLine2Header.Text, 2, 5, false, entryLine2Items,
                                            checkButtonGroupable2.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine2Item6, entryLine2Price6,
                                            entryLine2Header.Text, 2, 6, false, entryLine2Items,
                                            checkButtonGroupable2.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine2Item7, entryLine2Price7,
                                            entryLine2Header.Text, 2, 7, false, entryLine2Items,
                                            checkButtonGroupable2.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine2Item8, entryLine2Price8,
                                            entryLine2Header.Text, 2, 8, false, entryLine2Items,
                                            checkButtonGroupable2.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine2Item9, entryLine2Price9,
                                            entryLine2Header.Text, 2, 9, false, entryLine2Items,
                                            checkButtonGroupable2.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);

            /*LINE 3*/
            objMenuComposition = FillEntity(entryLine3Item1, entryLine3Price1,
                                            entryLine3Header.Text, 3, 1, true, entryLine3Items,
                                            checkButtonGroupable3.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine3Item2, entryLine3Price2,
                                            entryLine3Header.Text, 3, 2, false, entryLine3Items,
                                            checkButtonGroupable3.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine3Item3, entryLine3Price3,
                                            entryLine3Header.Text, 3, 3, false, entryLine3Items,
                                            checkButtonGroupable3.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine3Item4, entryLine3Price4,
                                            entryLine3Header.Text, 3, 4, false, entryLine3Items,
                                            checkButtonGroupable3.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine3Item5, entryLine3Price5,
                                            entryLine3Header.Text, 3, 5, false, entryLine3Items,
                                            checkButtonGroupable3.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine3Item6, entryLine3Price6,
                                            entryLine3Header.Text, 3, 6, false, entryLine3Items,
                                            checkButtonGroupable3.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine3Item7, entryLine3Price7,
                                            entryLine3Header.Text, 3, 7, false, entryLine3Items,
                                            checkButtonGroupable3.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine3Item8, entryLine3Price8,
                                            entryLine3Header.Text, 3, 8, false, entryLine3Items,
                                            checkButtonGroupable3.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine3Item9, entryLine3Price9,
                                            entryLine3Header.Text, 3, 9, false, entryLine3Items,
                                            checkButtonGroupable3.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);

            /*LINE 4*/
            objMenuComposition = FillEntity(entryLine4Item1, entryLine4Price1,
                                            entryLine4Header.Text, 4, 1, true, entryLine4Items,
                                            checkButtonGroupable4.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine4Item2, entryLine4Price2,
                                            entryLine4Header.Text, 4, 2, false, entryLine4Items,
                                            checkButtonGroupable4.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine4Item3, entryLine4Price3,
                                            entryLine4Header.Text, 4, 3, false, entryLine4Items,
                                            checkButtonGroupable4.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine4Item4, entryLine4Price4,
                                            entryLine4Header.Text, 4, 4, false, entryLine4Items,
                                            checkButtonGroupable4.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine4Item5, entryLine4Price5,
                                            entryLine4Header.Text, 4, 5, false, entryLine4Items,
                                            checkButtonGroupable4.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine4Item6, entryLine4Price6,
                                            entryLine4Header.Text, 4, 6, false, entryLine4Items,
                                            checkButtonGroupable4.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine4Item7, entryLine4Price7,
                                            entryLine4Header.Text, 4, 7, false, entryLine4Items,
                                            checkButtonGroupable4.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine4Item8, entryLine4Price8,
                                            entryLine4Header.Text, 4, 8, false, entryLine4Items,
                                            checkButtonGroupable4.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine4Item9, entryLine4Price9,
                                            entryLine4Header.Text, 4, 9, false, entryLine4Items,
                                            checkButtonGroupable4.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);

            /*LINE 5*/
            objMenuComposition = FillEntity(entryLine5Item1, entryLine5Price1,
                                            entryLine5Header.Text, 5, 1, true, entryLine5Items,
                                            checkButtonGroupable5.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine5Item2, entryLine5Price2,
                                            entryLine5Header.Text, 5, 2, false, entryLine5Items,
                                            checkButtonGroupable5.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine5Item3, entryLine5Price3,
                                            entryLine5Header.Text, 5, 3, false, entryLine5Items,
                                            checkButtonGroupable5.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine5Item4, entryLine5Price4,
                                            entryLine5Header.Text, 5, 4, false, entryLine5Items,
                                            checkButtonGroupable5.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine5Item5, entryLine5Price5,
                                            entryLine5Header.Text, 5, 5, false, entryLine5Items,
                                            checkButtonGroupable5.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine5Item6, entryLine5Price6,
                                            entryLine5Header.Text, 5, 6, false, entryLine5Items,
                                            checkButtonGroupable5.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine5Item7, entryLine5Price7,
                                            entryLine5Header.Text, 5, 7, false, entryLine5Items,
                                            checkButtonGroupable5.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine5Item8, entryLine5Price8,
                                            entryLine5Header.Text, 5, 8, false, entryLine5Items,
                                            checkButtonGroupable5.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine5Item9, entryLine5Price9,
                                            entryLine5Header.Text, 5, 9, false, entryLine5Items,
                                            checkButtonGroupable5.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);

            /*LINE 6*/
            objMenuComposition = FillEntity(entryLine6Item1, entryLine6Price1,
                                            entryLine6Header.Text, 6, 1, true, entryLine6Items,
                                            checkButtonGroupable6.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine6Item2, entryLine6Price2,
                                            entryLine6Header.Text, 6, 2, false, entryLine6Items,
                                            checkButtonGroupable6.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine6Item3, entryLine6Price3,
                                            entryLine6Header.Text, 6, 3, false, entryLine6Items,
                                            checkButtonGroupable6.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine6Item4, entryLine6Price4,
                                            entryLine6Header.Text, 6, 4, false, entryLine6Items,
                                            checkButtonGroupable6.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine6Item5, entryLine6Price5,
                                            entryLine6Header.Text, 6, 5, false, entryLine6Items,
                                            checkButtonGroupable6.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine6Item6, entryLine6Price6,
                                            entryLine6Header.Text, 6, 6, false, entryLine6Items,
                                            checkButtonGroupable6.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine6Item7, entryLine6Price7,
                                            entryLine6Header.Text, 6, 7, false, entryLine6Items,
                                            checkButtonGroupable6.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine6Item8, entryLine6Price8,
                                            entryLine6Header.Text, 6, 8, false, entryLine6Items,
                                            checkButtonGroupable6.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine6Item9, entryLine6Price9,
                                            entryLine6Header.Text, 6, 9, false, entryLine6Items,
                                            checkButtonGroupable6.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);

            /*LINE 7*/
            objMenuComposition = FillEntity(entryLine7Item1, entryLine7Price1,
                                            entryLine7Header.Text, 7, 1, true, entryLine7Items,
                                            checkButtonGroupable7.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine7Item2, entryLine7Price2,
                                            entryLine7Header.Text, 7, 2, false, entryLine7Items,
                                            checkButtonGroupable7.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine7Item3, entryLine7Price3,
                                            entryLine7Header.Text, 7, 3, false, entryLine7Items,
                                            checkButtonGroupable7.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine7Item4, entryLine7Price4,
                                            entryLine7Header.Text, 7, 4, false, entryLine7Items,
                                            checkButtonGroupable7.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine7Item5, entryLine7Price5,
                                            entryLine7Header.Text, 7, 5, false, entryLine7Items,
                                            checkButtonGroupable7.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine7Item6, entryLine7Price6,
                                            entryLine7Header.Text, 7, 6, false, entryLine7Items,
                                            checkButtonGroupable7.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine7Item7, entryLine7Price7,
                                            entryLine7Header.Text, 7, 7, false, entryLine7Items,
                                            checkButtonGroupable7.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine7Item8, entryLine7Price8,
                                            entryLine7Header.Text, 7, 8, false, entryLine7Items,
                                            checkButtonGroupable7.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine7Item9, entryLine7Price9,
                                            entryLine7Header.Text, 7, 9, false, entryLine7Items,
                                            checkButtonGroupable7.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);

            /*LINE 8*/
            objMenuComposition = FillEntity(entryLine8Item1, entryLine8Price1,
                                            entryLine8Header.Text, 8, 1, true, entryLine8Items,
                                            checkButtonGroupable8.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine8Item2, entryLine8Price2,
                                            entryLine8Header.Text, 8, 2, false, entryLine8Items,
                                            checkButtonGroupable8.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine8Item3, entryLine8Price3,
                                            entryLine8Header.Text, 8, 3, false, entryLine8Items,
                                            checkButtonGroupable8.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine8Item4, entryLine8Price4,
                                            entryLine8Header.Text, 8, 4, false, entryLine8Items,
                                            checkButtonGroupable8.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine8Item5, entryLine8Price5,
                                            entryLine8Header.Text, 8, 5, false, entryLine8Items,
                                            checkButtonGroupable8.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine8Item6, entryLine8Price6,
                                            entryLine8Header.Text, 8, 6, false, entryLine8Items,
                                            checkButtonGroupable8.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine8Item7, entryLine8Price7,
                                            entryLine8Header.Text, 8, 7, false, entryLine8Items,
                                            checkButtonGroupable8.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine8Item8, entryLine8Price8,
                                            entryLine8Header.Text, 8, 8, false, entryLine8Items,
                                            checkButtonGroupable8.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);
            objMenuComposition = FillEntity(entryLine8Item9, entryLine8Price9,
                                            entryLine8Header.Text, 8, 9, false, entryLine8Items,
                                            checkButtonGroupable8.Active);
            if (objMenuComposition != null) ListMenuCompositionBE.Add(objMenuComposition);

        }

        /// <summary>
        /// Builds one MenuCompositionBE from a slot, or returns null when the item entry is empty.
        /// The item text is read as "[id] description": "[A12] Soup" gives id "A12" and description
        /// "Soup". The price is 0 for the marker text or an empty entry; otherwise the parsed value
        /// goes through GlobalActualCurrency.FromTargetToBaseCurrency.
        /// </summary>
        private MenuCompositionBE FillEntity(Gtk.Entry entryItem, Gtk.Entry entryPrice,
            string lineHeader, int lineLevel, int linePosition, bool itemRequired,
            Gtk.Entry entryLineItems, bool isGroupable)
        {
            MenuCompositionBE objMenuComposition = null;

            // An empty item entry marks an unused slot, and the null result tells GetList to skip
            // it.
            if (!String.IsNullOrEmpty(entryItem.Text))
            {
                objMenuComposition = new MenuCompositionBE();
                objMenuComposition.MenuId = this.MenuId;
                // The menu image is looked up by MenuId through GetImageItem once for every filled
                // slot.
                objMenuComposition.MenuImage = GetImageItem(this.MenuId);
                objMenuComposition.LineHeader = lineHeader;
                objMenuComposition.LineLevel = lineLevel;
                objMenuComposition.LinePosition = linePosition;
                objMenuComposition.IsGroupable = isGroupable;
                // Text without a ']' splits into a single part, so index 1 throws here.
                objMenuComposition.ItemDescription = entryItem.Text.Split(']')[1].ToString().Trim();
                // The marker text written by EntryPriceEvent stores price 0 with IsFamiNZeroPrice
                // set, which tells it apart from a plain zero price.
                if (entryPrice.Text == Language.Translate(15059))
                {
                    objMenuComposition.ItemPrice = 0;
                    objMenuComposition.IsFamiNZeroPrice = true;
                }
                else
                {
                    // An empty price becomes 0 without conversion; any other text is parsed with
                    // StringToDecimal and converted before it is stored.
                    objMenuComposition.ItemPrice =
                           String.IsNullOrEmpty(entryPrice.Text) ? 0 :
                           GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(
                           StringUtils.StringToDecimal(entryPrice.Text));
                    objMenuComposition.IsFamiNZeroPrice = false;
                }
                objMenuComposition.ItemRequired = itemRequired;
                // The id is everything before the first ']', with '[' removed.
                objMenuComposition.ItemId = entryItem.Text.Split(']')[0].ToString().Replace("[", "");
                // The item image is looked up with the id as typed, before the FAMI_ rewrites
                // below change it.
                objMenuComposition.ItemImage = GetImageItem(objMenuComposition.ItemId);
                // An empty count entry means 1; non-numeric text makes Convert.ToInt32 throw.
                objMenuComposition.LineItems = String.IsNullOrEmpty(entryLineItems.Text) ? 1 :
                                               Convert.ToInt32(entryLineItems.Text);

                // FAMI_N takes the stored price, formatted with no decimals, as its suffix.
                if (objMenuComposition.ItemId.Equals("FAMI_N"))
                {
                    objMenuComposition.ItemId = "FAMI_" + objMenuComposition.ItemPrice.ToString("0");
                }

                if (objMenuComposition.ItemId.Contains("FAMI_")
                    && !objMenuComposition.ItemId.StartsWith("("))
                {
                    objMenuComposition.ItemId = string.Format("({0},{1})", lineLevel, linePosition) +
                                                "FAMI_" + objMenuComposition.ItemPrice.ToString("0");
                }


            }

            // null for an empty slot, otherwise the filled entity.
            return objMenuComposition;
        }


        /// <summary>
        /// Closes the window without saving; nothing read from the form is written.
        /// </summary>
        protected void OnButtonCancelClicked(XDctrButtonWT button)
        {
            this.Destroy();
        }

        /// <summary>
        /// Saves the form. GetList must run first to fill ListMenuCompositionBE. All stored rows of
        /// this menu are then deleted and the list is inserted anew. On success a message is shown
        /// and the window closes; on any exception the message is logged and the window stays open.
        /// </summary>
        protected void OnButtonOkClicked(XDctrButtonWT button)
        {
            try
            {
                var provider = new RalnoRa.Business.MenuCompositionBO();
                GetList();

                // Deletion comes before the inserts, so rows for slots emptied in the form are not
                // kept.
                provider.DeleteAll(this.MenuId);

                var oldNr = 0;
                var newNr = 0;
                for (int i = 0; i < ListMenuCompositionBE.Count; i++)
                {
                    if (oldNr != ListMenuCompositionBE[i].LineLevel)
                    {
                        // oldNr keeps the original value, read before the row is overwritten, so
                        // later rows are compared against original line numbers.
                        oldNr = ListMenuCompositionBE[i].LineLevel;
                        newNr++;
                        ListMenuCompositionBE[i].LineLevel = newNr;
                    }
                    else
                    {
                        // Rows from the same original line share the current number.
                        ListMenuCompositionBE[i].LineLevel = newNr;
                    }
                }

                // Rows are inserted one at a time after renumbering.
                foreach (var item in ListMenuCompositionBE)
                {
                    provider.DbInsert(item);
                }

                // The global list is reloaded so that code reading
                // GlobalVars.GlobalListMenuComposition sees the rows just written.
                GlobalVars.GlobalListMenuComposition = provider.SelectAll(""); 
            }
            catch (Exception ex)
            {
				// Only the message is logged and the user sees no error; the return skips the
				// success message and keeps the window open.
				Log.Write(ex.Message);
				return;
            }

            // Reached only when every step above succeeded.
            MessageDG.ShowSuccess(parent, Language.Translate(4194), Language.Translate(10473));
            this.Destroy();
        }

        /// <summary>
        /// Returns the Image of the item with this key, or an empty string when ItemProvider.Get
        /// returns null.
        /// </summary>
        private string GetImageItem(string itemKeyId)
        {
            var image = string.Empty;
            // A new ItemProvider is created for each lookup.
            var entity = new RalnoRa.Data.ItemProvider().Get(itemKeyId);
            if (entity != null) image = entity.Image;

            return image;
        }

    }
}
