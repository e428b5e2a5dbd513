// Stand-in for CS-Script's CSScriptLibrary (not served): the calls the core's ScriptHost makes to compile and
// load user C# scripts. Compiling is handed to the C# compiler of the runtime (CodeDom's CSharpCodeProvider,
// mcs under Mono); scripts may use every assembly the program has loaded.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CSharp;

namespace CSScriptLibrary
{
    /// <summary>
    /// Compiler settings shared by every compilation. Warnings never stop a compilation here.
    /// </summary>
    public class Settings
    {
        public bool HideCompilerWarnings { get; set; }
    }

    /// <summary>
    /// A script file already compiled in this run, with its assembly.
    /// </summary>
    public class LoadedScript
    {
        public string script;
        public Assembly asm;
    }

    public static class CSScript
    {
        private static readonly List<LoadedScript> _cache = new List<LoadedScript>();

        static CSScript()
        {
            GlobalSettings = new Settings();
        }

        public static Settings GlobalSettings { get; set; }

        /// <summary>
        /// The script files compiled in this run.
        /// </summary>
        public static IEnumerable<LoadedScript> ScriptCache
        {
            get
            {
                lock (_cache)
                {
                    return _cache.ToList();
                }
            }
        }

        /// <summary>
        /// Compiles the script file and loads it; the assembly is kept in ScriptCache under the file's
        /// path. assemblyFile, when given, is where the assembly is written.
        /// </summary>
        public static Assembly LoadWithConfig(string scriptFile, string assemblyFile, bool debugBuild, Settings scriptSettings, string compilerOptions)
        {
            CompilerResults results = Compile(new[] { File.ReadAllText(scriptFile) }, assemblyFile, debugBuild, scriptSettings, compilerOptions);
            lock (_cache)
            {
                _cache.RemoveAll(x => x.script == scriptFile);
                _cache.Add(new LoadedScript { script = scriptFile, asm = results.CompiledAssembly });
            }

            return results.CompiledAssembly;
        }

        public static Assembly Load(string scriptFile, string assemblyFile, bool debugBuild)
        {
            return LoadWithConfig(scriptFile, assemblyFile, debugBuild, GlobalSettings, null);
        }

        /// <summary>
        /// Compiles source text and loads it.
        /// </summary>
        public static Assembly LoadCode(string scriptText)
        {
            return Compile(new[] { scriptText }, null, false, GlobalSettings, null).CompiledAssembly;
        }

        /// <summary>
        /// Compiles source text to an assembly file and returns its path; compile errors throw.
        /// </summary>
        public static string CompileCode(string scriptText)
        {
            string assemblyFile = Path.Combine(Path.GetTempPath(), "script_" + Guid.NewGuid().ToString("N") + ".dll");
            Compile(new[] { scriptText }, assemblyFile, false, GlobalSettings, null);
            return assemblyFile;
        }

        private static CompilerResults Compile(string[] sources, string assemblyFile, bool debugBuild, Settings settings, string compilerOptions)
        {
            CompilerParameters parameters = new CompilerParameters
            {
                GenerateInMemory = string.IsNullOrEmpty(assemblyFile),
                GenerateExecutable = false,
                IncludeDebugInformation = debugBuild,
                CompilerOptions = compilerOptions
            };
            if (!string.IsNullOrEmpty(assemblyFile))
            {
                parameters.OutputAssembly = assemblyFile;
            }

            foreach (string location in AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                .Select(a => a.Location)
                .Distinct(StringComparer.OrdinalIgnoreCase))
            {
                parameters.ReferencedAssemblies.Add(location);
            }

            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(parameters, sources);
                List<CompilerError> errors = results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).ToList();
                if (errors.Count > 0)
                {
                    throw new CompilerException(string.Join(Environment.NewLine, errors.Select(e => $"({e.Line},{e.Column}): {e.ErrorNumber} {e.ErrorText}")));
                }

                return results;
            }
        }
    }

    public class CompilerException : ApplicationException
    {
        public CompilerException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Calls into a loaded script: "Type.Method" names a method of that type, "*.Method" the method of
    /// that name in any type of the script. A non-static method runs on a new instance of its type.
    /// </summary>
    public class AsmHelper : IDisposable
    {
        private readonly Assembly _assembly;

        public AsmHelper(Assembly assembly)
        {
            _assembly = assembly;
        }

        public object Invoke(string methodName, params object[] args)
        {
            int dot = methodName.LastIndexOf('.');
            string typeName = methodName.Substring(0, dot);
            string name = methodName.Substring(dot + 1);
            foreach (Type type in _assembly.GetTypes().Where(t => typeName == "*" || t.FullName == typeName || t.Name == typeName))
            {
                MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && Accepts(m.GetParameters(), args));
                if (method != null)
                {
                    object target = method.IsStatic ? null : Activator.CreateInstance(type);
                    return method.Invoke(target, args);
                }
            }

            throw new MissingMethodException(methodName);
        }

        private static bool Accepts(ParameterInfo[] parameters, object[] args)
        {
            if (parameters.Length != args.Length)
            {
                return false;
            }

            for (int i = 0; i < parameters.Length; i++)
            {
                if (args[i] != null && !parameters[i].ParameterType.IsInstanceOfType(args[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public void Dispose()
        {
        }
    }
}
