using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core
{
    /// <summary>
    /// The live script editor (ScriptEditorView) of the scripts of an interface (IEntityScript) over an
    /// entity type: the script with the given id (kept by ScriptPresenter), or a new one written as a
    /// class of ClassName with an empty body for each member of the interface; its class header and
    /// closing braces are the read-only BaseBlocks of the editor.
    /// </summary>
    public class ScriptEditorViewModel
    {
        private readonly ScriptPresenter _presenter = new ScriptPresenter();
        private readonly Type _interfaceType;
        private readonly Type _entityType;
        private string _className;
        private bool _isNew;

        public event EventHandler<EventArgs> OnClassNameChange;

        public ScriptEditorViewModel(string scriptId, Type interfaceType, Type entityType)
        {
            _interfaceType = interfaceType;
            _entityType = entityType;
            CurrentScript = string.IsNullOrEmpty(scriptId) ? null : ConfigHelper.Load<Script>(scriptId);
            _isNew = CurrentScript == null;
            _className = _isNew ? entityType.Name + "Script" : CurrentScript.Name;
            if (_isNew)
            {
                CurrentScript = new Script { Name = _className, Description = interfaceType.Name + " " + entityType.Name };
                Reset();
            }
        }

        public Script CurrentScript { get; private set; }

        /// <summary>The name of the script's class; a new name rewrites the script (OnClassNameChange).</summary>
        public string ClassName
        {
            get { return _className; }
            set
            {
                if (_className == value)
                    return;
                _className = value;
                CurrentScript.Name = value;
                OnClassNameChange?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Writes the script again as the class of ClassName with an empty body per member of the interface.</summary>
        public void Reset()
        {
            string header = "using System;\nusing RalnoRa;\nusing RalnoRa.Entities;\n\nnamespace LiveScripts\n{\n    public class " + _className
                            + " : " + TypeName(_interfaceType) + "\n    {\n";
            var body = new StringBuilder();
            foreach (MethodInfo method in _interfaceType.GetMethods().Where(m => !m.IsSpecialName))
            {
                string parameters = string.Join(", ", method.GetParameters().Select(p => TypeName(p.ParameterType) + " " + p.Name));
                body.Append("        public " + TypeName(method.ReturnType) + " " + method.Name + "(" + parameters + ")\n        {\n");
                if (method.ReturnType != typeof(void))
                    body.Append("            return default(" + TypeName(method.ReturnType) + ");\n");
                body.Append("        }\n\n");
            }
            const string footer = "    }\n}\n";

            CurrentScript.ScriptData = header + body + footer;
            CurrentScript.BaseBlocks = new List<ReadOnlyBlock>
            {
                new ReadOnlyBlock { StartOffset = 0, Length = header.Length },
                new ReadOnlyBlock { StartOffset = header.Length + body.Length, Length = footer.Length }
            };
        }

        public void Save()
        {
            _presenter.Save(CurrentScript, _isNew);
            _isNew = false;
        }

        /// <summary>Compiles the given text and tells the result, as the scripts screen's test does.</summary>
        public void Test(string scriptData)
        {
            string result = new ScriptHost().Compile(scriptData);
            if (result == "OK")
                MessageDispatcher.ViewMessage(Language.Translate(36521), Language.Translate(36522));
            else
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36521), Language.Translate(36523) + "\n" + result);
        }

        private static string TypeName(Type type)
        {
            return type == typeof(void) ? "void" : type.FullName.Replace('+', '.');
        }
    }
}
