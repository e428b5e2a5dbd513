/*
 * Wraps a native SAT DLL behind the ISatDllCall interface through P/Invoke. Each public wrapper
 * passes its arguments unchanged to a private extern import of the same name. Wrappers whose
 * native function returns a pointer read the null-terminated ANSI text at that pointer into a
 * managed string. Wrappers whose native function returns an int return it directly, and the one
 * void call just forwards. No state is kept between calls: the session number and activation code
 * are supplied by the caller on every call.
 */
using System;
using System.Runtime.InteropServices;

namespace RalnoRa
{
  public class ElginDllCaller : ISatDllCall
  {
    /// <summary>
    /// The DLL path must be a const because DllImport only accepts compile-time constants. It is
    /// relative, so Windows resolves it against the process's working directory when the first
    /// import is called, not against this assembly's folder. Every extern below and DllFileName
    /// share this one value.
    /// </summary>
    private const string _dllName = "../../dep/sat/ELGINSAT.dll";
    /// <summary>
    /// CompanyCnpj exposes this value unchanged. No method in this class passes it to the DLL, so
    /// callers that need it must read the property themselves.
    /// </summary>
    private const string _softwareHouseCNPJ = "00000000000000";

    #region Metodos utilizados no SAT

    /// <summary>
    /// Every import in this class uses StdCall, where the callee pops its own arguments. The
    /// declared convention and parameter list must match the DLL's export, or the stack is left
    /// unbalanced after the call. String parameters are marshalled as ANSI because no CharSet is
    /// given.
    /// </summary>
    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr Base64ToAscii();

    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr TrocarCodigoDeAtivacao(int nSessao, string CodigoAtivacao, int opcao,
      string novoCodigo, string confNovoCodigo);

    /// <summary>
    /// Returns the session number as a plain int rather than a pointer, so GeraNumeroSessaoInt
    /// needs no string conversion.
    /// </summary>
    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern int GeraNumeroSessao();

    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr AtivarSAT(int nSessao, int subComando, string codigoDeAtivacao,
      string CNPJ, int cUF);

    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr ComunicarCertificadoICPBRASIL(int nSessao, string codigoDeAtivacao,
      string Certificado);

    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr EnviarDadosVenda(int nSessao, string codigoDeAtivacao, string dadosVenda);

    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel);

    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern int AbreSerialSAT(int commPort, int baud, int nBits, int paridade, int nStops);

    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr ConsultarSAT(int sessao);


    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr
      TesteFimAFim(int nSessao, string codigoDeAtivacao, string dadosVenda);

    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr
      ConsultarStatusOperacional(int nSessao, string codigoDeAtivacao);

    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr ConsultarNumeroSessao(int nSessao, string CodAtivacao, int numeroSessao);

    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr ConfigurarInterfaceDeRede(int nSessao, string codigoDeAtivacao,
      string DadosConfiguracao);

    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr AssociarAssinatura(int nSessao, string codativacao, string CNPJvalue,
      string assinaturaCNPJs);

    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr AtualizarSoftwareSAT(int nSessao, string CodigoAtivacao);

    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr ExtrairLogs(int nSessao, string CodigoAtivacao);

    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr BloquearSAT(int nSessao, string CodigoAtivacao);

    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr DesbloquearSAT(int nSessao, string CodigoAtivacao);

    /// <summary>
    /// Returns an int status directly; AbreSerialSATMInt hands it back without reading or checking
    /// it.
    /// </summary>
    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern int AbreSerialSATM(int commPort, int baud, int nBits, int paridade, int nStops);

    /// <summary>
    /// Declared void, so CloseSerialCall has no result to report to its caller.
    /// </summary>
    [DllImport(_dllName, CallingConvention = CallingConvention.StdCall)]
    private static extern void CloseSerial();

    #endregion

    #region Implementando interface de SAT

    /// <summary>
    /// Part of the ISatDllCall contract, so code holding the interface can read this value without
    /// knowing which vendor class it has.
    /// </summary>
    public string CompanyCnpj
    {
      get { return _softwareHouseCNPJ; }
    }

    public string DllFileName
    {
      // Returns the same constant the imports load from, so the reported path and the path
      // actually loaded cannot differ.
      get { return _dllName; }
    }


    /// <summary>
    /// Every string wrapper follows this pattern. The native call returns a pointer, and
    /// PtrToStringAnsi copies the characters up to the first null into a new managed string. The
    /// native buffer is only read here; nothing in this class releases it.
    /// </summary>
    public string Base64ToAsciiStr()
    {
      IntPtr ptrValue = Base64ToAscii();
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    /// <summary>
    /// The five arguments reach the DLL in the order received; this wrapper neither compares
    /// novoCodigo with confNovoCodigo nor checks opcao.
    /// </summary>
    public string TrocarCodigoDeAtivacaoStr(int nSessao, string CodigoAtivacao, int opcao, string novoCodigo,
      string confNovoCodigo)
    {
      IntPtr ptrValue = TrocarCodigoDeAtivacao(nSessao, CodigoAtivacao, opcao, novoCodigo, confNovoCodigo);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    /// <summary>
    /// Delegates session numbering to the DLL, whereas the Epson class draws the number itself.
    /// </summary>
    public int GeraNumeroSessaoInt()
    {
      return GeraNumeroSessao();
    }

    /// <summary>
    /// subComando and cUF are passed as plain ints with no range check; the DLL alone decides how
    /// it treats them.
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
    /// dadosVenda goes to the DLL exactly as given; this wrapper does no formatting or validation
    /// of the sale data.
    /// </summary>
    public string EnviarDadosVendaStr(int nSessao, string codigoDeAtivacao, string dadosVenda)
    {
      IntPtr ptrValue = EnviarDadosVenda(nSessao, codigoDeAtivacao, dadosVenda);
      return Marshal.PtrToStringAnsi(ptrValue);
    }

    /// <summary>
    /// Parameter names differ from the extern's (sessao, cod, dadoscancel), but the arguments are
    /// matched by position, so their order here is what matters.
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
    /// Two session numbers travel separately: nSessao for this call and numeroSessao as a distinct
    /// argument, both passed unchanged.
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
    /// Both CNPJ strings are forwarded as given, with no length or format check here.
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
    /// Opens the serial link via the SATM export. The int result is returned raw, so interpreting
    /// success or failure is up to the caller.
    /// </summary>
    public int AbreSerialSATMInt(int commPort, int baud, int nBits, int paridade, int nStops)
    {
      return AbreSerialSATM(commPort, baud, nBits, paridade, nStops);
    }

    /// <summary>
    /// Forwards to the native CloseSerial, returning nothing and catching no errors.
    /// </summary>
    public void CloseSerialCall()
    {
      CloseSerial();
    }

    #endregion
  }
}
