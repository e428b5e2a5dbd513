using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// The customer remark templates (three slots) and their variables: kept as configuration
    /// records; a template's text with its variables filled at the moment it is used. A variable
    /// "[?question]" is left for the screen, which asks the user (XRest.Util.StringParameters).
    /// </summary>
    public class EntityObsTemplateManager
    {
        public const int Slots = 3;

        private readonly DbUniversal _currentDb;

        public EntityObsTemplateManager()
            : this(Db.CurrentDatabase)
        {
        }

        public EntityObsTemplateManager(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>The variables a template can use, with what each becomes.</summary>
        public Dictionary<string, string> VarsDictionary { get; } = new Dictionary<string, string>
        {
            { "[DATE]", "Date (yyyy-MM-dd)" },
            { "[TIME]", "Time (HH:mm)" },
            { "[DATETIME]", "Date and time" },
            { "[USER]", "Name of the user logged in" },
            { "[USERID]", "Number of the user logged in" },
            { "[TERMINAL]", "Terminal number" },
            { "[SESSIONDATE]", "Date of the working session" },
            { "[?question]", "Asks the user (the text after ? is the question)" }
        };

        /// <summary>The three slots' templates; a slot never saved is null.</summary>
        public EntityObsTemplate[] GetAll()
        {
            var templates = new EntityObsTemplate[Slots];
            var config = new ConfigProvider(_currentDb);
            for (int slot = 1; slot <= Slots; slot++)
            {
                var template = new EntityObsTemplate { Number = slot };
                if (config.Get(template))
                    templates[slot - 1] = template;
            }
            return templates;
        }

        /// <summary>Keeps the templates in slots 1, 2 and 3 (a null one is left as it is).</summary>
        public void SaveAll(EntityObsTemplate template1, EntityObsTemplate template2, EntityObsTemplate template3)
        {
            var config = new ConfigProvider(_currentDb);
            EntityObsTemplate[] templates = { template1, template2, template3 };
            for (int i = 0; i < templates.Length; i++)
            {
                if (templates[i] == null)
                    continue;
                templates[i].Number = i + 1;
                config.Save(templates[i]);
            }
        }

        /// <summary>
        /// The template's text with its variables filled (case-insensitive); "[?...]" questions are
        /// left in place.
        /// </summary>
        public string GetStringFromTemplate(string template)
        {
            if (string.IsNullOrEmpty(template))
                return string.Empty;

            DateTime now = DateTime.Now;
            UserBE user = GlobalVars.GlobalListEmployee?.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
            var values = new Dictionary<string, string>
            {
                { "[DATETIME]", now.ToString("yyyy-MM-dd HH:mm") },
                { "[DATE]", now.ToString("yyyy-MM-dd") },
                { "[TIME]", now.ToString("HH:mm") },
                { "[USERID]", GlobalVars.GlobalEmployeeNumber.ToString() },
                { "[USER]", user?.Name ?? string.Empty },
                { "[TERMINAL]", IniFile.Terminal.ToString() },
                { "[SESSIONDATE]", GlobalVars.SessionDate.ToString("yyyy-MM-dd") }
            };

            string text = template;
            foreach (KeyValuePair<string, string> value in values)
            {
                int index;
                while ((index = text.IndexOf(value.Key, StringComparison.OrdinalIgnoreCase)) >= 0)
                    text = text.Substring(0, index) + value.Value + text.Substring(index + value.Key.Length);
            }
            return text;
        }
    }
}
