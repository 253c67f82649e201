// Stand-in for the host integrator's library nfsecomum: only the members plugin_agili_blue calls.
using System;
using System.Security.Cryptography.X509Certificates;
using nfsetipos;

namespace nfsecomum
{
    /// <summary>
    /// Interface pela qual o integrador chama o plugin de cada prefeitura.
    /// </summary>
    public interface IPluginSolucao
    {
        void Versao(ref string versao);
        void RetornaURLs(ref string producao, ref string homologacao);
        void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, Int32 tentativas, Int32 intervalo, ref string resposta);
        void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
    }

    public static class Log
    {
        public static void WriteLine(string linha)
        {
            Console.Error.WriteLine(linha);
        }
    }

    public static class Rotinas
    {
        /// <summary>
        /// Resposta ABRASF para uma operação que a prefeitura não oferece.
        /// </summary>
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<" + operacao + "Resposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                + "<ListaMensagemRetorno><MensagemRetorno>"
                + "<Codigo>E999</Codigo>"
                + "<Mensagem>Operação " + operacao + " não implementada para esta prefeitura</Mensagem>"
                + "<Correcao>Utilize outra operação disponível para esta prefeitura</Correcao>"
                + "</MensagemRetorno></ListaMensagemRetorno>"
                + "</" + operacao + "Resposta>";
        }
    }
}
