using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Newtonsoft.Json;
using RalnoRa.Data;

namespace SOLRENIA
{
  /// <summary>
  /// The display-screen designer: a background colour with text and query widgets that are moved, resized and
  /// rotated through ResizeRotateAdorner, kept in the Config it was opened with.
  /// </summary>
  public partial class SOLRENIA_Main : Window
  {
    private Config _config;
    private ContentControl _selected;
    private List<DispatcherTimer> _timers = new List<DispatcherTimer>();

    public SOLRENIA_Main(Config config)
    {
      InitializeComponent();

      _config = config ?? new Config();
      uiCanvas.Background = new SolidColorBrush(_config.BackgroundColor);

      if (_config.Widgets != null)
      {
        foreach (var widget in _config.Widgets)
        {
          if (widget.Key == WidgetType.Text)
            AddWidget(JsonConvert.DeserializeObject<TextWidget>(widget.Value));
          else
            AddWidget(JsonConvert.DeserializeObject<QueryWidget>(widget.Value));
        }
      }

      // The chrome's thumbs lie in the adorner layer, whose events reach the window.
      AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta));
      Closed += (s, e) => _timers.ForEach(t => t.Stop());
    }

    private void AddWidget(object widget)
    {
      var item = new ContentControl
      {
        Tag = widget,
        Content = new TextBlock(),
        Width = 200,
        Height = 50,
        RenderTransformOrigin = new Point(0.5, 0.5),
        RenderTransform = new RotateTransform()
      };
      Canvas.SetLeft(item, 10);
      Canvas.SetTop(item, 10);
      item.MouseLeftButtonDown += Item_MouseLeftButtonDown;
      uiCanvas.Children.Add(item);
      ShowWidget(item);

      var queryWidget = widget as QueryWidget;
      if (queryWidget != null)
      {
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(queryWidget.RefreshTime) };
        timer.Tick += (s, e) =>
        {
          timer.Interval = TimeSpan.FromSeconds(queryWidget.RefreshTime);
          ShowWidget(item);
        };
        timer.Start();
        _timers.Add(timer);
      }
    }

    private void ShowWidget(ContentControl item)
    {
      var text = (TextBlock)item.Content;
      var textWidget = item.Tag as TextWidget;

      if (textWidget != null)
      {
        text.Text = textWidget.Text;
        text.Foreground = new SolidColorBrush(textWidget.Color);
        text.FontFamily = textWidget.Font;
        return;
      }

      var queryWidget = (QueryWidget)item.Tag;
      text.Foreground = new SolidColorBrush(queryWidget.Color);
      text.FontFamily = queryWidget.Font;
      try
      {
        text.Text = Convert.ToString(Db.CurrentDatabase.ExecuteScalarCommand(queryWidget.Query));
      }
      catch (Exception ex)
      {
        text.Text = ex.Message;
      }
    }

    private void Select(ContentControl item)
    {
      if (_selected != null)
      {
        var layer = AdornerLayer.GetAdornerLayer(_selected);
        foreach (var adorner in layer.GetAdorners(_selected) ?? new Adorner[0])
          layer.Remove(adorner);
      }

      _selected = item;
      if (item != null)
        AdornerLayer.GetAdornerLayer(item).Add(new ResizeRotateAdorner(item));
    }

    private void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      var item = (ContentControl)sender;
      Select(item);
      e.Handled = true;

      if (e.ClickCount == 2)
      {
        // The dialogs change the widget in place.
        if (item.Tag is TextWidget)
          new InsertTextDialog((TextWidget)item.Tag) { Owner = this }.ShowDialog();
        else
          new InsertQueryDialog((QueryWidget)item.Tag) { Owner = this }.ShowDialog();
        ShowWidget(item);
      }
    }

    private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      Select(null);
    }

    private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
    {
      var thumb = (Thumb)e.OriginalSource;
      var item = thumb.DataContext as ContentControl;
      if (item == null)
        return;

      var rotation = (RotateTransform)item.RenderTransform;
      switch (thumb.Tag as string)
      {
        case "Move":
          // The thumb turns with the widget, so its change is turned back to the canvas.
          Point delta = new RotateTransform(rotation.Angle).Transform(new Point(e.HorizontalChange, e.VerticalChange));
          Canvas.SetLeft(item, Canvas.GetLeft(item) + delta.X);
          Canvas.SetTop(item, Canvas.GetTop(item) + delta.Y);
          break;
        case "Resize":
          item.Width = Math.Max(10, item.Width + e.HorizontalChange);
          item.Height = Math.Max(10, item.Height + e.VerticalChange);
          break;
        case "Rotate":
          Point centre = new Point(Canvas.GetLeft(item) + item.Width / 2, Canvas.GetTop(item) + item.Height / 2);
          Point mouse = Mouse.GetPosition(uiCanvas);
          rotation.Angle = Math.Atan2(mouse.Y - centre.Y, mouse.X - centre.X) * 180 / Math.PI + 90;
          break;
      }
    }

    private void BackgroundColor_Click(object sender, RoutedEventArgs e)
    {
      var dialog = new ColorChooserDialog { Owner = this };
      if (dialog.ShowDialog() == true)
      {
        _config.BackgroundColor = dialog.Color;
        uiCanvas.Background = new SolidColorBrush(dialog.Color);
      }
    }

    private void InsertText_Click(object sender, RoutedEventArgs e)
    {
      var dialog = new InsertTextDialog { Owner = this };
      if (dialog.ShowDialog() == true)
        AddWidget(dialog.Widget);
    }

    private void InsertQuery_Click(object sender, RoutedEventArgs e)
    {
      var dialog = new InsertQueryDialog { Owner = this };
      if (dialog.ShowDialog() == true)
        AddWidget(dialog.Widget);
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
      _config.Widgets = new List<KeyValuePair<WidgetType, string>>();
      foreach (ContentControl item in uiCanvas.Children)
      {
        WidgetType type = item.Tag is TextWidget ? WidgetType.Text : WidgetType.Query;
        _config.Widgets.Add(new KeyValuePair<WidgetType, string>(type, JsonConvert.SerializeObject(item.Tag)));
      }

      if (!new ConfigProvider().InsertUpdate(_config))
        MessageBox.Show("Não foi possível gravar a configuração", "Aviso");
    }
  }
}
