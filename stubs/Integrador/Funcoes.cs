// Stand-in for the host integrator's library Funcoes: only the members plugin_agili_blue calls.
using System;
using System.Xml;

namespace Funcoes
{
    public static class FunGenericas
    {
        /// <summary>
        /// Configuração complementar da empresa em integrador_nfse.xml; "" quando não existe.
        /// </summary>
        public static string BuscaComplementosConfigurador(string cnpj, string complemento)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load("integrador_nfse.xml");

            string valor = "";
            foreach (XmlNode node in xDoc.FirstChild.NextSibling)
            {
                XmlNode item = node.FirstChild;
                if (item.InnerText.Equals(cnpj))
                {
                    for (item = item.NextSibling; item != null; item = item.NextSibling)
                    {
                        if (item.LocalName.Equals(complemento)) valor = item.InnerText;
                    }
                }
            }
            return valor;
        }

        /// <summary>
        /// Número da NFS-e como o integrador mostra: o da prefeitura quando numeroNotaPrefeitura é "s",
        /// senão o ano atual seguido do número com 13 dígitos (20200000123456789).
        /// </summary>
        public static string VerificaNumeroNfseParam(string cnpj, string numero)
        {
            if (BuscaComplementosConfigurador(cnpj, "numeroNotaPrefeitura").Equals("s"))
                return numero;
            return DateTime.Now.Year.ToString() + numero.PadLeft(13, '0');
        }

        public static string DescJustificativaCancelamento(sbyte codigo)
        {
            switch (codigo)
            {
                case 1: return "Erro na emissão";
                case 2: return "Serviço não prestado";
                case 3: return "Erro de assinatura";
                case 4: return "Duplicidade da nota";
                case 5: return "Erro de processamento";
                default: return "";
            }
        }
    }
}
