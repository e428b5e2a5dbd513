/*
 * Mutable holder for series consultation filter values: seven string criteria and two DateTime
 * values. The property names match the SeriesInfo properties with "Field" appended. The class does
 * no validation and no serialization of its own, so what reaches the consumer is exactly what the
 * caller assigned.
 */
using System;

namespace RalnoRa.Entities
{
    public class ConsultSeriesRequest
    {
        /// <summary>
        /// The string fields start as null, so an untouched criterion reads as null rather than as
        /// an empty string.
        /// </summary>
        private string _serieField;
        private string _tipoSerieField;
        private string _classeDocField;
        private string _tipoDocField;
        private string _codValidacaoSerieField;        
        /// <summary>
        /// DateTime is a value type, so an unset date reads as DateTime.MinValue rather than null.
        /// Code that reads it can only detect "not given" by comparing with MinValue.
        /// </summary>
        private DateTime _dataRegistoDeField;
        private DateTime _dataRegistoAteField;
        private string _estadoField;
        private string _meioProcessamentoField;

        /// <summary>
        /// Leaves every string null and both dates at DateTime.MinValue; callers fill in only the
        /// criteria they need.
        /// </summary>
        public ConsultSeriesRequest()
        {
        }

        /// <summary>
        /// Public names end in "Field", unlike their SeriesInfo counterparts, so anything that
        /// binds or reflects by property name must use these exact names.
        /// </summary>
        public string SerieField
        {
            get
            {
                return this._serieField;
            }
            set
            {
                this._serieField = value;
            }
        }

        public string TipoSerieField
        {
            get
            {
                return this._tipoSerieField;
            }
            set
            {
                this._tipoSerieField = value;
            }
        }

        public string ClasseDocField
        {
            get
            {
                return this._classeDocField;
            }
            set
            {
                this._classeDocField = value;
            }
        }

        public string TipoDocField
        {
            get
            {
                return this._tipoDocField;
            }
            set
            {
                this._tipoDocField = value;
            }
        }

        public string CodValidacaoSerieField
        {
            get
            {
                return this._codValidacaoSerieField;
            }
            set
            {
                this._codValidacaoSerieField = value;
            }
        }

        public DateTime DataRegistoDeField
        {
            get
            {
                return this._dataRegistoDeField;
            }
            set
            {
                this._dataRegistoDeField = value;
            }
        }

        public DateTime DataRegistoAteField
        {
            get
            {
                return this._dataRegistoAteField;
            }
            set
            {
                this._dataRegistoAteField = value;
            }
        }

        public string EstadoField
        {
            get
            {
                return this._estadoField;
            }
            set
            {
                this._estadoField = value;
            }
        }

        public string MeioProcessamentoField
        {
            get
            {
                return this._meioProcessamentoField;
            }
            set
            {
                this._meioProcessamentoField = value;
            }
        }
    }
}
