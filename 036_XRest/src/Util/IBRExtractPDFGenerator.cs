/*
 * Declares one Generate contract taking an extract, an XML path and a destination path.
 */
namespace XRest.Util
{
    using RalnoRa.Business.Brazil;
    using RalnoRa.Entities.Brazil;

    public interface IBRExtractPDFGenerator
    {
        BRExtractXMLPathFinderResponse Generate(BRExtractBE brExtract, string xmlPath, string destinationPath);
    }
}
