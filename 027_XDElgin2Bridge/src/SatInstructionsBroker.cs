/*
 * Turns one JSON request line into a call on a shared Elgin2DllCaller and returns the same request
 * as JSON, with Response filled. Execute deserializes the text into the static currentComand,
 * looks up a parameterless delegate by the command's Method name, and invokes it. Each delegate
 * reads its arguments from currentComand.Content by position, converts the numeric ones with
 * Convert.ToInt32, and stores the wrapper's reply in Response. A failure is logged and, when a
 * command was parsed, reported back in Response instead of thrown.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace XDElgin2Bridge
{
    public class SatInstructionsBroker 
    {
        private static Elgin2DllCaller satCaller = new Elgin2DllCaller();
        /// <summary>
        /// Typed as the concrete class rather than ISatDllCall, which lets the table name
        /// SetSoftwareHouseCNPJ. The delegates read this property when they run, not when the table
        /// is built, so assigning a new caller changes every later request. Program's console
        /// status check uses this same instance.
        /// </summary>
        public static Elgin2DllCaller SatCaller { get { return satCaller; } set { satCaller = value; } }
       
        /// <summary>
        /// State shared between Execute and every delegate in the table. The delegates take no
        /// parameters and find their request only here, so this field must be set before a delegate
        /// runs.
        /// </summary>
        static SatInstruction currentComand;
        /// <summary>
        /// Keys come from nameof, so each is the bare method name, for example EnviarDadosVendaStr.
        /// A request must use that exact, case-sensitive string as Method. Content positions follow
        /// each wrapper's parameter order, and too few items throws ArgumentOutOfRangeException
        /// inside the delegate.
        /// </summary>
        private static readonly Dictionary<string, Delegate> Instructions = new Dictionary<string, Delegate>
        {
            { nameof(SatCaller.Base64ToAsciiStr), new Action(() => {  currentComand.Response = SatCaller.Base64ToAsciiStr(); } ) }
            ,{ nameof(SatCaller.TrocarCodigoDeAtivacaoStr), new Action(() => {  currentComand.Response = SatCaller.TrocarCodigoDeAtivacaoStr(
                Convert.ToInt32(currentComand.Content[0]), 
                currentComand.Content[1],
                Convert.ToInt32(currentComand.Content[2]),
                currentComand.Content[3],
                currentComand.Content[4]
                ); } ) }
            ,{ nameof(SatCaller.GeraNumeroSessaoInt), new Action(() => {  currentComand.Response = SatCaller.GeraNumeroSessaoInt().ToString(); } ) }
            ,{ nameof(SatCaller.AtivarSatStr), new Action(() => {  currentComand.Response = SatCaller.AtivarSatStr(
                Convert.ToInt32(currentComand.Content[0]),
                Convert.ToInt32(currentComand.Content[1]),
                currentComand.Content[2],
                currentComand.Content[3],
                Convert.ToInt32(currentComand.Content[4])
            ); } ) }
            ,{ nameof(SatCaller.ComunicarCertificadoICPBrasilStr), new Action(() => {  currentComand.Response = SatCaller.ComunicarCertificadoICPBrasilStr(
                Convert.ToInt32(currentComand.Content[0]),
                currentComand.Content[1],
                currentComand.Content[2]
            ); } ) }
            ,{ nameof(SatCaller.EnviarDadosVendaStr), new Action(() => {  currentComand.Response = SatCaller.EnviarDadosVendaStr(
                Convert.ToInt32(currentComand.Content[0]),
                currentComand.Content[1],
                currentComand.Content[2]
            ); } ) }
            ,{ nameof(SatCaller.CancelarUltimaVendaStr), new Action(() => {  currentComand.Response = SatCaller.CancelarUltimaVendaStr(
                Convert.ToInt32(currentComand.Content[0]),
                currentComand.Content[1],
                currentComand.Content[2],
                currentComand.Content[3]
            ); } ) }
            ,{ nameof(SatCaller.ConsultarSatStr), new Action(() => {  currentComand.Response = SatCaller.ConsultarSatStr(
                Convert.ToInt32(currentComand.Content[0])
            ); } ) }
            ,{ nameof(SatCaller.TesteFimAFimStr), new Action(() => {  currentComand.Response = SatCaller.TesteFimAFimStr(
                Convert.ToInt32(currentComand.Content[0]),
                currentComand.Content[1],
                currentComand.Content[2]
            ); } ) }
            ,{ nameof(SatCaller.ConsultarStatusOperacionalStr), new Action(() => {  currentComand.Response = SatCaller.ConsultarStatusOperacionalStr(
                Convert.ToInt32(currentComand.Content[0]),
                currentComand.Content[1]
            ); } ) }
            ,{ nameof(SatCaller.ConsultarNumeroSessaoStr), new Action(() => {  currentComand.Response = SatCaller.ConsultarNumeroSessaoStr(
                Convert.ToInt32(currentComand.Content[0]),
                currentComand.Content[1],
                Convert.ToInt32(currentComand.Content[2])
            ); } ) }
            ,{ nameof(SatCaller.ConfigurarInterfaceDeRedeStr), new Action(() => {  currentComand.Response = SatCaller.ConfigurarInterfaceDeRedeStr(
                Convert.ToInt32(currentComand.Content[0]),
                currentComand.Content[1],
                currentComand.Content[2]
            ); } ) }
            ,{ nameof(SatCaller.AssociarAssinaturaStr), new Action(() => {  currentComand.Response = SatCaller.AssociarAssinaturaStr(
                Convert.ToInt32(currentComand.Content[0]),
                currentComand.Content[1],
                currentComand.Content[2],
                currentComand.Content[3]
            ); } ) }
            ,{ nameof(SatCaller.AtualizarSoftwareSatStr), new Action(() => {  currentComand.Response = SatCaller.AtualizarSoftwareSatStr
            (
                Convert.ToInt32(currentComand.Content[0]),
                currentComand.Content[1]
            ); } ) }
            ,{ nameof(SatCaller.ExtrairLogsStr), new Action(() => {  currentComand.Response = SatCaller.ExtrairLogsStr
            (
                Convert.ToInt32(currentComand.Content[0]),
                currentComand.Content[1]
            ); } ) }
            ,{ nameof(SatCaller.BloquearSatStr), new Action(() => {  currentComand.Response = SatCaller.BloquearSatStr(
                Convert.ToInt32(currentComand.Content[0]),
                currentComand.Content[1]
            ); } ) }
            ,{ nameof(SatCaller.DesbloquearSatStr), new Action(() => {  currentComand.Response = SatCaller.DesbloquearSatStr(
                Convert.ToInt32(currentComand.Content[0]),
                currentComand.Content[1]
            ); } ) }
            ,{ nameof(SatCaller.AbreSerialSATMInt), new Action(() => {  currentComand.Response = 
                SatCaller.AbreSerialSATMInt(
                    Convert.ToInt32(currentComand.Content[0]),Convert.ToInt32(currentComand.Content[1]),Convert.ToInt32(currentComand.Content[2]),
                    Convert.ToInt32(currentComand.Content[3]),Convert.ToInt32(currentComand.Content[4])
                ).ToString();
            } ) }
            ,{ nameof(SatCaller.CloseSerialCall), new Action(() => {  SatCaller.CloseSerialCall(); currentComand.Response = String.Empty; } ) }
            ,{ nameof(SatCaller.SetSoftwareHouseCNPJ), new Action(() => {  SatCaller.SetSoftwareHouseCNPJ(currentComand.Content[0]); currentComand.Response = String.Empty; } ) }
        };

        /// <summary>
        /// Example: a request with Method ConsultarSatStr and Content ["42"] is parsed,
        /// ConsultarSAT runs with session 42, and the reply carries the same Method and Content
        /// with Response set to the library's text.
        /// </summary>
        internal static string Execute(string instruction)
        {
            try
            {
                // Cleared first so a parse failure cannot leave the previous request's command in
                // place for the error path to answer with.
                currentComand = null;
                currentComand = Newtonsoft.Json.JsonConvert.DeserializeObject<SatInstruction>(instruction);
                // An unknown Method throws KeyNotFoundException and a null one throws
                // ArgumentNullException; both are handled below. DynamicInvoke wraps anything
                // thrown inside a delegate in TargetInvocationException.
                Instructions[currentComand.Method].DynamicInvoke();
                // The whole instruction is echoed back, so the client receives its own Method and
                // Content alongside Response.
                return Newtonsoft.Json.JsonConvert.SerializeObject(currentComand);
            }
            catch(Exception e)
            {
                Log.Write(e);
                // Holds the command parsed for this request; if deserialization failed, this
                // is null and an empty string is returned.
                if (currentComand != null)
                {
                    // Uses the inner exception when one exists, so the client sees the delegate's
                    // real error rather than the invocation wrapper. For example, Content[0] of
                    // "abc" yields FormatException's message.
                    currentComand.Response = "Erro interno do RENRELOR Elgin Console: "+ (e.InnerException ?? e).Message;
                    Console.WriteLine(currentComand.Response);
                    return Newtonsoft.Json.JsonConvert.SerializeObject(currentComand);
                }


                    // With nothing to echo, the pipe client receives an empty line in reply.
                    return String.Empty;
            }


        }
    }
} 
