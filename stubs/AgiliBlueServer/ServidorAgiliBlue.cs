// Stand-in for the city's Agili Blue web service: a small HttpListener server that reads each
// request with the project's classes in nfse_agili_blue, keeps the NFS-e it issues in memory and
// answers in the city's namespace.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using nfse_agili_blue;

namespace AgiliBlueServer
{
    public class ServidorAgiliBlue
    {
        private const string NAMESPACE = "http://www.agili.com.br/nfse_v_1.00.xsd";

        private readonly HttpListener ouvinte = new HttpListener();
        private readonly Dictionary<string, List<tcNfse>> notasPorCnpj = new Dictionary<string, List<tcNfse>>();
        private readonly Dictionary<string, Lote> lotes = new Dictionary<string, Lote>();

        private class Lote
        {
            public string Cnpj;
            public List<tcNfse> Notas;
        }

        public ServidorAgiliBlue(string prefixo)
        {
            ouvinte.Prefixes.Add(prefixo);
        }

        #region Servidor

        public void Inicia()
        {
            ouvinte.Start();
            Thread thread = new Thread(Escuta);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Para()
        {
            ouvinte.Close();
        }

        private void Escuta()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = ouvinte.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Atende(contexto);
            }
        }

        private void Atende(HttpListenerContext contexto)
        {
            string operacao = contexto.Request.Url.Segments[contexto.Request.Url.Segments.Length - 1];
            string pedido;
            using (StreamReader leitor = new StreamReader(contexto.Request.InputStream, Encoding.UTF8))
                pedido = leitor.ReadToEnd();

            string resposta;
            try
            {
                switch (operacao)
                {
                    case "GerarNfse": resposta = GerarNfse(Le<GerarNfseEnvio>(pedido)); break;
                    case "EnviarLoteRps": resposta = EnviarLoteRps(Le<EnviarLoteRpsEnvio>(pedido)); break;
                    case "ConsultarLoteRps": resposta = ConsultarLoteRps(Le<ConsultarLoteRpsEnvio>(pedido)); break;
                    case "ConsultarNfseRps": resposta = ConsultarNfseRps(Le<ConsultarNfseRpsEnvio>(pedido)); break;
                    case "ConsultarNfseFaixa": resposta = ConsultarNfseFaixa(Le<ConsultarNfseFaixaEnvio>(pedido)); break;
                    case "CancelarNfse": resposta = CancelarNfse(Le<CancelarNfseEnvio>(pedido)); break;
                    default:
                        contexto.Response.StatusCode = 404;
                        contexto.Response.Close();
                        return;
                }
            }
            catch (Exception ex)
            {
                resposta = Mensagens(operacao + "Resposta", "", Mensagem("E00", "Pedido inválido: " + ex.Message, "Envie o XML no leiaute da Agili Blue"));
            }

            byte[] dados = Encoding.UTF8.GetBytes(resposta);
            contexto.Response.ContentType = "application/xml; charset=utf-8";
            contexto.Response.ContentLength64 = dados.Length;
            contexto.Response.OutputStream.Write(dados, 0, dados.Length);
            contexto.Response.Close();
        }

        #endregion Servidor

        #region Operações

        private string GerarNfse(GerarNfseEnvio envio)
        {
            tcDeclaracaoPrestacaoServico declaracao = envio.DeclaracaoPrestacaoServico;
            string recusa = Recusa("GerarNfseResposta", envio.UnidadeGestora, declaracao.IdentificacaoPrestador);
            if (recusa != null)
                return recusa;

            List<tcMensagemRetorno> erros = new List<tcMensagemRetorno>();
            ValidaDeclaracao(declaracao, new List<tcDeclaracaoPrestacaoServico>(), erros);
            if (erros.Count > 0)
                return Mensagens("GerarNfseResposta", envio.UnidadeGestora, erros.ToArray());

            GerarNfseResposta resposta = new GerarNfseResposta();
            resposta.UnidadeGestora = envio.UnidadeGestora;
            resposta.Item = Emite(declaracao);
            return Serializa(resposta);
        }

        private string EnviarLoteRps(EnviarLoteRpsEnvio envio)
        {
            tcLoteRps lote = envio.LoteRps;
            string recusa = Recusa("EnviarLoteRpsResposta", envio.UnidadeGestora, lote.IdentificacaoPrestador);
            if (recusa != null)
                return recusa;

            tcDeclaracaoPrestacaoServico[] lista = lote.ListaRps ?? new tcDeclaracaoPrestacaoServico[0];
            List<tcMensagemRetorno> erros = new List<tcMensagemRetorno>();
            if (lote.QuantidadeRps != lista.Length)
                erros.Add(Mensagem("E20", "QuantidadeRps (" + lote.QuantidadeRps + ") difere do número de RPS do lote (" + lista.Length + ")", "Informe em QuantidadeRps o número de RPS da ListaRps"));
            List<tcDeclaracaoPrestacaoServico> anteriores = new List<tcDeclaracaoPrestacaoServico>();
            foreach (tcDeclaracaoPrestacaoServico declaracao in lista)
            {
                ValidaDeclaracao(declaracao, anteriores, erros);
                anteriores.Add(declaracao);
            }
            if (erros.Count > 0)
                return Mensagens("EnviarLoteRpsResposta", envio.UnidadeGestora, erros.ToArray());

            Lote recebido = new Lote();
            recebido.Cnpj = lote.IdentificacaoPrestador.CpfCnpj.Item;
            recebido.Notas = new List<tcNfse>();
            foreach (tcDeclaracaoPrestacaoServico declaracao in lista)
                recebido.Notas.Add(Emite(declaracao));
            string protocolo = DateTime.Now.Year + (lotes.Count + 1).ToString("D8");
            lotes[protocolo] = recebido;

            return Resposta("EnviarLoteRpsResposta", envio.UnidadeGestora, escritor =>
            {
                escritor.WriteElementString("Protocolo", protocolo);
                escritor.WriteElementString("DataRecebimento", XmlConvert.ToString(Agora(), XmlDateTimeSerializationMode.Local));
                escritor.WriteElementString("NumeroLote", lote.NumeroLote);
            });
        }

        private string ConsultarLoteRps(ConsultarLoteRpsEnvio envio)
        {
            string recusa = Recusa("ConsultarLoteRpsResposta", envio.UnidadeGestora, envio.IdentificacaoPrestador);
            if (recusa != null)
                return recusa;

            Lote lote;
            if (envio.Protocolo == null || !lotes.TryGetValue(envio.Protocolo, out lote) || lote.Cnpj != envio.IdentificacaoPrestador.CpfCnpj.Item)
                return Mensagens("ConsultarLoteRpsResposta", envio.UnidadeGestora, Mensagem("E86", "Lote não encontrado para o protocolo " + envio.Protocolo, "Informe o protocolo recebido no envio do lote"));

            return Resposta("ConsultarLoteRpsResposta", envio.UnidadeGestora, escritor =>
            {
                escritor.WriteElementString("Situacao", "4");
                EscreveListaNfse(escritor, lote.Notas);
            });
        }

        private string ConsultarNfseRps(ConsultarNfseRpsEnvio envio)
        {
            string recusa = Recusa("ConsultarNfseRpsResposta", envio.UnidadeGestora, envio.IdentificacaoPrestador);
            if (recusa != null)
                return recusa;

            tcIdentificacaoRps rps = envio.IdentificacaoRps;
            foreach (tcNfse nota in Notas(envio.IdentificacaoPrestador.CpfCnpj.Item))
            {
                tcIdentificacaoRps emitido = nota.DeclaracaoPrestacaoServico.Rps.IdentificacaoRps;
                if (emitido.Numero == rps.Numero && emitido.Serie == rps.Serie && emitido.Tipo == rps.Tipo)
                {
                    ConsultarNfseRpsResposta resposta = new ConsultarNfseRpsResposta();
                    resposta.UnidadeGestora = envio.UnidadeGestora;
                    resposta.Item = nota;
                    return Serializa(resposta);
                }
            }
            return Mensagens("ConsultarNfseRpsResposta", envio.UnidadeGestora, Mensagem("E92", "RPS " + rps.Numero + " série " + rps.Serie + " não convertido em NFS-e", "Verifique o número, a série e o tipo do RPS"));
        }

        private string ConsultarNfseFaixa(ConsultarNfseFaixaEnvio envio)
        {
            string recusa = Recusa("ConsultarNfseFaixaResposta", envio.UnidadeGestora, envio.IdentificacaoPrestador);
            if (recusa != null)
                return recusa;

            long inicial = long.Parse(envio.NumeroNfseInicial);
            long final = long.Parse(envio.NumeroNfseFinal);
            if (inicial > final)
                return Mensagens("ConsultarNfseFaixaResposta", envio.UnidadeGestora, Mensagem("E300", "Número inicial maior que o número final da faixa", "Informe um número inicial menor ou igual ao final"));

            List<tcNfse> encontradas = Notas(envio.IdentificacaoPrestador.CpfCnpj.Item).FindAll(nota => long.Parse(nota.Numero) >= inicial && long.Parse(nota.Numero) <= final);
            if (encontradas.Count == 0)
                return Mensagens("ConsultarNfseFaixaResposta", envio.UnidadeGestora, Mensagem("E301", "Nenhuma NFS-e encontrada na faixa " + inicial + " a " + final, "Verifique a faixa de números informada"));

            return Resposta("ConsultarNfseFaixaResposta", envio.UnidadeGestora, escritor => EscreveListaNfse(escritor, encontradas));
        }

        private string CancelarNfse(CancelarNfseEnvio envio)
        {
            tcPedidoCancelamento pedido = envio.PedidoCancelamento;
            string recusa = Recusa("CancelarNfseResposta", envio.UnidadeGestora, pedido.IdentificacaoNfse.IdentificacaoPrestador);
            if (recusa != null)
                return recusa;

            tcNfse nota = Notas(pedido.IdentificacaoNfse.IdentificacaoPrestador.CpfCnpj.Item).Find(n => n.Numero == pedido.IdentificacaoNfse.Numero);
            if (nota == null)
                return Mensagens("CancelarNfseResposta", envio.UnidadeGestora, Mensagem("E79", "NFS-e " + pedido.IdentificacaoNfse.Numero + " não encontrada", "Verifique o número da NFS-e"));
            if (nota.SituacaoNfse.DataCancelamentoSpecified)
                return Mensagens("CancelarNfseResposta", envio.UnidadeGestora, Mensagem("E80", "NFS-e " + nota.Numero + " já está cancelada", "Não envie de novo o pedido de cancelamento"));

            DateTime agora = Agora();
            nota.SituacaoNfse.Codigo = "2";
            nota.SituacaoNfse.Descricao = "Cancelada";
            nota.SituacaoNfse.DataCancelamento = agora;
            nota.SituacaoNfse.DataCancelamentoSpecified = true;
            nota.SituacaoNfse.CodigoCancelamento = pedido.CodigoCancelamento;
            nota.SituacaoNfse.JustificativaCancelamento = pedido.JustificativaCancelamento;

            return Resposta("CancelarNfseResposta", envio.UnidadeGestora, escritor =>
            {
                Escreve(escritor, "PedidoCancelamento", pedido);
                escritor.WriteElementString("DataHora", XmlConvert.ToString(agora, XmlDateTimeSerializationMode.Local));
            });
        }

        #endregion Operações

        #region Regras

        /// <summary>
        /// Recusa o pedido sem unidade gestora ou sem chave digital; null quando ambas vieram.
        /// </summary>
        private string Recusa(string raiz, string unidadeGestora, tcIdentificacaoPrestador prestador)
        {
            if (String.IsNullOrEmpty(unidadeGestora))
                return Mensagens(raiz, unidadeGestora, Mensagem("E01", "Unidade gestora não informada", "Informe o CNPJ da unidade gestora"));
            if (prestador == null || String.IsNullOrEmpty(prestador.Item))
                return Resposta(raiz, unidadeGestora, escritor =>
                {
                    escritor.WriteElementString("CodigoErro", "E02");
                    escritor.WriteElementString("MensagemErro", "Falha na autenticação: chave digital não informada");
                });
            return null;
        }

        private void ValidaDeclaracao(tcDeclaracaoPrestacaoServico declaracao, List<tcDeclaracaoPrestacaoServico> anteriores, List<tcMensagemRetorno> erros)
        {
            tcIdentificacaoRps rps = declaracao.Rps == null ? null : declaracao.Rps.IdentificacaoRps;
            if (rps == null || String.IsNullOrEmpty(rps.Numero))
            {
                erros.Add(Mensagem("E10", "Número do RPS não informado", "Informe o número do RPS"));
                rps = null;
            }
            if (declaracao.ValorServicos <= 0)
                erros.Add(Mensagem("E11", "Valor dos serviços deve ser maior que zero", "Informe o valor dos serviços"));
            if (declaracao.ListaServico == null || declaracao.ListaServico.Length == 0)
                erros.Add(Mensagem("E12", "Nenhum serviço informado", "Informe ao menos um DadosServico em ListaServico"));

            if (rps == null)
                return;
            string cnpj = declaracao.IdentificacaoPrestador.CpfCnpj.Item;
            bool convertido = Notas(cnpj).Exists(nota => MesmoRps(nota.DeclaracaoPrestacaoServico, cnpj, rps))
                || anteriores.Exists(anterior => MesmoRps(anterior, cnpj, rps));
            if (convertido)
                erros.Add(Mensagem("E13", "RPS " + rps.Numero + " série " + rps.Serie + " já convertido em NFS-e", "Envie um RPS com outro número"));
        }

        private static bool MesmoRps(tcDeclaracaoPrestacaoServico declaracao, string cnpj, tcIdentificacaoRps rps)
        {
            tcIdentificacaoRps outro = declaracao.Rps.IdentificacaoRps;
            return declaracao.IdentificacaoPrestador.CpfCnpj.Item == cnpj && outro.Numero == rps.Numero && outro.Serie == rps.Serie;
        }

        private tcNfse Emite(tcDeclaracaoPrestacaoServico declaracao)
        {
            List<tcNfse> notas = Notas(declaracao.IdentificacaoPrestador.CpfCnpj.Item);
            tcNfse nota = new tcNfse();
            nota.Numero = (notas.Count + 1).ToString();
            nota.DataEmissao = Agora();
            nota.SituacaoNfse = new tcSituacaoNfse();
            nota.SituacaoNfse.Codigo = "1";
            nota.SituacaoNfse.Descricao = "Normal";
            nota.DeclaracaoPrestacaoServico = declaracao;
            nota.CodigoAutenticidade = CodigoAutenticidade(nota);
            notas.Add(nota);
            return nota;
        }

        private static string CodigoAutenticidade(tcNfse nota)
        {
            tcDeclaracaoPrestacaoServico declaracao = nota.DeclaracaoPrestacaoServico;
            string dados = declaracao.IdentificacaoPrestador.CpfCnpj.Item + "|" + nota.Numero + "|" + declaracao.Rps.IdentificacaoRps.Numero + "|"
                + declaracao.Rps.IdentificacaoRps.Serie + "|" + declaracao.ValorServicos.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|" + nota.DataEmissao.ToString("o");
            using (SHA1 sha = SHA1.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(dados))).Replace("-", "").Substring(0, 16);
        }

        private List<tcNfse> Notas(string cnpj)
        {
            List<tcNfse> notas;
            if (!notasPorCnpj.TryGetValue(cnpj ?? "", out notas))
            {
                notas = new List<tcNfse>();
                notasPorCnpj[cnpj ?? ""] = notas;
            }
            return notas;
        }

        private static DateTime Agora()
        {
            DateTime agora = DateTime.Now;
            return agora.AddTicks(-(agora.Ticks % TimeSpan.TicksPerSecond));
        }

        #endregion Regras

        #region XML

        private static T Le<T>(string xml)
        {
            using (StringReader leitor = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }

        private static string Serializa(object resposta)
        {
            XmlSerializerNamespaces nomes = new XmlSerializerNamespaces();
            nomes.Add("", NAMESPACE);
            using (MemoryStream texto = new MemoryStream())
            {
                new XmlSerializer(resposta.GetType()).Serialize(texto, resposta, nomes);
                return Encoding.UTF8.GetString(texto.ToArray());
            }
        }

        private static readonly Dictionary<string, XmlSerializer> serializadores = new Dictionary<string, XmlSerializer>();

        /// <summary>
        /// Escreve um objeto das classes do esquema como o elemento de nome dado.
        /// </summary>
        private static void Escreve(XmlWriter escritor, string elemento, object valor)
        {
            XmlSerializer serializador;
            if (!serializadores.TryGetValue(elemento, out serializador))
            {
                XmlRootAttribute raiz = new XmlRootAttribute(elemento);
                raiz.Namespace = NAMESPACE;
                serializador = new XmlSerializer(valor.GetType(), raiz);
                serializadores[elemento] = serializador;
            }
            XmlSerializerNamespaces nomes = new XmlSerializerNamespaces();
            nomes.Add("", NAMESPACE);
            serializador.Serialize(escritor, valor, nomes);
        }

        private static void EscreveListaNfse(XmlWriter escritor, List<tcNfse> notas)
        {
            escritor.WriteStartElement("ListaNfse");
            foreach (tcNfse nota in notas)
                Escreve(escritor, "Nfse", nota);
            escritor.WriteEndElement();
        }

        private static string Resposta(string raiz, string unidadeGestora, Action<XmlWriter> corpo)
        {
            StringBuilder texto = new StringBuilder();
            XmlWriterSettings config = new XmlWriterSettings();
            config.OmitXmlDeclaration = true;
            using (XmlWriter escritor = XmlWriter.Create(texto, config))
            {
                escritor.WriteStartElement(raiz, NAMESPACE);
                escritor.WriteElementString("UnidadeGestora", unidadeGestora);
                corpo(escritor);
                escritor.WriteEndElement();
            }
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + texto;
        }

        private static tcMensagemRetorno Mensagem(string codigo, string mensagem, string correcao)
        {
            tcMensagemRetorno retorno = new tcMensagemRetorno();
            retorno.Codigo = codigo;
            retorno.Mensagem = mensagem;
            retorno.Correcao = correcao;
            return retorno;
        }

        /// <summary>
        /// Lista de mensagens com os itens chamados MensagemRetorno e os três filhos sempre presentes.
        /// </summary>
        private static string Mensagens(string raiz, string unidadeGestora, params tcMensagemRetorno[] mensagens)
        {
            return Resposta(raiz, unidadeGestora, escritor =>
            {
                escritor.WriteStartElement("ListaMensagemRetorno");
                foreach (tcMensagemRetorno mensagem in mensagens)
                {
                    escritor.WriteStartElement("MensagemRetorno");
                    escritor.WriteElementString("Codigo", mensagem.Codigo ?? "");
                    escritor.WriteElementString("Mensagem", mensagem.Mensagem ?? "");
                    escritor.WriteElementString("Correcao", mensagem.Correcao ?? "");
                    escritor.WriteEndElement();
                }
                escritor.WriteEndElement();
            });
        }

        #endregion XML
    }
}
