/*
 * Stand-in for "dllsat.dll", the native library of a SAT (CF-e) fiscal device, that
 * 027_XDElgin2Bridge calls through P/Invoke (Elgin2DllCaller). There is no SAT device here: this
 * plain replacement keeps the device's answer layout and a little state (the activation code and
 * the last answers), so that the bridge's calls run end to end. It signs and sends nothing.
 *
 * Build: gcc -shared -fPIC -o libdllsat.so dllsat.c (dllsat.targets does it for the projects that
 * import it). Mono turns DllImport("dllsat.dll") into libdllsat.so in the program's folder.
 *
 * An answer is one ANSI string, fields split by '|': the session number, a five-digit code whose
 * first two digits name the function (NN000 done, NN001 wrong activation code, NN002 refused),
 * and a message. The string lives in a static buffer until the next call.
 */
#include <stdio.h>
#include <string.h>

#define ANSWER_SIZE 4096
#define KEPT_ANSWERS 16

static char activation_code[128];
static char reply[ANSWER_SIZE];
static struct { int session; char text[ANSWER_SIZE]; } kept[KEPT_ANSWERS];
static int next_kept;

/* Formats an answer and keeps it for ConsultarNumeroSessao. */
static const char *answer(int session, int function, int code, const char *message)
{
	snprintf(reply, sizeof reply, "%d|%02d%03d|%s", session, function, code, message);
	kept[next_kept].session = session;
	strcpy(kept[next_kept].text, reply);
	next_kept = (next_kept + 1) % KEPT_ANSWERS;
	return reply;
}

static int wrong_code(const char *code)
{
	return activation_code[0] == '\0' || code == NULL || strcmp(code, activation_code) != 0;
}

/* Answers a call that needs the activation code: done with the given message, or refused. */
static const char *checked(int session, int function, const char *code, const char *done)
{
	if (wrong_code(code))
		return answer(session, function, 1, "Codigo de ativacao invalido");
	return answer(session, function, 0, done);
}

/* ---- Exported functions: one per call of the device library; add more beside these. ---- */

const char *AtivarSAT(int sessao, int tipoCert, const char *cod_Ativacao, const char *cnpj, int uf)
{
	if (activation_code[0] != '\0')
		return answer(sessao, 4, 2, "SAT ja ativado");
	if (cod_Ativacao == NULL || cod_Ativacao[0] == '\0')
		return answer(sessao, 4, 2, "Codigo de ativacao vazio");
	snprintf(activation_code, sizeof activation_code, "%s", cod_Ativacao);
	return answer(sessao, 4, 0, "Ativado corretamente");
}

const char *ComunicarCertificadoICPBRASIL(int sessao, const char *cod, const char *csr)
{
	return checked(sessao, 5, cod, "Certificado transmitido");
}

const char *EnviarDadosVenda(int sessao, const char *cod, const char *dados)
{
	return checked(sessao, 6, cod, "Venda recebida");
}

const char *CancelarUltimaVenda(int sessao, const char *cod, const char *chave, const char *dadoscancel)
{
	return checked(sessao, 7, cod, "Cancelamento recebido");
}

const char *ConsultarSAT(int sessao)
{
	return answer(sessao, 8, 0, "SAT em operacao");
}

const char *TesteFimAFim(int sessao, const char *cod, const char *dados)
{
	return checked(sessao, 9, cod, "Teste fim a fim recebido");
}

const char *ConsultarStatusOperacional(int sessao, const char *cod)
{
	return checked(sessao, 10, cod, "Resposta com sucesso");
}

/* Answers again what the device answered to an earlier session, while it is among the last kept. */
const char *ConsultarNumeroSessao(int sessao, const char *cod, int sessao_a_ser_consultada)
{
	static char earlier[ANSWER_SIZE];
	if (wrong_code(cod))
		return answer(sessao, 11, 1, "Codigo de ativacao invalido");
	for (int i = 0; i < KEPT_ANSWERS; i++) {
		if (kept[i].text[0] != '\0' && kept[i].session == sessao_a_ser_consultada) {
			strcpy(earlier, kept[i].text);
			return earlier;
		}
	}
	return answer(sessao, 11, 2, "Sessao nao encontrada");
}

const char *ConfigurarInterfaceDeRede(int sessao, const char *cod, const char *xmlConfig)
{
	return checked(sessao, 12, cod, "Rede configurada");
}

const char *AssociarAssinatura(int sessao, const char *cod, const char *cnpj, const char *sign_cnpj)
{
	return checked(sessao, 13, cod, "Assinatura associada");
}

const char *AtualizarSoftwareSAT(int sessao, const char *cod_ativacao)
{
	return checked(sessao, 14, cod_ativacao, "Software atualizado");
}

const char *ExtrairLogs(int sessao, const char *cod_ativacao)
{
	return checked(sessao, 15, cod_ativacao, "");
}

const char *BloquearSAT(int sessao, const char *cod_ativacao)
{
	return checked(sessao, 16, cod_ativacao, "SAT bloqueado");
}

const char *DesbloquearSAT(int sessao, const char *cod_ativacao)
{
	return checked(sessao, 17, cod_ativacao, "SAT desbloqueado");
}

const char *TrocarCodigoDeAtivacao(int sessao, const char *cod_ativacao, int opcao, const char *nova_senha, const char *conf_senha)
{
	if (wrong_code(cod_ativacao))
		return answer(sessao, 18, 1, "Codigo de ativacao invalido");
	if (nova_senha == NULL || conf_senha == NULL || nova_senha[0] == '\0' || strcmp(nova_senha, conf_senha) != 0)
		return answer(sessao, 18, 2, "Confirmacao do novo codigo nao confere");
	snprintf(activation_code, sizeof activation_code, "%s", nova_senha);
	return answer(sessao, 18, 0, "Codigo de ativacao alterado");
}
