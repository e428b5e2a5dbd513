/*
 * A dialog for editing one email configuration usage: the function it serves, the server
 * configuration it uses, its recipient list and its message layout. The usage constructor copies
 * the passed object's values into dependency properties, which the XAML binds to. The button
 * handlers change those properties, and the save handler writes them back into ConfigurationUsage.
 * It then asks the CanSave callback to validate before closing with a dialog result, so callers
 * read ConfigurationUsage only after a true result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.HtmlEngine;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Views;

public partial class EmailServerConfigView
{
    /// <summary>
    /// The default values given to PropertyMetadata here are single objects. They are shared by
    /// every instance of this view until a property is assigned a new value.
    /// </summary>
    public static readonly DependencyProperty EmailConfigurationsProperty = DependencyProperty.Register(nameof(EmailConfigurations), typeof(List<EmailConfiguration>), typeof(EmailServerConfigView), new PropertyMetadata(new List<EmailConfiguration>()));
    public static readonly DependencyProperty EntityTypeProperty = DependencyProperty.Register(nameof(EntityType), typeof(EmailEntityType), typeof(EmailServerConfigView), new PropertyMetadata(EmailEntityType.Entity));
    public static readonly DependencyProperty EntityIdProperty = DependencyProperty.Register(nameof(EntityId), typeof(string), typeof(EmailServerConfigView), new PropertyMetadata(""));
    public static readonly DependencyProperty EmailFunctionsProperty = DependencyProperty.Register(nameof(EmailFunctions), typeof(Dictionary<int, string>), typeof(EmailServerConfigView), new PropertyMetadata(new Dictionary<int, string>()));
    public static readonly DependencyProperty RecipientsProperty = DependencyProperty.Register(nameof(Recipients), typeof(ObservableCollection<string>), typeof(EmailServerConfigView), new PropertyMetadata(new ObservableCollection<string>()));
    public static readonly DependencyProperty SelectedFunctionProperty = DependencyProperty.Register(nameof(SelectedFunction), typeof(int), typeof(EmailServerConfigView), new PropertyMetadata(0));
    public static readonly DependencyProperty SelectedEmailConfigurationProperty = DependencyProperty.Register(nameof(SelectedEmailConfiguration), typeof(Guid), typeof(EmailServerConfigView), new PropertyMetadata(Guid.Empty));
    public static readonly DependencyProperty LayoutProperty = DependencyProperty.Register(nameof(Layout), typeof(EngineLayout), typeof(EmailServerConfigView), new PropertyMetadata(new EngineLayout()));
    public static readonly DependencyProperty IsNewProperty = DependencyProperty.Register(nameof(IsNew), typeof(bool), typeof(EmailServerConfigView));

    public EmailEntityType EntityType
    {
        get => (EmailEntityType)GetValue(EntityTypeProperty);
        set => SetValue(EntityTypeProperty, value);
    }

    public string EntityId
    {
        get => (string)GetValue(EntityIdProperty);
        set => SetValue(EntityIdProperty, value);
    }

    public List<EmailConfiguration> EmailConfigurations
    {
        get => (List<EmailConfiguration>)GetValue(EmailConfigurationsProperty);
        set => SetValue(EmailConfigurationsProperty, value);
    }

    /// <summary>
    /// Has no setter, so this always returns the registered default dictionary, which the
    /// constructor fills.
    /// </summary>
    public Dictionary<int, string> EmailFunctions => (Dictionary<int, string>)GetValue(EmailFunctionsProperty);

    public int SelectedFunction
    {
        get => (int)GetValue(SelectedFunctionProperty);
        set => SetValue(SelectedFunctionProperty, value);
    }

    public Guid SelectedEmailConfiguration
    {
        get => (Guid)GetValue(SelectedEmailConfigurationProperty);
        set => SetValue(SelectedEmailConfigurationProperty, value);
    }

    public ObservableCollection<string> Recipients
    {
        get => (ObservableCollection<string>)GetValue(RecipientsProperty);
        set => SetValue(RecipientsProperty, value);
    }

    public EngineLayout Layout
    {
        get => (EngineLayout)GetValue(LayoutProperty);
        set => SetValue(LayoutProperty, value);
    }

    public EmailConfigurationUsage ConfigurationUsage { get; set; }

    /// <summary>
    /// Receives the edited usage and IsNew and returns the validation outcome. A null delegate or a
    /// null result both make save show an error and keep the dialog open.
    /// </summary>
    public Func<EmailConfigurationUsage, bool, FunctionResponse> CanSave { get; set; }

    public bool IsNew
    {
        get => (bool)GetValue(IsNewProperty);
        set => SetValue(IsNewProperty, value);
    }

    public EmailServerConfigView()
    {
        // Because the dictionary is the shared default, a second view finds the keys already
        // present. The ContainsKey check stops Add from throwing on those duplicate keys.
        foreach (FunctionsMailling func in Enum.GetValues(typeof(FunctionsMailling)))
        {
            if (!EmailFunctions.ContainsKey((int)func))
                EmailFunctions.Add((int)func, func.GetEnumDisplayName());
        }
        InitializeComponent();
    }

    public EmailServerConfigView(EmailConfigurationUsage configurationUsage) : this()
    {
        // The view keeps the object returned by Clone, not the argument, and fills it on save. The
        // values below are still read from the argument.
        ConfigurationUsage = configurationUsage.Clone();
        SelectedFunction = (int)configurationUsage.Function;
        SelectedEmailConfiguration = configurationUsage.EmailConfigurationId;
        // A null recipient list becomes an empty collection, so the add and remove handlers never
        // meet null.
        Recipients = new ObservableCollection<string>(configurationUsage.Recipients ?? new List<string>());
        Layout = configurationUsage.Layout;
    }

    private void OnLayoutEditButtonClick(object sender, RoutedEventArgs e)
    {
        // Wraps the current subject and content in a text layout so the engine's designer can edit
        // them. A null Layout starts the designer with empty strings.
        var l = new Layout { EntityType = typeof(License.LicenceData), ContentType = LayoutProjectType.Sms, LayoutType = LayoutTypes.Layout };
        var layout = new TextLayout { Subject = Layout?.Subject ?? string.Empty };
        layout.SetContentString(Layout?.Content ?? string.Empty);
        l.Content = layout.ToStream();

        // Layout is replaced only when Design returns true. Any other result keeps the previous
        // layout.
        if (Engine.Design(l, null, null, true, out _, false))
            Layout = new EngineLayout(l);
    }

    private void OnAddRecipientButtonClick(object sender, RoutedEventArgs e)
    {
        // Blank or whitespace-only entries are ignored. Duplicates are not checked, so the same
        // address can be added twice.
        if (string.IsNullOrWhiteSpace(CurrentRecipientTextEdit.EditValue?.ToString()))
            return;

        Recipients.Add(CurrentRecipientTextEdit.EditValue.ToString());
        CurrentRecipientTextEdit.EditValue = "";
    }

    private void OnSaveButtonClick(object sender, RoutedEventArgs e)
    {
        // The values are written into ConfigurationUsage before validation. A rejected save
        // therefore still leaves the edited values in that object.
        ConfigurationUsage.Function = (FunctionsMailling)SelectedFunction;
        ConfigurationUsage.EmailConfigurationId = SelectedEmailConfiguration;
        ConfigurationUsage.Recipients = Recipients.ToList();
        ConfigurationUsage.Layout = Layout;

        var result = CanSave?.Invoke(ConfigurationUsage, IsNew);
        if (result == null)
        {
            MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Não foi possivel validar esta configuração, pf contacte o suporte.", "Erro de Validação");
            return;
        }

        if (!result.Success)
        {
            // Errors are joined with "\n-". For example, ["A", "B"] gives "A\n-B", with no dash
            // before the first item.
            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Erro de validação", string.Join("\n-", result.ErrorList));
            return;
        }

        DialogResult = true;
        Close();
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void DeleteRecipient(object sender, RoutedEventArgs e)
    {
        var button = (Button)sender;
        // The clicked button's context is a DevExpress ButtonInfo, whose own DataContext is the
        // recipient string for that row.
        if (button.DataContext is DevExpress.Xpf.Editors.ButtonInfo buttonInfo)
        {
            // Collection Remove deletes only the first matching string, so one copy of a
            // duplicated address remains.
            Recipients.Remove((string)buttonInfo.DataContext);
        }
    }

    private void ButtonInfo_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Delete)
        {
            // With nothing selected, SelectedItem is null. Remove then finds no match and the list
            // stays unchanged.
            Recipients.Remove((string)RecipientsListBox.SelectedItem);
        }
    }
}
