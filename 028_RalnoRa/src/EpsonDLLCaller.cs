/*
 * Wraps a second vendor's native SAT DLL behind the same ISatDllCall interface, with the same
 * pass-through wrappers as the Elgin class: each forwards to a private extern and, for pointer
 * results, copies the ANSI text into a managed string. Most imports here are declared Cdecl rather
 * than StdCall. Session numbers come from a managed random generator instead of the DLL. Like the
 * Elgin class, it keeps no state between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace RalnoRa
{
  public class EpsonDllCaller : ISatDllCall
  {
    /// <summary>
    /// DllFileName reports this field while every extern loads through _dllName. They hold the same
    /// relative path now, so moving the DLL means changing both constants.
    /// </summary>
    private const string _finalPath = "../../dep/sat/GEREPSONSAT.dll";
    private const string _dllName = "../../dep/sat/GEREPSONSAT.dll";
    /// <summary>
    /// CompanyCnpj returns this constant unchanged; nothing in this class sends it to the DLL.
    /// </summary>
    private const string _softwareHouseCNPJ = "00000000000000";

    #region Metodos utilizados no SAT

    /// <summary>
    /// Cdecl means the caller pops the arguments after the call. The declared convention for each
    /// import must match the DLL's export or the stack is left unbalanced. Strings are marshalled
    /// as ANSI because no CharSet is given.
    /// </summary>
    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr Base64ToAscii();

    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr TrocarCodigoDeAtivacao(int nSessao, string CodigoAtivacao, int opcao,
      string novoCodigo, string confNovoCodigo);

    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr AtivarSAT(int nSessao, int subComando, string codigoDeAtivacao,
      string CNPJ, int cUF);

    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr ComunicarCertificadoICPBRASIL(int nSessao, string codigoDeAtivacao,
      string Certificado);

    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr EnviarDadosVenda(int nSessao, string codigoDeAtivacao, string dadosVenda);

    /// <summary>
    /// This import is declared StdCall, and AbreSerialSAT and CloseSerial give no convention, which
    /// takes the platform default (StdCall on Windows). Any change to a declaration here must
    /// follow the export itself.
    /// </summary>
    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);

    [DllImport(_dllName)]
    private static extern int AbreSerialSAT(int commPort, int baud, int nBits, int paridade, int nStops);

    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr ConsultarSAT(int sessao);

    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr
      TesteFimAFim(int nSessao, string codigoDeAtivacao, string dadosVenda);

    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr
      ConsultarStatusOperacional(int nSessao, string codigoDeAtivacao);

    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr ConsultarNumeroSessao(int nSessao, string CodAtivacao, int numeroSessao);

    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr ConfigurarInterfaceDeRede(int nSessao, string codigoDeAtivacao,
      string DadosConfiguracao);

    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr AssociarAssinatura(int nSessao, string codativacao, string CNPJvalue,
      string assinaturaCNPJs);

    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr AtualizarSoftwareSAT(int nSessao, string CodigoAtivacao);

    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr ExtrairLogs(int nSessao, string CodigoAtivacao);

    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr BloquearSAT(int nSessao, string CodigoAtivacao);

    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr DesbloquearSAT(int nSessao, string CodigoAtivacao);

    [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern int AbreSerialSATM(int commPort, int baud, int nBits, int paridade, int nStops);

    [DllImport(_dllName)]
    private static extern void CloseSerial();

    #endregion

    #region Implementando interface de SAT

    public string CompanyCnpj
    {
      get { return _softwareHouseCNPJ; }
    }

    /// <summary>
    /// Returns _finalPath, not the _dllName constant the imports actually use.
    /// </summary>
    public string DllFileName
    {
      get { return _finalPath; }
    }

    /// <summary>
    /// Every string wrapper here works the same way: the native pointer is read with
    /// PtrToStringAnsi up to the first null byte and the result returned. The native buffer is not
    /// released by this class.
    /// </summary>
    public string Base64ToAsciiStr()
    {
      IntPtr ptrValue = Base64ToAscii();
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo,
      string confNovoCodigo)
    {
      IntPtr ptrValue = TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    /// <summary>
    /// No native call is made. Random.Next excludes its upper bound, so the result lies in 1 to
    /// 99998: never 0 and never 99999. A new Random is created on every call.
    /// </summary>
    public int GeraNumeroSessaoInt()
    {
      var r = new Random();
      int nSessao = r.Next(1, 99999);

      return nSessao;
    }

    /// <summary>
    /// Arguments pass through in order with no check of subComando or cUF.
    /// </summary>
    public string AtivarSatStr(int nSessao, int subComando, string codigoDeAtivacao, string CNPJ, int cUF)
    {
      IntPtr ptrValue = AtivarSAT(nSessao, subComando, codigoDeAtivacao, CNPJ, cUF);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    public string ComunicarCertificadoICPBrasilStr(int nSessao, string codigoDeAtivacao, string Certificado)
    {
      IntPtr ptrValue = ComunicarCertificadoICPBRASIL(nSessao, codigoDeAtivacao, Certificado);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    /// <summary>
    /// The sale data is forwarded unchanged; any error text the DLL returns comes back as the
    /// string result.
    /// </summary>
    public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
    {
      IntPtr ptrValue = EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    /// <summary>
    /// The extern names its parameters sessao, cod and dadoscancel. Arguments bind by position, so
    /// reordering them here would silently swap values.
    /// </summary>
    public string CancelarUltimaVendaStr(int nSessao, string codigoDeAtivacao, string chave, string dadosCancelamento)
    {
      IntPtr ptrValue = CancelarUltimaVenda(nSessao, codigoDeAtivacao, chave, dadosCancelamento);
      return Marshal.PtrToStringAnsi(ptrValue);
    }


    public string ConsultarSatStr(int sessao)
    {
      IntPtr ptrValue = ConsultarSAT(sessao);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    public string TesteFimAFimStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
    {
      IntPtr ptrValue = TesteFimAFim(nSessao, codigoDeAtivacao, dadosVenda);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    public string ConsultarStatusOperacionalStr(int nSessao, string codigoDeAtivacao)
    {
      IntPtr ptrValue = ConsultarStatusOperacional(nSessao, codigoDeAtivacao);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    /// <summary>
    /// nSessao and numeroSessao are separate int arguments forwarded unchanged.
    /// </summary>
    public string ConsultarNumeroSessaoStr(int nSessao, string CodAtivacao, int numeroSessao)
    {
      IntPtr ptrValue = ConsultarNumeroSessao(nSessao, CodAtivacao, numeroSessao);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    public string ConfigurarInterfaceDeRedeStr(int nSessao, string codigoDeAtivacao, string DadosConfiguracao)
    {
      IntPtr ptrValue = ConfigurarInterfaceDeRede(nSessao, codigoDeAtivacao, DadosConfiguracao);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    /// <summary>
    /// Both CNPJ-related strings reach the DLL exactly as the caller gives them.
    /// </summary>
    public string AssociarAssinaturaStr(int nSessao, string codativacao, string CNPJvalue, string assinaturaCNPJs)
    {
      IntPtr ptrValue = AssociarAssinatura(nSessao, codativacao, CNPJvalue, assinaturaCNPJs);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    public string AtualizarSoftwareSatStr(int nSessao, string CodigoAtivacao)
    {
      IntPtr ptrValue = AtualizarSoftwareSAT(nSessao, CodigoAtivacao);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    public string ExtrairLogsStr(int nSessao, string CodigoAtivacao)
    {
      IntPtr ptrValue = ExtrairLogs(nSessao, CodigoAtivacao);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    public string BloquearSatStr(int nSessao, string CodigoAtivacao)
    {
      IntPtr ptrValue = BloquearSAT(nSessao, CodigoAtivacao);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    public string DesbloquearSatStr(int nSessao, string CodigoAtivacao)
    {
      IntPtr ptrValue = DesbloquearSAT(nSessao, CodigoAtivacao);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    /// <summary>
    /// Returns the native int status unexamined; the caller decides whether the port opened.
    /// </summary>
    public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
    {
      return AbreSerialSATM(commPort, baud, nBits, paridade, nStops);
    }

    /// <summary>
    /// Forwards to CloseSerial, whose import uses the default calling convention; no result is
    /// returned and no error is caught here.
    /// </summary>
    public void CloseSerialCall()
    {
      CloseSerial();
    }

    #endregion
  }
}
