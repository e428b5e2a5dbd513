/*
 * Callback signatures: one receives an FaToken, the other an error string.
 */
namespace RalnoRa.Service.FA
{
    public delegate void AutenticacaoTokenReceived(FaToken token);
    public delegate void FaErrorReceived(string error);
}
