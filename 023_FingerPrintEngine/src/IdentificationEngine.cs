using System.Collections.Generic;
using System.Linq;
using DPUruNet;

namespace FingerPrintEngine
{
    /// <summary>
    /// The people whose fingers are known (MyPerson: id and template) and the search of a captured
    /// template among them, through the SDK's identification (DPUruNet.Comparison).
    /// </summary>
    public class IdentificationEngine
    {
        /// <summary>The false-match rate accepted: one in a hundred thousand.</summary>
        public const int Threshold = Constants.PROBABILITY_ONE / 100000;

        private readonly List<MyPerson> people = new List<MyPerson>();

        public IdentificationEngine()
        {
        }

        public IdentificationEngine(IEnumerable<MyPerson> enrolled)
        {
            foreach (MyPerson person in enrolled)
                Add(person);
        }

        public IReadOnlyList<MyPerson> People => people;

        /// <summary>Adds a person, replacing the one of the same id.</summary>
        public void Add(MyPerson person)
        {
            if (person == null || person.Template == null)
                return;
            Remove(person.ID);
            people.Add(person);
        }

        public void Remove(int id)
        {
            people.RemoveAll(p => p.ID == id);
        }

        /// <summary>The person whose finger the template is, or null when none matches.</summary>
        public MyPerson Identify(byte[] template)
        {
            if (template == null || people.Count == 0)
                return null;
            DataResult<Fmd> probe = Importer.ImportFmd(template, CaptureEngine.TemplateFormat, CaptureEngine.TemplateFormat);
            if (probe.ResultCode != Constants.ResultCode.DP_SUCCESS)
                return null;
            List<Fmd> known = people.Select(p => Importer.ImportFmd(p.Template, CaptureEngine.TemplateFormat, CaptureEngine.TemplateFormat).Data).ToList();
            IdentifyResult result = Comparison.Identify(probe.Data, 0, known, Threshold, 1);
            if (result.ResultCode != Constants.ResultCode.DP_SUCCESS || result.Indexes.Length == 0)
                return null;
            return people[result.Indexes[0][0]];
        }
    }
}
