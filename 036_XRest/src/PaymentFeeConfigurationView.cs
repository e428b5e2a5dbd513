/*
 * A dialog for editing a fee made of a flat amount, a ratio with minimum and maximum amounts, and
 * a currency, for a product entered by SKU. Widgets are laid out with the bindable builder and
 * bound by property name to PaymentFeeConfigurationViewModel. The constructor sets DataContext,
 * closes with an Ok response when the view model raises OnSaved, builds the widgets, then raises
 * change notifications for all properties. The SKU row is built by hand into a native container
 * slot reserved at the top of the generated box.
 */
using RalnoRa.Utils;
using Gtk;
using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using XRest.UI_Widget.Bindable.Builder;
using XRest.UI_Widget.Bindable.Builder.Containers;
using XRest.UI_Widget.Bindable.Builder.Window;
using XRest.UI_Widget.Bindable.Types;
using XRest.UI_Widget.Bindable.WidgetSettings;
using XRest.ViewModel;

namespace XRest
{
    internal class PaymentFeeConfigurationView :
        XDBindableWindow<PaymentFeeConfigurationViewModel>
    {
        /// <summary>
        /// Placed in the builder chain through NativeWidgetSettings, which fixes its position above
        /// the description row. CreateProductSkuControls fills it afterwards.
        /// </summary>
        private readonly BinContainer _nativeFields = new();

        internal PaymentFeeConfigurationView(PaymentFeeConfigurationViewModel viewModel)
        {
            DataContext = viewModel;
            
            // Responds Ok before Close so a caller running the dialog sees a save as Ok, while
            // Exit produces some other response.
            viewModel.OnSaved += (_, _) =>
            {
                Respond(ResponseType.Ok);
                Close();
            };
            
            Build();
            
            // Called after Build so the bound widgets already exist when the initial values are
            // announced.
            DataContext.RaiseAllPropertyChanged();
        }

        private void Build()
        {
            const int labelWidth = 140;
            
            // Frame of 380x450 scaled pixels, with Exit and a primary Save button bound to
            // SaveCommand.
            IMainBuilder window = 
                XDWindowBuilder<PaymentFeeConfigurationViewModel>.Create(this)
                    .Dialog()
                    .Properties(new WindowProperties
                    {
                        Width = 380,
                        Height = 450,
                        WidgetSizing = SizeUnits.ScaledPixels
                    })
                    .Buttons()
                    .Exit()
                    .Primary(new ButtonSettings(ButtonType.Save, nameof(DataContext.SaveCommand), 20))
                    .GenerateButtons();

            // Builds the content and discards the result, since only its side effect is needed.
            // Labels are 140 wide and do not stretch, so the value widgets line up. RuleSettings
            // separators split description and flat amount, ratio limits, and currency. The combo
            // lists CurrencyList, binds CurrencySelected and shows each item's Description. The
            // last label is centered, fills the remaining space and shows ExampleText.
            _ = window
                .Content(new BoxSettings(ContentOrientation.Vertical)
                {
                    UseAvailableSpace = true
                })
                .Box(new BoxSettings(ContentOrientation.Vertical))
                .Widget(new NativeWidgetSettings(_nativeFields))
                .WidgetPair(
                    new LabelSettings(44376)
                    {
                        Width = labelWidth, 
                        UseAvailableSpace = false
                    },
                    new LabelSettings(string.Empty)
                    {
                        UseAvailableSpace = true,
                        ExtraBindings = 
                        [
                            new BindableProperty(propertyName: nameof(Label.Text), 
                                nameof(DataContext.ProductDescription))
                        ]
                    })
                .WidgetPair(
                    new LabelSettings(47184)
                    {
                        Width = labelWidth, 
                        UseAvailableSpace = false
                    },
                    new EntrySettings(nameof(DataContext.FeeFlatAmount), EntryXD.FormatType.Decimal))
                
                .Widget(new RuleSettings())

                .WidgetPair(
                    new LabelSettings(32571)
                    {
                        Width = labelWidth, 
                        UseAvailableSpace = false
                    }, new EntrySettings(nameof(DataContext.FeeRatio), EntryXD.FormatType.Decimal))
                
                .WidgetPair(
                    new LabelSettings(34930)
                    {
                        Width = labelWidth, 
                        UseAvailableSpace = false
                    },
                    new EntrySettings(nameof(DataContext.FeeRatioMinimumAmount), EntryXD.FormatType.Decimal))
                
                .WidgetPair(
                    new LabelSettings(34929)
                    {
                        Width = labelWidth, 
                        UseAvailableSpace = false
                    },
                    new EntrySettings(nameof(DataContext.FeeRatioMaximumAmount), EntryXD.FormatType.Decimal))
                
                .Widget(new RuleSettings())

                .WidgetPair(
                    new LabelSettings(32595)
                    {
                        Width = labelWidth
                    },
                    new ComboBoxSettings(
                        nameof(DataContext.CurrencyList),
                        nameof(DataContext.CurrencySelected),
                        nameof(RalnoRa.Entities.DocumentCurrencyBE.Description)))
                .Widget(new RuleSettings())
                .Widget(new LabelSettings(string.Empty)
                {
                    HorizontalAlignment = UI_Widget.Bindable.HorizontalAlignment.Center,
                    VerticalAlignment = UI_Widget.Bindable.VerticalAlignment.Middle,
                    UseAvailableSpace = true,
                
                    ExtraBindings = 
                    [
                        new BindableProperty(propertyName: nameof(Label.Text), 
                            nameof(DataContext.ExampleText))
                    ],
                    
                    FontSize = SkinUtilsUI.Font.FontSize.H4
                })
                .GenerateBox();
            
            // Fills the _nativeFields slot already placed in the layout above.
            CreateProductSkuControls();
        }

        private void CreateProductSkuControls()
        {
            const int labelWidth = 140;
            
            HBox productEdit = new HBox();
            
            productEdit.PackStart(CreateWidget(new LabelSettings(44375)
            {
                Width = labelWidth
            }), false, false, 0);

            // The entry is bound to ProductSku, and its FocusOutEvent is bound by name to
            // ProductSkuFocusOut.
            Widget productControl = 
                CreateWidget(new EntrySettings(nameof(DataContext.ProductSku))
                {
                    ExtraBindings =
                    [
                        new BindableEvent(propertyName: "FocusOutEvent", nameof(DataContext.ProductSkuFocusOut))
                    ]
                });

            // Key release goes straight to the view model handler rather than through a binding.
            productControl.KeyReleaseEvent += DataContext.OnProductSkuReleaseEvent;
            
            productEdit.PackStart(productControl, true, true, 5);
            
            // The search button is bound to SearchProducts and keeps its natural width next to the
            // expanding SKU entry.
            productEdit.PackStart(CreateWidget(new ButtonSettings(ButtonType.Search, nameof(DataContext.SearchProducts))), false, false, 5);
            
            _nativeFields.Add(productEdit);
        }
    }
}
