/*
 * Lets the user choose which downloadable packs are enabled. It loads the saved choices, shows a
 * cancellable waiting dialog and fetches the product list on a background worker. When the fetch
 * ends, the dialog is cancelled. Each product then becomes a yes/no item captioned with its
 * description in the current language, or in English, and preset to its saved choice or to true.
 * The confirmed values are written back by product id and saved. A fetch error is logged and
 * reported to the user instead.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using RalnoRa.Data;
using RalnoRa.Entities.UpdatePack;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.UpdatePack
{
    public static class DownloadPackConfiguration
    {
        public static void Execute()
        {
            LanguageDescriptor languageInfo = LanguageSetup.CurrentPackage?.AvailableLanguages.Find(x => x.IniFileLanguageCode == IniFile.Lang);
            ConfigProvider cp = new ConfigProvider();
            DownloadPackConfig packConfig = new DownloadPackConfig();
            cp.Get(packConfig);

            var products = new List<Product>();
            CancellationTokenSource cts = null;

            var bw = new BackgroundWorker();
            bw.DoWork += delegate
            {
                var pc = new XDUpdaterAzureClient();
                // .Result blocks the worker thread, and any failure surfaces as args.Error in the
                // completed handler.
                products = pc.GetAvailableProducts().Result;
            };

            bw.RunWorkerCompleted += (_, args) =>
            {
                // cts is assigned before RunWorkerAsync starts, so it is normally set by the time
                // this handler runs.
                cts?.Cancel();

                if (args.Error is null)
                {
                    if (!products.Any())
                    {
                        return;
                    }

                    // The first two letters of the culture name are used as the key, for example
                    // "pt-PT" gives "pt"; without language info the key is "en".
                    var defaultLanguage = languageInfo?.CultureInfoName.Substring(0, 2) ?? "en";

                    var requestItems = new List<RequestItem<bool>>();
                    var itemDictionary = new Dictionary<string, int>();
                    
                    foreach (var product in products)
                    {
                        // The fallback is never reset, so once one product lacks the language,
                        // every later product also uses "en".
                        if (!product.Descriptions.ContainsKey(defaultLanguage))
                        {
                            defaultLanguage = "en";
                        }

                        RequestItem<bool> item;
                        if (packConfig.ConfiguredPacks.TryGetValue(product.Id, out var value))
                        {
                            item = new RequestItem<bool>(product.Descriptions[defaultLanguage], value);
                        }
                        else
                        {
                            item = new RequestItem<bool>(product.Descriptions[defaultLanguage], true);
                        }

                        requestItems.Add(item);

                        // Captions act as keys, so two products with the same description make Add
                        // throw.
                        itemDictionary.Add(product.Descriptions[defaultLanguage], product.Id);
                    }

                    var message = Language.Translate(46346);
                    if (!MessageDispatcher.RequestData(message, requestItems.ToArray()))
                    {
                        return;
                    }
                    
                    foreach (var item in requestItems)
                    {
                        // Captions map each item back to its product id, which assumes the dialog
                        // leaves captions unchanged.
                        var id = itemDictionary[item.Caption];
                        packConfig.ConfiguredPacks[id] = item.Value;
                    }
                    // Saving happens only after confirmation, and packs not in the fetched list
                    // keep their earlier entries.
                    cp.Save(packConfig);
                }
                else
                {
                    Log.Write(args.Error);
                    MessageDispatcher.Show(Language.Translate(46348));
                }

            };

            // The dialog is shown before the worker starts so that the completed handler can
            // cancel it.
            cts = MessageDispatcher.ShowWaitingDialog(Language.Translate(46347), true);

            bw.RunWorkerAsync();
        }
    }
}
