/*
 * Plain data holder for one company row, with one property per Companies column. The LicenceData
 * constructor copies license fields, filling Terminal and MaxTerminalNumber from the same
 * MaxTerminalNumber value. It leaves CompanyId as Guid.Empty and DisplayOrder at 0, which Save
 * fills in when the company is saved as new.
 */
using System;
using RalnoRa.License;

namespace RENRELOR.MultiCompany.Entities;

public class Company
{
    public Guid CompanyId { get; set; }
    public string CompanyName { get; set; }
    public string CommercialName { get; set; }
    public string LicenseId { get; set; }
    public string Vat { get; set; }
    public string Address { get; set; }
    public string PostalCode { get; set; }
    public string Country { get; set; }
    public string City { get; set; }
    public string Email { get; set; }
    public int Terminal { get; set; }
    public int MaxTerminalNumber { get; set; }
    public bool UseBackOffice { get; set; }
    public bool UseRetail { get; set; }
    public bool UseTouch { get; set; }
    public int LicenseType { get; set; }
    public string PhoneNumber { get; set; }
    public int DisplayOrder { get; set; }

    public Company()
    {}
    
    public Company(LicenceData licenceData)
    {
        CompanyName = licenceData.FiscalName;
        CommercialName = licenceData.ComercialName;
        Vat = licenceData.Vat;
        Terminal = licenceData.MaxTerminalNumber;
        LicenseId = licenceData.Number;
        // Country stores the text form of the code from ToString, and LicenseType stores the
        // numeric value of Program.
        Country = licenceData.CountryCode.ToString();
        Address = licenceData.Address;
        LicenseType = (int)licenceData.Program;
        PostalCode = licenceData.PostalCode;
        City = licenceData.City;
        Email = licenceData.Email;
        PhoneNumber = licenceData.PhoneNumber;
        MaxTerminalNumber = licenceData.MaxTerminalNumber;
    }
}
