/*
 * A plain data holder for a technical responsible's CNPJ, contact name, phone and email.
 */
using System;

namespace RalnoRa.Entities.Brazil
{
     public class TechResponsible
     {
          public String CNPJ { get; set; }
          public String ContactName { get; set; }
          public String Phone { get; set; }
          public String Email { get; set; }
     }
}
