/*
 * Resets the scale named by the button parameter and offers to print the tickets the reset
 * returns. A blank parameter, a name that matches no configured scale, or a scale whose driver id
 * gives no driver each ends with a warning and no reset. After a successful reset that returns at
 * least one ticket, the user is asked yes/no before printing. Any exception from that question or
 * from the printing is logged, not shown.
 */
using System;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Scales;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(LanguageIndex.SCALE_RESET)]
    public class Scale_Reset : XDFunction
    {
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            if (!string.IsNullOrWhiteSpace(buttonParameter))
            {
                // The match ignores case, and FirstOrDefault takes the first scale with that name.
                // With duplicate names only the first is reset, and no match gives null.
                var conf =
                    GenericScaleManager.Scales.FirstOrDefault(
                        x => x.ScaleName.Equals(buttonParameter, StringComparison.InvariantCultureIgnoreCase));

                if (conf != null)
                {
                    // The driver is looked up only to guard the reset: ResetScale receives the
                    // configuration, not this driver.
                    var driver = GenericScaleManager.GetDriverForId(conf.IdDriver);
                    if (driver == null)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.warning, Language.Translate(LanguageIndex.ScaleErroDriverTitle), Language.Translate(LanguageIndex.ScaleErroNoDriver, buttonParameter));
                        return;
                    }

                    var response = new GenericScaleManager().ResetScale(conf);
                    // A failed reset, or one that returns no tickets, ends with no message to the
                    // user.
                    if (response.Success && response.ResponseData != null && response.ResponseData.Count > 0)
                    {
                        try
                        {
                            // The question shows how many tickets came back; a reset returning 3
                            // tickets passes "3" into the translated text.
                            if (MessageDG.ShowQuestionYesNo(functionPanel.mainWindow, Constant.ApplicationName, Language.Translate(LanguageIndex.ScaleTicketsReset, response.ResponseData.Count.ToString())) == MessageDG.MessageResponse.Yes)
                            {
                                XCPrintSystem.PrintFunctionScaleTickets(response.ResponseData);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                        }
                    }

                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.warning, Language.Translate(LanguageIndex.ScaleErroTitle), Language.Translate(LanguageIndex.ScaleErroNotFound,buttonParameter));
                    return;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.warning, Language.Translate(LanguageIndex.ScaleErroTitle), Language.Translate(LanguageIndex.ScaleErroNoSelected));
            }
        }

        public string GetFunctionName()
        {
            return "SCALE_RESET";
        }

        public FunctionProperties GetFunctionProperties()
        {
            return new ScaleFunctionsFunctionProperties();
        }
    }
}
