/*
 * Holds criteria for querying charges: start and end dates, CPF, CNPJ, a nullable location flag
 * and a status, plus paging through Pagination's page number and items per page.
 */
using System;

namespace RalnoRa.Entities.Brazil.Pix
{
    public class ChargeFilter
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Cpf { get; set; }
        public string Cnpj { get; set; }
        public bool? HasLocation { get; set; }
        public string Status { get; set; }
        public Pagination Pagination { get; set; }
    }

    public class Pagination
    {
        public int Page { get; set; }
        public int ItemsPerPage { get; set; }
    }
}
