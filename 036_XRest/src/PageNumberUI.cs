/*
 * A dialog that asks for a page number and, on OK, checks it against existing pages, non-positive
 * values and the reserved 1000–1100 range. When it passes, it copies the current button matrix
 * into a new page through the shared ItemsSelectionWT instance. The OK button starts disabled and
 * is enabled by typing into the entry. A Yes/No question then decides whether the copied page is
 * saved, or removed with the initial page reloaded.
 */
using System;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class PageNumberUI : CommonFormUI
    {
        public int PageNumber { get; set; }
        private EntryXD entryNumber;

        public PageNumberUI(string title, Window parent) : base(parent, 350, 200, title, title)
        {
            Initialize(FormType.OkCancelForm, true);
            Build(parent);
            // OK stays disabled until OnEntryNumberChanged sees text, so the dialog cannot be
            // confirmed before anything is typed.
            FormButtonOK.Sensitive = false;

            ShowAll();
        }

        protected void Build(Window parent)
        {
            entryNumber = GetNewEntryInt(0, false, -1, true);
            entryNumber.HeightRequest = ViewUtils.scaleHeight(45);
            entryNumber.FontSize = 20;
            // Only TextInserted is subscribed, so button sensitivity is re-evaluated when
            // characters are added.
            entryNumber.TextInserted += OnEntryNumberChanged;
            
            Content.PackStart(entryNumber, true, true, 10);
            ShowAll();
        }

        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            string invalidMessage = string.Empty;
            var val = 0;
            
            // A failed parse leaves val at 0, so "abc", "" and "0" all take the invalid branch. A
            // value like "-5" parses and goes on to the PageNumber <= 0 check.
            int.TryParse(entryNumber.Text.Trim(), out val);
            
            if (val == 0)
            {
                entryNumber.Text = string.Empty;
                entryNumber.HasFocus = true;
                invalidMessage = Language.Translate(2402);
            }
            else
            {
                PageNumber = Convert.ToInt32(entryNumber.Text.Trim());

                // A number already in ListOfPages is refused with an info message, and the dialog
                // still closes at the end of this branch.
                if (ItemsSelectionWT.ListOfPages.Contains(PageNumber))
                {
                    MessageDG.ShowInfo(ItemsSelectionWT.GetInstance().mainWindow, Constant.ApplicationName, Language.Translate(2201));
                }
                else if (PageNumber <= 0)
                {
                    MessageDG.ShowInfo(ItemsSelectionWT.GetInstance().mainWindow, Constant.ApplicationName, Language.Translate(2213));
                }
                else if (PageNumber >= 1000 && PageNumber <= 1100)
                {
                    // The inclusive range 1000–1100 is refused, and its bounds are formatted into
                    // the translated text. For example, 1050 is rejected while 1101 continues.
                    string label = string.Format(Language.Translate(2202), 1000, 1100);
                    MessageDG.ShowInfo(ItemsSelectionWT.GetInstance().mainWindow, Constant.ApplicationName, label);
                }
                else if (PageBO.GetInstance().DuplicatePage(PageNumber, ItemsSelectionWT.GetInstance().matrixButtons))
                {
                    // After a successful copy, events are re-attached and the new page is shown
                    // before asking. Yes saves it, and No removes it and returns to
                    // GlobalInitialPageNumber.
                    ItemsSelectionWT.GetInstance().AddAllEvents();
                    ItemsSelectionWT.GetInstance().LoadPage(PageNumber, "");

                    MessageDG.MessageResponse response =
                        MessageDG.ShowQuestionYesNo(ItemsSelectionWT.GetInstance().mainWindow, Language.Translate(2074), Language.Translate(2116));

                    if (response == MessageDG.MessageResponse.Yes)
                    {
                        ItemsSelectionWT.GetInstance().SavePageDirectly(PageNumber);
                    }
                    else
                    {
                        ItemsSelectionWT.GetInstance().RemovePage(PageNumber);
                        ItemsSelectionWT.GetInstance().LoadPage(GlobalVars.GlobalInitialPageNumber, "");
                        ItemsSelectionWT.GetInstance().CloseButtonConfig();
                    }
                }
                else
                {
                    // When copying fails and the page still loads, the parameterless RemovePage is
                    // called before the error is shown.
                    if (ItemsSelectionWT.GetInstance().LoadPage(PageNumber, ""))
                    {
                        ItemsSelectionWT.GetInstance().RemovePage();
                    }

                    MessageDG.ShowError(ItemsSelectionWT.GetInstance().mainWindow, Constant.ApplicationName, Language.Translate(2062));
                }

                // Every path through the valid-number branch destroys the dialog, whichever
                // message was shown. The zero path keeps it open for another try.
                Destroy();
            }
            
            // Only the zero path sets invalidMessage, so this error appears only when no usable
            // number was entered.
            if (!string.IsNullOrEmpty(invalidMessage))
            {
                MessageDG.ShowError(Language.Translate(2400), invalidMessage);
            }
        }

        protected void OnEntryNumberChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(entryNumber.Text))
            {
                FormButtonOK.Sensitive = false;
            }
            else
            {
                FormButtonOK.Sensitive = true;
            }
        }
    }
}
