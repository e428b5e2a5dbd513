/*
 * Looks up user-facing text by a numeric id in a fixed table of per-language strings. It picks the
 * entry whose code matches the current culture's two-letter language name and falls back to
 * English. Each id is just a position in the table, so the order of the lists is what callers such
 * as Startup depend on when they pass step ids to Translate. An id past the end of the table
 * produces a visible marker string instead of an exception, so a missing text shows up on screen
 * rather than stopping the program.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelteNor.Utils
{
    /// <summary>
    /// Holds no per-call state; the table is built once with the type, and nothing in this class
    /// changes it afterwards.
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// Public and writable, set to 15. It is independent of the table size (21 lists), so
        /// adding a text to the table does not change it.
        /// </summary>
        public static int StartupActions = 15;
        /// <summary>
        /// One list per id, indexed by position. Index 0 is the application name, 1 the
        /// other-accesses message, 2 the invalid-user warning and 3 "Starting"; the lists continue
        /// in order up to index 20, the "Warning" title. The numbered labels inside the table are
        /// not the index: the list labelled 1 sits at index 3, and the one labelled 18 sits at
        /// index 19. Inserting or removing a list shifts every later id, so a new text has to be
        /// added after the last list to keep existing ids unchanged.
        /// </summary>
        private static List<KeyValuePair<string, string>>[] _lang = {
            //Aplication Name
            new List<KeyValuePair<string , string>>(){
                // Each inner list pairs an upper-case code with its text. Codes are matched by
                // exact, case-sensitive string comparison against the upper-cased culture name.
                // Every list has an EN entry, which the fallback in Translate depends on. Several
                // languages repeat the English text word for word, so for those codes a match and
                // the fallback give the same result.
                new KeyValuePair<string,string>("EN","RENRELOR Scheduler"),
                new KeyValuePair<string,string>("PT","RENRELOR Agenda"),
                new KeyValuePair<string,string>("BR","RENRELOR Scheduler"),
                new KeyValuePair<string,string>("ES","RENRELOR Agenda"),
                new KeyValuePair<string,string>("RU","RENRELOR Scheduler"),
                new KeyValuePair<string,string>("IT","RENRELOR Scheduler")
            },
            //Open agenda through other accesses
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","The RENRELOR Scheduler can only be initiated from another RENRELOR application!"),
                new KeyValuePair<string,string>("PT","A agenda RENRELOR só pode ser iniciada a partir de uma aplicação \"RENRELOR\"!"),
                new KeyValuePair<string,string>("BR","The RENRELOR Scheduler can only be initiated from another RENRELOR application!"),
                new KeyValuePair<string,string>("ES","La Agenda RENRELOR solo puede ser iniciada desde una aplicación \"RENRELOR\"!"),
                new KeyValuePair<string,string>("RU","The RENRELOR Scheduler can only be initiated from another RENRELOR application!"),
                new KeyValuePair<string,string>("IT","The RENRELOR Scheduler can only be initiated from another RENRELOR application!"),
            },
            //InvalidUserWarning
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Invalid user!"),
                new KeyValuePair<string,string>("PT","Utilizador inválido!"),
                new KeyValuePair<string,string>("BR","Invalid user!"),
                new KeyValuePair<string,string>("ES","Usuario Invalido!"),
                new KeyValuePair<string,string>("RU","Invalid user!"),
                new KeyValuePair<string,string>("IT","Invalid user!"),
            },
            //1
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Starting"),
                new KeyValuePair<string,string>("PT","A iniciar a aplicação"),
                new KeyValuePair<string,string>("BR","A iniciar a aplicação"),
                new KeyValuePair<string,string>("ES","Iniciando la aplicación"),
                new KeyValuePair<string,string>("RU","Starting"),
                new KeyValuePair<string,string>("IT","Starting")
            },
            //3
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Loading ini file"),
                new KeyValuePair<string,string>("PT","A carregar o ficheiro de configurações de terminal"),
                new KeyValuePair<string,string>("BR","A carregar o ficheiro de configurações de terminal"),
                new KeyValuePair<string,string>("ES","Cargando el archivo de configuracion del terminal"),
                new KeyValuePair<string,string>("RU","Loading ini file"),
                new KeyValuePair<string,string>("IT","Loading ini file")
            },
            //4
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Loading database"),
                new KeyValuePair<string,string>("PT","A carregar a base de dados"),
                new KeyValuePair<string,string>("BR","A carregar a base de dados"),
                new KeyValuePair<string,string>("ES","Cargando la base de datos"),
                new KeyValuePair<string,string>("RU","Loading database"),
                new KeyValuePair<string,string>("IT","Loading database")
            },
            //5
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Loading user data"),
                new KeyValuePair<string,string>("PT","A carregar os dados utilizador"),
                new KeyValuePair<string,string>("BR","A carregar os dados utilizador"),
                new KeyValuePair<string,string>("ES","Cargando datos de usuarios"),
                new KeyValuePair<string,string>("RU","Loading user data"),
                new KeyValuePair<string,string>("IT","Loading user data")
            },            
            //6
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Loading user preferences"),
                new KeyValuePair<string,string>("PT","A carregar as preferências do utilizador"),
                new KeyValuePair<string,string>("BR","A carregar as preferências do utilizador"),
                new KeyValuePair<string,string>("ES","Cargando ajustes del usuario"),
                new KeyValuePair<string,string>("RU","Loading user preferences"),
                new KeyValuePair<string,string>("IT","Loading user preferences")
            },
            //7
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Loading terminal configurations"),
                new KeyValuePair<string,string>("PT","A carregar as configurações de terminal"),
                new KeyValuePair<string,string>("BR","A carregar as configurações de terminal"),
                new KeyValuePair<string,string>("ES","Cargando configuariones de terminal"),
                new KeyValuePair<string,string>("RU","Loading terminal configurations"),
                new KeyValuePair<string,string>("IT","Loading terminal configurations")
            },
            //8
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Loading client list"),
                new KeyValuePair<string,string>("PT","A carregar a lista de clientes"),
                new KeyValuePair<string,string>("BR","A carregar a lista de clientes"),
                new KeyValuePair<string,string>("ES","Cargando listado de clientes"),
                new KeyValuePair<string,string>("RU","Loading client list"),
                new KeyValuePair<string,string>("IT","Loading client list")
            },
            //9
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Drawing main window"),
                new KeyValuePair<string,string>("PT","A desenhar a janela principal"),
                new KeyValuePair<string,string>("BR","A desenhar a janela principal"),
                new KeyValuePair<string,string>("ES","Dibujando ventana principal"),
                new KeyValuePair<string,string>("RU","Drawing main window"),
                new KeyValuePair<string,string>("IT","Drawing main window")
            },
            //10
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Starting scheduler"),
                new KeyValuePair<string,string>("PT","A inicializar a agenda"),
                new KeyValuePair<string,string>("BR","A inicializar a agenda"),
                new KeyValuePair<string,string>("ES","Iniciando agenda"),
                new KeyValuePair<string,string>("RU","Starting scheduler"),
                new KeyValuePair<string,string>("IT","Starting scheduler")
            },
            //11
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Drawing scheduler"),
                new KeyValuePair<string,string>("PT","A desenhar a agenda"),
                new KeyValuePair<string,string>("BR","A desenhar a agenda"),
                new KeyValuePair<string,string>("ES","Dibujando agenda"),
                new KeyValuePair<string,string>("RU","Drawing scheduler"),
                new KeyValuePair<string,string>("IT","Drawing scheduler")
            },
            //12
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Loading scheduler data"),
                new KeyValuePair<string,string>("PT","A carregar dados da agenda"),
                new KeyValuePair<string,string>("BR","A carregar dados da agenda"),
                new KeyValuePair<string,string>("ES","Cargando datos de agenda"),
                new KeyValuePair<string,string>("RU","Loading scheduler data"),
                new KeyValuePair<string,string>("IT","Loading scheduler data")
            },
            //13
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Loading view"),
                new KeyValuePair<string,string>("PT","A carregar vista"),
                new KeyValuePair<string,string>("BR","A carregar vista"),
                new KeyValuePair<string,string>("ES","Cargando Vistas"),
                new KeyValuePair<string,string>("RU","Loading view"),
                new KeyValuePair<string,string>("IT","Loading view")
            },
            //14
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Applying view definitions"),
                new KeyValuePair<string,string>("PT","A aplicar definições da vista"),
                new KeyValuePair<string,string>("BR","A aplicar definições da vista"),
                new KeyValuePair<string,string>("ES","Aplicando ajustes da la vista"),
                new KeyValuePair<string,string>("RU","Applying view definitions"),
                new KeyValuePair<string,string>("IT","Applying view definitions")
            },
            //15
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Applying scheduler definitions"),
                new KeyValuePair<string,string>("PT","A aplicar definições da agenda"),
                new KeyValuePair<string,string>("BR","A aplicar definições da agenda"),
                new KeyValuePair<string,string>("ES","Aplicando ajustes de la Agenda"),
                new KeyValuePair<string,string>("RU","Applying scheduler definitions"),
                new KeyValuePair<string,string>("IT","Applying scheduler definitions")
            },
            //16
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Verifying License"),
                new KeyValuePair<string,string>("PT","A verificar Licença"),
                new KeyValuePair<string,string>("BR","A verificar Licença"),
                new KeyValuePair<string,string>("ES","Verificando Licencia"),
                new KeyValuePair<string,string>("RU","Verifying License"),
                new KeyValuePair<string,string>("IT","Verifying License")
            },
            //17
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Invalid License"),
                new KeyValuePair<string,string>("PT","Licença inválida"),
                new KeyValuePair<string,string>("BR","Licença inválida"),
                new KeyValuePair<string,string>("ES","Licencia invalida"),
                new KeyValuePair<string,string>("RU","Invalid License"),
                new KeyValuePair<string,string>("IT","Invalid License")
            },
            //18
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","The application opened incorretly and will be closed.\nPlease, try to open again."),
                new KeyValuePair<string,string>("PT","A agenda abriu de forma incorreta e irá ser encerrada.\nPor favor, tente abrir novamente."),
                new KeyValuePair<string,string>("BR","A agenda abriu de forma incorreta e irá ser encerrada.\nPor favor, tente abrir novamente."),
                new KeyValuePair<string,string>("ES","A agenda abriu de forma incorreta e irá ser encerrada.\nPor favor, tente abrir novamente."),
                new KeyValuePair<string,string>("RU","The application opened incorretly and will be closed.\nPlease, try to open again."),
                new KeyValuePair<string,string>("IT","The application opened incorretly and will be closed.\nPlease, try to open again."),
            },
            //Warning
            new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string,string>("EN","Warning"),
                new KeyValuePair<string,string>("PT","Atenção"),
                new KeyValuePair<string,string>("BR","Atenção"),
                new KeyValuePair<string,string>("ES","Advertencia"),
                new KeyValuePair<string,string>("RU","предупреждение"),
                new KeyValuePair<string,string>("IT","Avvertimento"),
            }
        };

        /// <summary>
        /// Returns the text at position id for the thread's CurrentCulture (the formatting culture,
        /// not CurrentUICulture). The culture is read on every call and nothing is cached, so
        /// changing the culture changes later results. For example, with culture pt-PT the language
        /// name is "pt", upper-cased to "PT", and Translate(4) returns the Portuguese ini-file
        /// text. With de-DE there is no "DE" entry, so the EN text is returned.
        /// </summary>
        public static String Translate(Int32 id)
        {
            // Stays null unless the id is in range and the culture lookup finds a non-empty text.
            String txt = null;
            
            // Count() on an array returns its length, here 21, so ids 0 to 20 are looked up and 21
            // or more get the marker. A negative id passes this test and the array access then
            // throws IndexOutOfRangeException, so callers must pass a non-negative id.
            if (id < _lang.Count())
            {
                // The two-letter name carries only the language, so pt-BR and pt-PT both give
                // "PT". KeyValuePair is a struct, so when no code matches, FirstOrDefault returns
                // a default pair whose Value is null rather than null itself, and reading .Value
                // does not throw.
                txt = _lang[id].FirstOrDefault(x => x.Key == System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToUpper()).Value;
                // A null from a failed match and an empty text are treated alike and both fall
                // back to EN. Every list in this table has an EN entry, so an in-range id returns
                // English text whenever the culture's code is absent. For example, with culture
                // de-DE, Translate(20) returns "Warning".
                if (string.IsNullOrEmpty(txt))
                    return _lang[id].FirstOrDefault(x => x.Key == "EN").Value;
                else
                    return txt;
            }
            else
            {
                // Marker that puts the raw id on screen; for example, Translate(25) returns
                // "TRANSLATE:25".
                return "TRANSLATE:" + id;
            }
        }
    }
}
