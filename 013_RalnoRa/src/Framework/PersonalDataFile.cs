using System;
using System.Collections.Generic;
using System.Text;

namespace RalnoRa.Framework
{
    /// <summary>
    /// What the program keeps about a person (the GDPR "right of access"): each personal field with
    /// its caption and value, as SensitiveDataManager.GetSensitiveDataToShow gathers them.
    /// </summary>
    public class PersonalDataFile
    {
        /// <summary>One kept field: its caption and its value as text.</summary>
        public class Field
        {
            public Field()
            {
            }

            public Field(string name, string value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; set; }

            public string Value { get; set; }
        }

        public PersonalDataFile()
        {
            Fields = new List<Field>();
        }

        /// <summary>Whose data this is (the person's name).</summary>
        public string Title { get; set; }

        public DateTime CreationDate { get; set; } = DateTime.Now;

        public List<Field> Fields { get; set; }

        public void Add(string name, string value)
        {
            Fields.Add(new Field(name, value ?? string.Empty));
        }

        /// <summary>
        /// The data as text: the title, then one "caption: value" line per field.
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            if (!string.IsNullOrEmpty(Title))
            {
                text.AppendLine(Title);
                text.AppendLine();
            }
            foreach (Field field in Fields)
            {
                text.AppendLine(field.Name + ": " + field.Value);
            }
            return text.ToString();
        }
    }
}
