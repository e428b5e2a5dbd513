/*
 * Holds the saved settings (the widget list, the background colour and the image names) and
 * round-trips them as JSON through Json.NET. Deserialize does not return a new object; it parses a
 * fresh copy and fills the current instance from it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Entities;
using System.Windows.Media;

namespace SOLRENIA
{
  [Serializable]
  public class Config : IConfig
  {
    private Color _backgroundColor;
    private List<KeyValuePair<WidgetType, String>> _widgets;
    private List<string> _imagesNames;

    public List<string> ImagesNames
    {
      get { return _imagesNames; }
      set { _imagesNames = value; }
    }


    public List<System.Collections.Generic.KeyValuePair<WidgetType, string>> Widgets {
      get { return _widgets; }
      set { _widgets = value; }
    }
    public Color BackgroundColor
    {
      get { return _backgroundColor; }
      set { _backgroundColor = value; }
    }

    /// <summary>
    /// Id and SecondaryId both return the same fixed key, whatever the settings contain.
    /// </summary>
    public string Id
    {
      get { return "SOLRENIA_CONFIG"; }
    }

    public string SecondaryId
    {
      get { return "SOLRENIA_CONFIG"; }
    }

    public string Serialize()
    {
      return JsonConvert.SerializeObject(this);
    }

    public bool Deserialize(string objectString)
    {
      // A JSON literal null parses to a null config, which leaves this instance untouched and
      // returns false.
      Config config = JsonConvert.DeserializeObject<Config>(objectString);

      if (config != null)
      {
        Widgets = config.Widgets;
        BackgroundColor = config.BackgroundColor;
        ImagesNames = config.ImagesNames;
        return true;
      }

      return false;
    }
  }
}
