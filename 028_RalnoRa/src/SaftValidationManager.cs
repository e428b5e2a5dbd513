/*
 * Runs ten consistency checks over the database through SaftValidationProvider and gathers their
 * result rows into one error table with DocumentIdentifier, ErrorType and ErrorDescription
 * columns. RunAllValidations raises SaftValidationProgress before each check and once more at the
 * end, then returns the accumulated table, which SaveToFile can write out as plain text.
 */
using System;
using System.Data;
using System.IO;

namespace RalnoRa
{
    public class SaftValidationManager
    {
        public delegate void SaftValidationProgressEventHandler(int currentProgress, String progressStatus);
        /// <summary>
        /// Receives the running step count and a status text; TotalValidations gives the matching
        /// upper bound.
        /// </summary>
        public event SaftValidationProgressEventHandler SaftValidationProgress;

        /// <summary>
        /// Counts checks started and is never reset, so a second RunAllValidations call on the same
        /// instance counts on past TotalValidations and appends to the same _errorList.
        /// </summary>
        int _currentProgress = 0;
        /// <summary>
        /// Must equal the number of checks in RunAllValidations, currently ten, for the reported
        /// steps to reach this total.
        /// </summary>
        int _totalValidations = 10;
        const String CONCLUSION_MESSAGE = "Concluído";

        DataTable _errorList;

        /// <summary>
        /// Range handed to the provider; stays at DateTime.MinValue when only the parameterless
        /// constructor runs.
        /// </summary>
        private DateTime _initialdate, _finalDate;

        /// <summary>
        /// Every constructor chain runs the parameterless constructor, which replaces this value
        /// with a clone, and the three-argument constructor then replaces the clone with the given
        /// context.
        /// </summary>
        RalnoRa.Data.DbUniversal _context = RalnoRa.Data.Db.CurrentDatabase;

        public SaftValidationManager()
        {
            _context = RalnoRa.Data.Db.CurrentDatabase.Clone();

            _errorList = new DataTable();

            DataColumn dataColumn1 = new DataColumn("DocumentIdentifier", typeof(String));
            DataColumn dataColumn2 = new DataColumn("ErrorType", typeof(String));
            DataColumn dataColumn3 = new DataColumn("ErrorDescription", typeof(String));

            this._errorList.Columns.Add(dataColumn1);
            this._errorList.Columns.Add(dataColumn2);
            this._errorList.Columns.Add(dataColumn3);
        }

        public SaftValidationManager(DateTime initialDate, DateTime finalDate)
        : this()
        {
            this._initialdate = initialDate;
            this._finalDate = finalDate;
        }

        //
        // Summary:
        //     Initializes the database provider by setting the Database Context.
        public SaftValidationManager(RalnoRa.Data.DbUniversal context, DateTime initialDate, DateTime finalDate)
        : this(initialDate, finalDate)
        {
            this._context = context;
        }


        public int TotalValidations
        {
            get
            {
                return _totalValidations;
            }
        }


        public DataTable RunAllValidations()
        {
            // A new provider is built on each run from the context and date range current at call
            // time.
            SaftValidationProvider SaftValidationProvider = new SaftValidationProvider(_context, this._initialdate, this._finalDate);

            // verificar se a base de dados tem algum erro ao nivel dos indices.
            this._currentProgress++;
            // Each step keeps the same order: bump the counter, notify subscribers if there are
            // any, then run the check and append its rows; the null test skips raising an event
            // with no handlers.
            if (SaftValidationProgress != null)
                SaftValidationProgress(_currentProgress, "A verificar integridade da base de dados...");
            ImportRow(SaftValidationProvider.IntegrityCheck());

            // verificar se existem cabeçalhos (faturas e afins) que não contenham nenhuma linha
            this._currentProgress++;
            if (SaftValidationProgress != null)
                SaftValidationProgress(_currentProgress, "A verificar Cabeçalhos...");
            ImportRow(SaftValidationProvider.HeaderWithoutLines());

            // verificar se existem linhas fora de documentos
            this._currentProgress++;
            if (SaftValidationProgress != null)
                SaftValidationProgress(_currentProgress, "A verificar Linhas...");
            ImportRow(SaftValidationProvider.LinesWithoutHeader());

            // verificar se os artigos referenciados nas faturas existem
            this._currentProgress++;
            if (SaftValidationProgress != null)
                SaftValidationProgress(_currentProgress, "A Artigos em falta...");
            ImportRow(SaftValidationProvider.MissingItems());

            // verificar se existem artigos que não contenham descrição
            this._currentProgress++;
            if (SaftValidationProgress != null)
                SaftValidationProgress(_currentProgress, "A verificar Artigos...");
            ImportRow(SaftValidationProvider.LinesWithoutDescription());

            // verificar se existem linhas (linhas) que não tenham taxa associada
            this._currentProgress++;
            if (SaftValidationProgress != null)
                SaftValidationProgress(_currentProgress, "A verificar Taxas...");
            ImportRow(SaftValidationProvider.LinesWithoutMatchTax());

            // verificar se existem taxas sem codigo de isenção
            this._currentProgress++;
            if (SaftValidationProgress != null)
                SaftValidationProgress(_currentProgress, "A verificar Taxas...");
            ImportRow(SaftValidationProvider.TaxesWithoutExemptionCode());

            // verificar se existem contribuintes (entidades) inválidos
            this._currentProgress++;
            if (SaftValidationProgress != null)
                SaftValidationProgress(_currentProgress, "A verificar Contribuintes...");
            ImportRow(SaftValidationProvider.InvalidVats());

            // verificar se existem documentos com referencias de subtotais
            this._currentProgress++;
            if (SaftValidationProgress != null)
                SaftValidationProgress(_currentProgress, "A verificar referências...");
            ImportRow(SaftValidationProvider.CheckSubtotalReferences());

            // verificar se existem documentos com subtotais que não contenham referencias
            this._currentProgress++;
            if (SaftValidationProgress != null)
                SaftValidationProgress(_currentProgress, "A verificar referências...");
            ImportRow(SaftValidationProvider.CheckSubtotalWithoutReference());

            // Repeats the last count (10 on a first run) with the conclusion text, so listeners
            // detect completion by the message rather than by the number.
            if (SaftValidationProgress != null)
                SaftValidationProgress(this._currentProgress, SaftValidationManager.CONCLUSION_MESSAGE);

            return this._errorList;
        }

        /// <summary>
        /// Appends every row of dt to _errorList; dt must not be null, and an empty table adds
        /// nothing.
        /// </summary>
        private void ImportRow(DataTable dt)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
                this._errorList.ImportRow(dt.Rows[i]);
        }

        /// <summary>
        /// Overwrites filePath and writes one line per row with each value followed by a space,
        /// e.g. a row ("D1", "E", "msg") becomes "D1 E msg "; returns true whenever it finishes,
        /// while I/O errors propagate as exceptions.
        /// </summary>
        public bool SaveToFile(DataTable _dataTable, string filePath)
        {
            using (StreamWriter sw = new StreamWriter(filePath, false))
            {
                for (int i = 0; i < _dataTable.Rows.Count; i++)
                {
                    for (int y = 0; y < _dataTable.Rows[i].ItemArray.Length; y++)
                    {
                        sw.Write(_dataTable.Rows[i].ItemArray[y] + " ");
                    }
                    sw.WriteLine();
                }
                sw.Close();
            }

            return true;
        }
    }
}
