/*
 * Mutable data holder for a service tax code: a law item, an integer code, a description and a
 * decimal value, each kept in a private field behind a property that reads and writes it
 * unchanged. Nothing validates input, so a new instance has null strings and zero for Code and
 * Value.
 */
using System;

namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// Brazil Service Tax Code
    /// </summary>
    public class BrazilServiceTaxCodeBE
    {
        private String _LawItem;
        private Int32 _Code;
        /// <summary>
        /// Backs the Description property; the field and property names differ, so search for both
        /// when renaming.
        /// </summary>
        private String _FullDescription;
        /// <summary>
        /// Kept as decimal, so the value's base-10 digits come back exactly as set.
        /// </summary>
        private Decimal _Value;

        /// <summary>
        /// Construtor
        /// </summary>
        public BrazilServiceTaxCodeBE()
        {
        }

        /// <summary>
        /// Lei Complementar
        /// </summary>
        public String LawItem
        {
            get
            {
                return _LawItem;
            }
            set
            {
                _LawItem = value;
            }
        }

        /// <summary>
        /// Codigo do Serviço
        /// </summary>
        public Int32 Code
        {
            get
            {
                return _Code;
            }
            set
            {
                _Code = value;
            }
        }

        /// <summary>
        /// Descrição Completa
        /// </summary>
        public String Description
        {
            get
            {
                return _FullDescription;
            }
            set
            {
                _FullDescription = value;
            }
        }

        /// <summary>
        /// Alíquota 
        /// </summary>
        public Decimal Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
            }
        }

    }
}
