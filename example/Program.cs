// Does the host integrator's part: loads the plug-in, reads one request file and prints the answer.
using System;
using System.IO;
using System.Xml.Serialization;
using nfsetipos;

namespace example
{
    public static class Program
    {
        /// <summary>
        /// Deserializes the whole file into T. If the file's root element is not what XmlSerializer
        /// expects for T, Deserialize throws InvalidOperationException, and Main does not catch it.
        /// </summary>
        private static T Le<T>(string arquivo)
        {
            using (StreamReader leitor = new StreamReader(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }

        /// <summary>
        /// Returns 0 after printing, and 2 for a wrong argument count or an unknown operation.
        /// Exceptions thrown while reading the file or inside the plug-in are not caught here.
        /// </summary>
        public static int Main(string[] args)
        {
            nfsecomum.IPluginSolucao plugin = new plugins.plugin_agili_blue();
            string resposta = "";

            // When "Versao" is the only argument, the plug-in fills the version and both URLs
            // through ref parameters, and no request file is read.
            if (args.Length == 1 && args[0] == "Versao")
            {
                string versao = "", producao = "", homologacao = "";
                plugin.Versao(ref versao);
                plugin.RetornaURLs(ref producao, ref homologacao);
                Console.WriteLine("Versao: " + versao);
                Console.WriteLine("Producao: " + producao);
                Console.WriteLine("Homologacao: " + homologacao);
                return 0;
            }
            if (args.Length != 3)
            {
                Console.Error.WriteLine("uso: mono example.exe Versao | <Operacao> pedido.xml url");
                return 2;
            }

            string arquivo = args[1], url = args[2];
            switch (args[0])
            {
                // Each operation reads the file as the host envelope type for that operation and
                // passes a null certificate. The synchronous send also passes 1 as tentativas and
                // 0 as intervalo.
                case "EnviarLoteRps": plugin.BeltaroEnviarLoteRps(Le<BeltaroEnviarLoteRpsEnvio>(arquivo), url, null, ref resposta); break;
                case "EnviarLoteRpsSincrono": plugin.BeltaroEnviarLoteRpsSincrono(Le<BeltaroEnviarLoteRpsEnvio>(arquivo), url, null, 1, 0, ref resposta); break;
                case "ConsultarLoteRps": plugin.BeltaroConsultarLoteRps(Le<BeltaroConsultarLoteRpsEnvio>(arquivo), url, null, ref resposta); break;
                case "ConsultarNfseRps": plugin.BeltaroConsultarNfseRps(Le<BeltaroConsultarNfseRpsEnvio>(arquivo), url, null, ref resposta); break;
                case "ConsultarNfse": plugin.BeltaroConsultarNfse(Le<BeltaroConsultarNfseEnvio>(arquivo), url, null, ref resposta); break;
                case "CancelarNfse": plugin.BeltaroCancelarNfse(Le<BeltaroCancelarNfseEnvio>(arquivo), url, null, ref resposta); break;
                default:
                    Console.Error.WriteLine("operação desconhecida: " + args[0]);
                    return 2;
            }
            // If the plug-in never assigns resposta, it stays "" and an empty line is printed.
            Console.WriteLine(resposta);
            return 0;
        }
    }
}
