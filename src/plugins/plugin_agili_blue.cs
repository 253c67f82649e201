/*
 * Converts the integrator's generic NFS-e requests into the nfse_agili_blue types, posts them as
 * XML and rebuilds the replies as XML strings in the abrasf nfse.xsd namespace. Each public
 * Beltaro operation follows the same chain. A Converte method builds the request object,
 * XmlSerializer renders it, Transmite posts it to the base URL plus an operation name, and a
 * response converter parses the raw reply. Provider settings are looked up by CNPJ in
 * integrador_nfse.xml and through FunGenericas. A successful single-RPS emission is stored in the
 * lotes folder under a dotted protocol, which a later lot query reads back instead of calling the
 * service.
 */
using System;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Text;
using System.Xml.Serialization;
using nfsetipos;
using nfse_agili_blue;
using Funcoes;

/// <summary>
/// plugin desenvolvido para Agili Blue
/// </summary>

namespace plugins
{
    /// <summary>
    /// Holds no instance state: every operation reads its inputs from the request object and the
    /// configuration files on each call. A lot query can only find a locally stored reply after
    /// BeltaroEnviarLoteRps has written it for the same protocol.
    /// </summary>
    public class plugin_agili_blue : nfsecomum.IPluginSolucao
    {
        /// <summary>
        /// Value reported to the host by Versao; the longer VERSAO string is only written to the
        /// log at the start of each operation.
        /// </summary>
        private const string VERSAONOVA = "15";
        private const string VERSAO = "v15 15/04/2025";
        private const string NAMESPACE = "http://www.agili.com.br/nfse_v_1.00.xsd";
        private const string CABECALHO = "";

        /// <summary>
        /// Writes VERSAONOVA into the ref argument; whatever value the caller passed in is ignored.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        #region URLs

        /// <summary>
        /// Each operation appends its operation name, such as GerarNfse, directly to whichever base
        /// the caller passes, so these bases end with a slash to keep the resulting path correct.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = @"https://URLAGILIBLUE/api/";
            homologacao = @"https://agiliblue.agilicloud.com.br/api/";
        }

        #endregion URLs

        #region ValidaCertificado

        /// <summary>
        /// Has the shape of a RemoteCertificateValidationCallback: it logs the presented
        /// certificate's name and accepts it only when the TLS stack reported no policy errors at
        /// all, so a name mismatch or an untrusted chain is rejected.
        /// </summary>
        private static bool ValidaCertificado(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            nfsecomum.Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
        #endregion ValidaCertificado

        #region BeltaroEnviarLoteRps
        /// <summary>
        /// Emits one or more RPS. QuantidadeRps decides the route at three points. Above 1, the lot
        /// is converted with ConverteEnviarLoteRpsEnvio and posted to EnviarLoteRps. At 1 or 0,
        /// ConverteGerarNfseEnvio builds a GerarNfse request from the first RPS only. The same test
        /// picks the reply converter, so the three checks must stay in agreement. Both converters
        /// place an EnviarLoteRpsResposta document in resposta in every branch, including their
        /// catch blocks.
        /// </summary>
        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_agili_blue BeltaroEnviarLoteRps " + VERSAO);

            // Both targets are created up front so the branch that is skipped still holds an empty
            // object; only the one matching QuantidadeRps is filled and later serialized.
            nfse_agili_blue.EnviarLoteRpsEnvio env = new nfse_agili_blue.EnviarLoteRpsEnvio();
            nfse_agili_blue.GerarNfseEnvio generarNfse = new nfse_agili_blue.GerarNfseEnvio();
            nfsecomum.Log.WriteLine("Tamanho rps = " + envio.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps);
           
            // A lot of 2 RPS takes the lot path; a lot of 1 takes the GerarNfse path, which sends
            // a single DeclaracaoPrestacaoServico with no lot wrapper.
            if (envio.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps > 1)
            {
                env = ConverteEnviarLoteRpsEnvio(envio);
            }
            else
            {
                generarNfse = ConverteGerarNfseEnvio(envio);
            }

            // The certificate may be null here; it is only logged, and Transmite attaches it to
            // the request only for https URLs.
            if (certificado != null)
            {
                nfsecomum.Log.WriteLine("certificado versao: " + certificado.Version);
                nfsecomum.Log.WriteLine("certificado expira: " + certificado.GetExpirationDateString());
            }

            string xmlret = "";

            if (envio.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps > 1)
            {
                // Serializes into memory and decodes the bytes as UTF-8. The 512000 argument is
                // only the initial capacity, since a MemoryStream grows past it for larger lots.
                Stream output = new MemoryStream(512000);
                XmlSerializer ser = new XmlSerializer(typeof(nfse_agili_blue.EnviarLoteRpsEnvio));
                ser.Serialize(output, env);
                output.Seek(0, SeekOrigin.Begin);
                byte[] arrMessage = new byte[output.Length];
                output.Read(arrMessage, 0, (int)output.Length);
                xmlret = System.Text.Encoding.UTF8.GetString(arrMessage);
            }
            else
            {
                Stream output = new MemoryStream(512000);
                XmlSerializer ser = new XmlSerializer(typeof(nfse_agili_blue.GerarNfseEnvio));
                ser.Serialize(output, generarNfse);
                output.Seek(0, SeekOrigin.Begin);
                byte[] arrMessage = new byte[output.Length];
                output.Read(arrMessage, 0, (int)output.Length);
                xmlret = System.Text.Encoding.UTF8.GetString(arrMessage);
            }
            // The serializer emits xsi and xsd namespace declarations and a header without an
            // encoding. The chained replacements remove both declarations and rewrite the header
            // to state UTF-8. They match exact text, so any change in the serializer's spacing or
            // quoting would leave the output untouched.
            xmlret = xmlret.Replace(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "").Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "").Replace("<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>");

            //excluindo inscrição estadual vazia, que causa erro mais pra frente
            xmlret = xmlret.Replace("<InscricaoEstadual />", "");

            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + xmlret);

            // Parsing the final text makes LoadXml throw before anything is sent if the edits have
            // left malformed XML; the parsed document is not used afterwards.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlret);

            // Example: a base ending in api/ becomes api/EnviarLoteRps for a lot of 3 and
            // api/GerarNfse for a single RPS.
            if (envio.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps > 1)
                url += "EnviarLoteRps";
            else
                url += "GerarNfse";

            // The lot CNPJ is passed so Transmite can read that provider's Timeout setting.
            string strret = Transmite(url, certificado, envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, xmlret);
            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + strret);


            // Transmite returns an empty string when the request failed without a readable reply.
            // The converters below then fail in LoadXml and fall into their catch blocks,
            // producing an E99 message instead of throwing.
            if (strret==String.Empty)
            {
                nfsecomum.Log.WriteLine("Não foi possivel converter o xml de retorno da prefeitura.");
                nfsecomum.Log.WriteLine("Favor entrar em contato com o Suporte Beltaro com os logs do Integrador e System.net.trace.");
            }

            if(envio.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps>1)
                resposta = converteEnviarLoteRpsRespostaOrig(strret);
            else
                resposta = converteGerarNfseResposta(strret , envio);

            nfsecomum.Log.WriteLine("RESPOSTA convertida\r\n" + resposta);
        }
        #endregion BeltaroEnviarLoteRps

        #region BeltaroEnviarLoteRpsSincrono
        /// <summary>
        /// Synchronous emission is not offered. Resposta receives whatever OperacaoNaoImplementada
        /// returns for the operation name, and tentativas and intervalo are ignored.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, Int32 tentativas, Int32 intervalo, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_agili_blue BeltaroEnviarLoteRpsSincrono " + VERSAO);
            resposta = nfsecomum.Rotinas.OperacaoNaoImplementada("EnviarLoteRpsSincrono");
        }
        #endregion BeltaroEnviarLoteRpsSincrono

        #region BeltaroConsultarLoteRps
        /// <summary>
        /// Queries a lot by protocol. Protocols with three or more dot-separated parts have the
        /// shape built locally by converteGerarNfseResposta and are answered from the lotes folder.
        /// Any other protocol is posted to ConsultarLoteRps. Either way the text goes to
        /// ConverteConsultarLoteRpsRespostaOrig.
        /// </summary>
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_agili_blue BeltaroConsultarLoteRps " + VERSAO);

            // The request is converted, serialized and parsed even when the protocol is later
            // answered from disk, so a conversion failure throws on both routes.
            nfse_agili_blue.ConsultarLoteRpsEnvio orig = this.ConverteConsultarLoteRpsEnvio(envio);
            Stream output = new MemoryStream(512000);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_agili_blue.ConsultarLoteRpsEnvio));
            ser.Serialize(output, orig);
            output.Seek(0, SeekOrigin.Begin);
            byte[] arrMessage = new byte[output.Length];
            output.Read(arrMessage, 0, (int)output.Length);
            string strenvio = System.Text.Encoding.UTF8.GetString(arrMessage);

            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + strenvio);
            // Unlike the emission path, the log line above shows the text before the namespace
            // declarations are removed.
            strenvio = strenvio.Replace(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "").Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "").Replace("<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>");

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strenvio);
            url += "ConsultarLoteRps";

            // Example: "11111111000111.15.1.-2" splits into four parts, so the stored file of that
            // name is read, while a protocol such as "98765" splits into one part and is
            // transmitted. A missing file makes BuscaNotaPorProtocolo return an empty string,
            // which the converter turns into its Situacao 1 error reply.
            string[] protocolo = envio.ConsultarLoteRpsEnvio.Protocolo.Split('.');
            string strret = "";
            if (!(protocolo.Length < 3))
            {
                strret = this.BuscaNotaPorProtocolo(envio.ConsultarLoteRpsEnvio.Protocolo);
            }
            else
            {
                strret = Transmite(url, certificado, envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, strenvio);
            }

            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + strret);
            resposta = ConverteConsultarLoteRpsRespostaOrig(strret, envio);
            nfsecomum.Log.WriteLine("RESPOSTA convertida\r\n" + resposta);
        }
        #endregion BeltaroConsultarLoteRps

        #region BeltaroConsultarNfseRps
        /// <summary>
        /// Looks up an NFS-e by RPS number, series and type and converts the reply with
        /// ConverteConsultarNfseRpsRespostaOrig. The serialized text is sent as produced, with the
        /// xsi and xsd declarations and the original header left in place.
        /// </summary>
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_agili_blue BeltaroConsultarNfseRps " + VERSAO);

            nfse_agili_blue.ConsultarNfseRpsEnvio orig = this.ConverteConsultarNfseRpsEnvio(envio);
            Stream output = new MemoryStream(512000);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_agili_blue.ConsultarNfseRpsEnvio));
            ser.Serialize(output, orig);
            output.Seek(0, SeekOrigin.Begin);
            byte[] arrMessage = new byte[output.Length];
            output.Read(arrMessage, 0, (int)output.Length);
            string strenvio = System.Text.Encoding.UTF8.GetString(arrMessage);
            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + strenvio);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strenvio);
            url += "ConsultarNfseRps";
            string strret = Transmite(url, certificado, envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, strenvio);
            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + strret);
            resposta = ConverteConsultarNfseRpsRespostaOrig(strret, envio);
            nfsecomum.Log.WriteLine("RESPOSTA convertida\r\n" + resposta);
        }
        #endregion BeltaroConsultarNfseRps

        #region BeltaroConsultarNfse
        /// <summary>
        /// Queries a range of NFS-e numbers through the ConsultarNfseFaixa operation. The range
        /// bounds are normalized by retornaNumeroNfse inside ConverteConsultarNfseEnvio. The text
        /// is sent without the namespace trimming used on the emission path.
        /// </summary>
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_agili_blue BeltaroConsultarNfse " + VERSAO);

            nfse_agili_blue.ConsultarNfseFaixaEnvio orig = this.ConverteConsultarNfseEnvio(envio);
            Stream output = new MemoryStream(512000);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_agili_blue.ConsultarNfseFaixaEnvio));
            ser.Serialize(output, orig);
            output.Seek(0, SeekOrigin.Begin);
            byte[] arrMessage = new byte[output.Length];
            output.Read(arrMessage, 0, (int)output.Length);
            string strenvio = System.Text.Encoding.UTF8.GetString(arrMessage);
            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + strenvio);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strenvio);
            url += "ConsultarNfseFaixa";
            string strret = Transmite(url, certificado, envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, strenvio);
            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + strret);
            resposta = ConverteConsultarNfseFaixaRespostaOrig(strret, envio);
            nfsecomum.Log.WriteLine("RESPOSTA convertida\r\n" + resposta);
        }
        #endregion BeltaroConsultarNfse

        #region BeltaroCancelarNfse
        /// <summary>
        /// Cancels one NFS-e and builds the CancelarNfseResposta here rather than in a separate
        /// converter. Success is judged only by the presence of a Numero element anywhere in the
        /// reply.
        /// </summary>
        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_agili_blue BeltaroCancelarNfse " + VERSAO);

            nfse_agili_blue.CancelarNfseEnvio orig = this.ConverteCancelarNfseEnvio(envio);
            Stream output = new MemoryStream(512000);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_agili_blue.CancelarNfseEnvio));
            ser.Serialize(output, orig);
            output.Seek(0, SeekOrigin.Begin);
            byte[] arrMessage = new byte[output.Length];
            output.Read(arrMessage, 0, (int)output.Length);
            string strenvio = System.Text.Encoding.UTF8.GetString(arrMessage);
            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + strenvio);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strenvio);
            url += "CancelarNfse";
            string strret = Transmite(url, certificado, envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, strenvio);
            // Line-break tags, raw or entity-encoded, are stripped before parsing; an unclosed raw
            // br tag would otherwise make the reply malformed and send it straight to the catch
            // block.
            strret = strret.Replace("<br>", "").Replace("</br>", "").Replace("&lt;br&gt;", "").Replace("&lt;/br&gt;", "");
            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + strret);

            try
            {
                System.Xml.XmlDocument docret = new System.Xml.XmlDocument();
                System.Xml.XmlNodeList listaRet = null;
                docret.LoadXml(strret);
                // The "*" namespace argument matches Numero in any namespace and at any depth of
                // the reply.
                listaRet = docret.GetElementsByTagName("Numero", "*");
                //se foi bem sucedido pegando o numero da nota como esta no retorno, esta cancelada!
                if (listaRet != null && listaRet.Count > 0)
                {
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"+
                            "<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                                    MontaRetCancelamento(strret, envio) +
                            "</CancelarNfseResposta>";
                }
                else
                {
                    // The failure branch reads each MensagemRetorno's children by position as
                    // code, message and correction. Names are not checked, so a message with fewer
                    // than three children throws and the catch below answers with E99.
                    System.Xml.XmlNodeList listaRetMsg = null;

                    listaRetMsg = docret.GetElementsByTagName("MensagemRetorno", "*");

                    string mensagem = "";
                    foreach (XmlNode item in listaRetMsg)
                    {
                        mensagem = mensagem + "<MensagemRetorno>"
                                            + "<Codigo>" + item.ChildNodes.Item(0).InnerText + "</Codigo>"
                                            + "<Mensagem>" + item.ChildNodes.Item(1).InnerText + "</Mensagem>"
                                            + "<Correcao>" + item.ChildNodes.Item(2).InnerText + "</Correcao>"
                                          + "</MensagemRetorno>";
                    }

                    // This reply carries no XML declaration, unlike the success branch above.
                    resposta = "<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                    + "<ListaMensagemRetorno>"
                                        + mensagem
                                    + "</ListaMensagemRetorno>"
                                    + "</CancelarNfseResposta>";
                }
            }
            catch
            {
                // Any exception in parsing or in MontaRetCancelamento ends here, for example a
                // reply lacking Cnpj or DataHora. The result is a fixed E99 message.
                nfsecomum.Log.WriteLine("Nota com erro 2: catch");
                resposta = "<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                + "<ListaMensagemRetorno>"
                                    + "<MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_d2ti</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno>"
                                + "</ListaMensagemRetorno>"
                                + "</CancelarNfseResposta>";
            }
        }
        #endregion BeltaroCancelarNfse

        #region Conversões

        /// <summary>
        /// Builds the multi-RPS lot request. Each RPS in ListaRps becomes one
        /// tcDeclaracaoPrestacaoServico. Companion data in ComplementoRps and ComplementoServicos
        /// is matched to an RPS by series and number, not by position. QuantidadeRps sizes the
        /// output array and bounds the loop, so ListaRps must hold at least that many entries.
        /// </summary>
        private nfse_agili_blue.EnviarLoteRpsEnvio ConverteEnviarLoteRpsEnvio(BeltaroEnviarLoteRpsEnvio envio)
        {
            nfsetipos.EnviarLoteRpsEnvio orig = envio.EnviarLoteRpsEnvio;

            nfse_agili_blue.EnviarLoteRpsEnvio dest = new nfse_agili_blue.EnviarLoteRpsEnvio();
            dest.LoteRps = new nfse_agili_blue.tcLoteRps();
            // UnidadeGestora comes from the provider's CnpjPref setting, not from the request
            // itself.
            dest.UnidadeGestora = CnpjPrefeitura(orig.LoteRps.CpfCnpj.Item);
            dest.LoteRps.NumeroLote = orig.LoteRps.NumeroLote;
            dest.LoteRps.IdentificacaoPrestador = new nfse_agili_blue.tcIdentificacaoPrestador();
            // Item receives the key stored for this CNPJ in integrador_nfse.xml, or an empty
            // string when none is configured.
            dest.LoteRps.IdentificacaoPrestador.Item = BuscaChaveConfigurador(orig.LoteRps.CpfCnpj.Item);
            dest.LoteRps.IdentificacaoPrestador.CpfCnpj = new nfse_agili_blue.tcCpfCnpj();
            // The source choice value is tested against 0: 0 maps to Cnpj and any other value maps
            // to Cpf.
            dest.LoteRps.IdentificacaoPrestador.CpfCnpj.ItemElementName = orig.LoteRps.CpfCnpj.ItemElementName == 0 ? nfse_agili_blue.ItemChoiceType1.Cnpj : nfse_agili_blue.ItemChoiceType1.Cpf;
            dest.LoteRps.IdentificacaoPrestador.CpfCnpj.Item = orig.LoteRps.CpfCnpj.Item;
            dest.LoteRps.IdentificacaoPrestador.InscricaoMunicipal = orig.LoteRps.InscricaoMunicipal;
            dest.LoteRps.QuantidadeRps = orig.LoteRps.QuantidadeRps;
            dest.LoteRps.ListaRps = new nfse_agili_blue.tcDeclaracaoPrestacaoServico[dest.LoteRps.QuantidadeRps];

            for (int i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {
                dest.LoteRps.ListaRps[i] = new nfse_agili_blue.tcDeclaracaoPrestacaoServico();
                nfse_agili_blue.tcDeclaracaoPrestacaoServico t = dest.LoteRps.ListaRps[i];
                t.Rps = new nfse_agili_blue.tcRps();
                nfse_agili_blue.tcRps r = t.Rps;
                nfsetipos.tcInfRps r1 = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps;
                nfsetipos.tcInfDeclaracaoPrestacaoServico t1 = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                nfsetipos.tcDadosServico t2 = t1.Servico;
                nfsetipos.tcDadosTomador t3 = t1.Tomador;

                r.IdentificacaoRps = new nfse_agili_blue.tcIdentificacaoRps();
                r.IdentificacaoRps.Numero = r1.IdentificacaoRps.Numero;
                r.IdentificacaoRps.Serie = r1.IdentificacaoRps.Serie;
                r.IdentificacaoRps.Tipo = TipoRps(r1.IdentificacaoRps.Tipo);
                r.DataEmissao = r1.DataEmissao;

                t.IdentificacaoPrestador = new nfse_agili_blue.tcIdentificacaoPrestador();
                t.IdentificacaoPrestador.Item = BuscaChaveConfigurador(orig.LoteRps.CpfCnpj.Item);
                t.IdentificacaoPrestador.CpfCnpj = new nfse_agili_blue.tcCpfCnpj();
                t.IdentificacaoPrestador.CpfCnpj.ItemElementName = t1.Prestador.CpfCnpj.ItemElementName == 0 ? nfse_agili_blue.ItemChoiceType1.Cnpj : nfse_agili_blue.ItemChoiceType1.Cpf;
                t.IdentificacaoPrestador.CpfCnpj.Item = t1.Prestador.CpfCnpj.Item;
                t.IdentificacaoPrestador.InscricaoMunicipal = t1.Prestador.InscricaoMunicipal;

                t.DadosTomador = new nfse_agili_blue.tcDadosTomador();
                nfse_agili_blue.tcDadosTomador dTomador = t.DadosTomador;

                // A null Tomador leaves DadosTomador as an empty object. When it is present, its
                // IdentificacaoTomador, Endereco and Contato are dereferenced without null checks,
                // so those must be set.
                if (t3 != null)
                {
                    dTomador.IdentificacaoTomador = new nfse_agili_blue.tcIdentificacaoTomador();
                    nfse_agili_blue.tcIdentificacaoTomador tTomador = dTomador.IdentificacaoTomador;
                    tTomador.CpfCnpj = new nfse_agili_blue.tcCpfCnpj();
                    tTomador.CpfCnpj.ItemElementName = t3.IdentificacaoTomador.CpfCnpj.ItemElementName == 0 ? nfse_agili_blue.ItemChoiceType1.Cnpj : nfse_agili_blue.ItemChoiceType1.Cpf;
                    tTomador.CpfCnpj.Item = t3.IdentificacaoTomador.CpfCnpj.Item;
                    if (t3.IdentificacaoTomador.InscricaoMunicipal != null)
                    {
                        tTomador.InscricaoMunicipal = t3.IdentificacaoTomador.InscricaoMunicipal;
                    }
                    dTomador.RazaoSocial = t3.RazaoSocial;
                    // LocalEndereco is fixed to 1 and TipoLogradouro to "RUA", whatever the source
                    // address holds.
                    dTomador.LocalEndereco = 1;

                    nfse_agili_blue.tcEndereco endereco = new nfse_agili_blue.tcEndereco();
                    endereco.TipoLogradouro = "RUA";
                    endereco.Logradouro = t3.Endereco.Endereco;
                    if (t3.Endereco.Complemento != null)
                        endereco.Complemento = t3.Endereco.Complemento;

                    // A non-numeric house number moves into the complement. "S/N" gives Numero "0"
                    // and appends "(S/N)" after any existing complement, so "Bloco B" becomes
                    // "Bloco B(S/N)". A null complement yields just "(S/N)".
                    int numero;
                    if (Int32.TryParse(t3.Endereco.Numero, out numero))
                    {
                        endereco.Numero = t3.Endereco.Numero;
                    }
                    else
                    {
                        endereco.Numero = "0";
                        endereco.Complemento = endereco.Complemento + "(" + t3.Endereco.Numero + ")";
                    }
                    endereco.Bairro = t3.Endereco.Bairro;
                    endereco.Municipio = new nfse_agili_blue.tcIdentificacaoMunicipio();
                    endereco.Municipio.CodigoMunicipioIBGE = Convert.ToString(t3.Endereco.CodigoMunicipio);
                    endereco.Municipio.Uf = t3.Endereco.Uf;
                    endereco.Pais = new nfse_agili_blue.tcIdentificacaoPais();
                    // The country code comes from the first service complement for every RPS, so
                    // ComplementoServicos must not be empty; a null code falls back to the fixed
                    // value.
                    if (envio.ComplementoServicos[0].Servico.CodigoPais != null)
                        endereco.Pais.CodigoPaisBacen = envio.ComplementoServicos[0].Servico.CodigoPais;
                    else
                        endereco.Pais.CodigoPaisBacen = "1058";
                    endereco.Cep = t3.Endereco.Cep;
                    dTomador.Item = endereco;

                    dTomador.Contato = new nfse_agili_blue.tcContato();
                    if (t1.Tomador.Contato.Email != null)
                        dTomador.Contato.Email = t1.Tomador.Contato.Email;
                    if (t1.Tomador.Contato.Telefone != null)
                        dTomador.Contato.Telefone = t1.Tomador.Contato.Telefone;

                    // Every complement with the same series and number is checked. When several
                    // match, the last non-empty state registration wins, trimmed. An empty one is
                    // skipped so no empty InscricaoEstadual element is produced.
                    for (int j = 0; j < envio.ComplementoRps.Length; j++)
                    {
                        if (envio.ComplementoRps[j].IdentificacaoRps.Serie == r1.IdentificacaoRps.Serie &&
                            envio.ComplementoRps[j].IdentificacaoRps.Numero == r1.IdentificacaoRps.Numero)
                        {
                            if (envio.ComplementoRps[j].InscricaoEstadualTomador != null && !(envio.ComplementoRps[j].InscricaoEstadualTomador.Equals("")))
                            {
                                dTomador.InscricaoEstadual = envio.ComplementoRps[j].InscricaoEstadualTomador.Trim();
                            }
                        }
                    }
                }

                // Observations from all matching complements are concatenated in array order with
                // no separator. This runs whether or not a Tomador exists.
                for (int j = 0; j < envio.ComplementoRps.Length; j++)
                {
                    if (envio.ComplementoRps[j].IdentificacaoRps.Serie == r1.IdentificacaoRps.Serie &&
                        envio.ComplementoRps[j].IdentificacaoRps.Numero == r1.IdentificacaoRps.Numero)
                    {
                        if (envio.ComplementoRps[j].Observacao != null && envio.ComplementoRps[j].Observacao != "")
                        {
                            t.Observacao = t.Observacao + envio.ComplementoRps[j].Observacao;
                        }
                    }
                }

                // The regime code is negated into text, so 3 becomes "-3". Zero or negative values
                // leave RegimeEspecialTributacao null, and the element is omitted.
                if (t1.RegimeEspecialTributacao > 0)
                {
                    t.RegimeEspecialTributacao = new nfse_agili_blue.tcRegimeEspecialTributacao();
                    t.RegimeEspecialTributacao.Codigo = (t1.RegimeEspecialTributacao * -1).ToString();
                }

                t.OptanteMEISimei = 0;

                // For a Simples Nacional provider, a source regime of 5, already turned into "-5"
                // above, is replaced by "-7" and OptanteMEISimei becomes 1; every other case keeps
                // OptanteMEISimei at 0. Any OptanteSimplesNacional other than 1 is sent as 0.
                if (t1.OptanteSimplesNacional == 1)
                {
                    t.OptanteSimplesNacional = t1.OptanteSimplesNacional;
                    if (t.RegimeEspecialTributacao != null && t.RegimeEspecialTributacao.Codigo == "-5")
                    {
                        t.RegimeEspecialTributacao.Codigo = "-7";
                        t.OptanteMEISimei = 1;
                    }
                }
                else
                {
                    t.OptanteSimplesNacional = 0;
                }

                // Only 1 counts as retained; 2 or any other value becomes 0. ResponsavelISSQN then
                // defaults to "-3" and switches only for the retained case.
                if (t2.IssRetido == 1)
                    t.ISSQNRetido = t2.IssRetido;
                else
                    t.ISSQNRetido = 0;

                t.ResponsavelISSQN = new nfse_agili_blue.tcResponsavelISSQN();
                t.ResponsavelISSQN.Codigo = "-3";
                if (t.ISSQNRetido == 1)
                {
                    t.ResponsavelISSQN.Codigo = "-1"; //Prefeitura
                }

                // On the lot path the ISS value is always sent as the amount to collect, and also
                // as the calculated amount when ISS is not retained.
                t.ValorISSQNRecolherSpecified = t2.Valores.ValorIssSpecified;
                t.ValorISSQNRecolher = t2.Valores.ValorIss;

                if (t.ISSQNRetido == 0)
                {
                    t.ValorISSQNCalculadoSpecified = t2.Valores.ValorIssSpecified;
                    t.ValorISSQNCalculado = t2.Valores.ValorIss;
                }

                // A setting of "sim", in any letter case and with surrounding blanks, sends the
                // service list item as the economic activity; any other answer sends the municipal
                // taxation code instead. The same flag later decides whether each service line
                // carries CodigoCnae and ItemLei116.
                string utilItemLei = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "UtilizaItemLei116AtividadeEconomica").Trim().ToLower();
                if (utilItemLei == "sim")
                {
                    t.ItemLei116AtividadeEconomica = t2.ItemListaServico;
                }
                else
                {
                    t.CodigoAtividadeEconomica = t2.CodigoTributacaoMunicipio;
                }

                // Municipality code of the provider's own address, used only to choose which code
                // goes into each service line's CodigoCnae.
                int ibgeResponsavelDpsXml = envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio;
                t.ExigibilidadeISSQN = new nfse_agili_blue.tcExigibilidadeISSQN();
                // Exigibility is negated the same way as the regime: 1 becomes "-1".
                t.ExigibilidadeISSQN.Codigo = Convert.ToString(t2.ExigibilidadeISS * -1);

                // vDescTot adds both discount kinds when flagged. Example: 30 conditioned plus 20
                // unconditioned gives 50, which becomes ValorDescontos and is subtracted from the
                // ISS base.
                decimal vDescTot = 0;

                t.MunicipioIncidencia = new nfse_agili_blue.tcIdentificacaoMunicipioIncidencia();
                t.MunicipioIncidencia.CodigoMunicipioIBGE = Convert.ToString(t2.CodigoMunicipio);
                t.ValorServicos = t2.Valores.ValorServicos;
                t.ValorLiquido = t.ValorServicos;

                if (t2.Valores.DescontoCondicionadoSpecified)
                    vDescTot += t2.Valores.DescontoCondicionado;
                if (t2.Valores.DescontoIncondicionadoSpecified)
                    vDescTot += t2.Valores.DescontoIncondicionado;

                if (vDescTot != 0)
                {
                    t.ValorDescontosSpecified = true;
                    t.ValorDescontos = vDescTot;
                }

                t.ValorPisSpecified = t2.Valores.ValorPisSpecified;
                t.ValorPis = t2.Valores.ValorPis;
                t.ValorCofinsSpecified = t2.Valores.ValorCofinsSpecified;
                t.ValorCofins = t2.Valores.ValorCofins;
                t.ValorInssSpecified = t2.Valores.ValorInssSpecified;
                t.ValorInss = t2.Valores.ValorInss;
                t.ValorIrrfSpecified = t2.Valores.ValorIrSpecified;
                t.ValorIrrf = t2.Valores.ValorIr;
                t.ValorCsllSpecified = t2.Valores.ValorCsllSpecified;
                t.ValorCsll = t2.Valores.ValorCsll;
                t.ValorOutrasRetencoesSpecified = t2.Valores.OutrasRetencoesSpecified;
                t.ValorOutrasRetencoes = t2.Valores.OutrasRetencoes;

                // Worked example: services of 1000 with PIS 6.50, COFINS 30 and no other
                // withholdings give 963.50. Discounts of 50 bring it to 913.50. If ISS is retained
                // with an ISS value of 20, the final net is 893.50, and the calculation base is
                // 1000 minus 50, that is 950. Unflagged withholdings still enter the sum with
                // whatever value they hold.
                t.ValorLiquido = t.ValorLiquido - (t.ValorPis + t.ValorCofins + t.ValorInss + t.ValorIrrf + t.ValorCsll + t.ValorOutrasRetencoes);

                if (t.ValorDescontos != 0)
                    t.ValorLiquido -= t.ValorDescontos;

                t.AliquotaISSQNSpecified = t2.Valores.AliquotaSpecified;
                t.AliquotaISSQN = t2.Valores.Aliquota;

                t.ValorBaseCalculoISSQNSpecified = true;
                t.ValorBaseCalculoISSQN = t2.Valores.ValorServicos - vDescTot;

                if (t.ISSQNRetido == 1)
                    t.ValorLiquido -= t.ValorISSQNRecolher;

                // The first pass counts the service complements belonging to this RPS so the array
                // has exactly that size. The second pass fills it in the same order, using k as
                // the write index.
                int totalServ = 0;
                for (int j = 0; j < envio.ComplementoServicos.Length; j++)
                {
                    if (envio.ComplementoServicos[j].IdentificacaoRps.Serie == r1.IdentificacaoRps.Serie &&
                        envio.ComplementoServicos[j].IdentificacaoRps.Numero == r1.IdentificacaoRps.Numero)
                    {
                        totalServ++;
                    }
                }
                t.ListaServico = new nfse_agili_blue.tcDadosServico[totalServ];

                int k = -1;
                // This flag is read with the CNPJ from ComplementoLote, while the other settings
                // in this method use the lot CNPJ.
                string calculaAutomaticoValor = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ComplementoLote.DadosPrestador.IdentificacaoPrestador.CpfCnpj.Item, "ValidaQuantidadeValorUnitario").Trim().ToLower();
                for (int j = 0; j < envio.ComplementoServicos.Length; j++)
                {
                    if (envio.ComplementoServicos[j].IdentificacaoRps.Serie == r1.IdentificacaoRps.Serie &&
                        envio.ComplementoServicos[j].IdentificacaoRps.Numero == r1.IdentificacaoRps.Numero)
                    {
                        k++;
                        t.ListaServico[k] = new nfse_agili_blue.tcDadosServico();
                        if (envio.ComplementoServicos[j].Servico.Discriminacao != null && envio.ComplementoServicos[j].Servico.Discriminacao != "")
                        {
                            t.ListaServico[k].Discriminacao = envio.ComplementoServicos[j].Servico.Discriminacao;
                        }
                        // When the activity flag is not "sim", each line gets a CNAE and its own
                        // list item. CodigoCnaeSpecified is set on the shared source t2, which
                        // every line of this RPS reads.
                        if (utilItemLei != "sim")
                        {
                            t2.CodigoCnaeSpecified = true;
                            if (ibgeResponsavelDpsXml == 1100023) //ibge prestador Ariquemes
                                t.ListaServico[k].CodigoCnae = t2.CodigoTributacaoMunicipio; //enviando cod antigo direto, porque enviando cnae nao calcula imposto corretamente
                            else
                                t.ListaServico[k].CodigoCnae = t2.CodigoCnae.ToString();
                            t.ListaServico[k].ItemLei116 = envio.ComplementoServicos[j].Servico.ItemListaServico;
                        }

                        t.ListaServico[k].Quantidade = envio.ComplementoServicos[j].Quantidade;

                        // Line discounts are gated by the flags on the RPS totals but take their
                        // amounts from the line's own Valores. A line discount of a given kind is
                        // therefore sent only when the RPS-level discount of that kind is flagged.
                        decimal vDesc = 0;
                        if (t2.Valores.DescontoCondicionadoSpecified)
                            vDesc += envio.ComplementoServicos[j].Servico.Valores.DescontoCondicionado;
                        if (t2.Valores.DescontoIncondicionadoSpecified)
                            vDesc += envio.ComplementoServicos[j].Servico.Valores.DescontoIncondicionado;
                        // A line value of 0 falls back to ValorUnitario.
                        if (envio.ComplementoServicos[j].Servico.Valores.ValorServicos != 0) // verificação devido False validar valor unitario para que a são seja utilizado o valor total quando Agrupar = False.
                        {
                            t.ListaServico[k].ValorServico = envio.ComplementoServicos[j].Servico.Valores.ValorServicos;
                        }
                        else
                        {
                            t.ListaServico[k].ValorServico = envio.ComplementoServicos[j].ValorUnitario;
                        }
                        if (vDesc != 0)
                        {
                            t.ListaServico[k].ValorDescontoSpecified = true;
                            t.ListaServico[k].ValorDesconto = vDesc;
                        }

                        // With ValidaQuantidadeValorUnitario set to "sim", a line whose quantity
                        // times unit price differs from the whole RPS total is sent as quantity 1
                        // at its line value. Example: 3 × 100 = 300 against a total of 350
                        // differs, so the line is rewritten. A single line of 2 × 500 against 1000
                        // is left as is.
                        if (calculaAutomaticoValor == "sim")
                        {
                            if (t.ListaServico[k].Quantidade * envio.ComplementoServicos[j].ValorUnitario != t.ValorServicos)
                            {
                                t.ListaServico[k].Quantidade = 1;
                                t.ListaServico[k].ValorUnitario = t.ListaServico[k].ValorServico;
                                t.ListaServico[k].ValorUnitarioSpecified = true;
                            }
                        }

                        // The declaration's version is set only inside the match, so an RPS with
                        // no matching service complement is sent without it.
                        t.Versao = "1.00";
                    }
                }
            }//fim rps for

            dest.Versao = "1.00";

            return dest;
        }

        /// <summary>
        /// Builds the single GerarNfse request from the first entry of ListaRps; any further
        /// entries are not read. Most mapping mirrors ConverteEnviarLoteRpsEnvio, with four
        /// differences. The amount to collect is zeroed when ISS is not retained. EnviaCNAE can add
        /// a CNAE. DefineQuantidadeValorUnitario can force quantity 1. The service array covers
        /// every complement rather than only the matching ones.
        /// </summary>
        public nfse_agili_blue.GerarNfseEnvio ConverteGerarNfseEnvio(BeltaroEnviarLoteRpsEnvio envio)
        {
            nfsetipos.EnviarLoteRpsEnvio orig = envio.EnviarLoteRpsEnvio;

            nfse_agili_blue.GerarNfseEnvio dest = new nfse_agili_blue.GerarNfseEnvio();
            dest.DeclaracaoPrestacaoServico = new nfse_agili_blue.tcDeclaracaoPrestacaoServico();
            nfse_agili_blue.tcDeclaracaoPrestacaoServico t = dest.DeclaracaoPrestacaoServico;
            t.Rps = new nfse_agili_blue.tcRps();
            nfse_agili_blue.tcRps r = t.Rps;
            nfsetipos.tcInfRps r1 = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps;
            nfsetipos.tcInfDeclaracaoPrestacaoServico t1 = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;
            nfsetipos.tcDadosServico t2 = t1.Servico;
            nfsetipos.tcDadosTomador t3 = t1.Tomador;

            r.IdentificacaoRps = new nfse_agili_blue.tcIdentificacaoRps();
            r.IdentificacaoRps.Numero = r1.IdentificacaoRps.Numero;
            r.IdentificacaoRps.Serie = r1.IdentificacaoRps.Serie;
            r.IdentificacaoRps.Tipo = TipoRps(r1.IdentificacaoRps.Tipo);
            r.DataEmissao = r1.DataEmissao;

            t.IdentificacaoPrestador = new nfse_agili_blue.tcIdentificacaoPrestador();
            t.IdentificacaoPrestador.Item = BuscaChaveConfigurador(orig.LoteRps.CpfCnpj.Item);
            t.IdentificacaoPrestador.CpfCnpj = new nfse_agili_blue.tcCpfCnpj();
            t.IdentificacaoPrestador.CpfCnpj.ItemElementName = t1.Prestador.CpfCnpj.ItemElementName == 0 ? nfse_agili_blue.ItemChoiceType1.Cnpj : nfse_agili_blue.ItemChoiceType1.Cpf;
            t.IdentificacaoPrestador.CpfCnpj.Item = t1.Prestador.CpfCnpj.Item;
            t.IdentificacaoPrestador.InscricaoMunicipal = t1.Prestador.InscricaoMunicipal;

            // Same provider lookup as the lot path, but UnidadeGestora sits on the outer
            // GerarNfseEnvio rather than on a lot.
            dest.UnidadeGestora = CnpjPrefeitura(orig.LoteRps.CpfCnpj.Item);

            t.DadosTomador = new nfse_agili_blue.tcDadosTomador();
            nfse_agili_blue.tcDadosTomador tom = t.DadosTomador;

            if (t3 != null)
            {
                tom.IdentificacaoTomador = new nfse_agili_blue.tcIdentificacaoTomador();
                nfse_agili_blue.tcIdentificacaoTomador tTomador = tom.IdentificacaoTomador;
                tTomador.CpfCnpj = new nfse_agili_blue.tcCpfCnpj();
                tTomador.CpfCnpj.ItemElementName = t3.IdentificacaoTomador.CpfCnpj.ItemElementName == 0 ? nfse_agili_blue.ItemChoiceType1.Cnpj : nfse_agili_blue.ItemChoiceType1.Cpf;
                tTomador.CpfCnpj.Item = t3.IdentificacaoTomador.CpfCnpj.Item;
                if (t3.IdentificacaoTomador.InscricaoMunicipal != null)
                {
                    tTomador.InscricaoMunicipal = t3.IdentificacaoTomador.InscricaoMunicipal;
                }
                tom.RazaoSocial = t3.RazaoSocial;
                tom.LocalEndereco = 1;

                nfse_agili_blue.tcEndereco enderTom = new nfse_agili_blue.tcEndereco();
                enderTom.TipoLogradouro = "RUA";
                enderTom.Logradouro = t3.Endereco.Endereco;
                if (t3.Endereco.Complemento != null)
                    enderTom.Complemento = t3.Endereco.Complemento;

                int numero;
                if (Int32.TryParse(t3.Endereco.Numero, out numero))
                {
                    enderTom.Numero = t3.Endereco.Numero;
                }
                else
                {
                    enderTom.Numero = "0";
                    enderTom.Complemento = enderTom.Complemento + "(" + t3.Endereco.Numero + ")";
                }
                enderTom.Bairro = t3.Endereco.Bairro;
                enderTom.Municipio = new nfse_agili_blue.tcIdentificacaoMunicipio();
                enderTom.Municipio.CodigoMunicipioIBGE = Convert.ToString(t3.Endereco.CodigoMunicipio);
                enderTom.Municipio.Uf = t3.Endereco.Uf;
                enderTom.Pais = new nfse_agili_blue.tcIdentificacaoPais();
                if (envio.ComplementoServicos[0].Servico.CodigoPais != null)
                    enderTom.Pais.CodigoPaisBacen = envio.ComplementoServicos[0].Servico.CodigoPais;
                else
                    enderTom.Pais.CodigoPaisBacen = "1058";
                enderTom.Cep = t3.Endereco.Cep;
                tom.Item = enderTom;

                tom.Contato = new nfse_agili_blue.tcContato();
                if (t1.Tomador.Contato.Email != null)
                    tom.Contato.Email = t1.Tomador.Contato.Email;
                if (t1.Tomador.Contato.Telefone != null)
                    tom.Contato.Telefone = t1.Tomador.Contato.Telefone;

                for (int j = 0; j < envio.ComplementoRps.Length; j++)
                {
                    if (envio.ComplementoRps[j].IdentificacaoRps.Serie == r1.IdentificacaoRps.Serie &&
                        envio.ComplementoRps[j].IdentificacaoRps.Numero == r1.IdentificacaoRps.Numero)
                    {
                        if (envio.ComplementoRps[j].InscricaoEstadualTomador != null && !(envio.ComplementoRps[j].InscricaoEstadualTomador.Equals("")))
                        {
                            tom.InscricaoEstadual = envio.ComplementoRps[j].InscricaoEstadualTomador.Trim();
                        }
                    }
                }
            }

            for (int j = 0; j < envio.ComplementoRps.Length; j++)
            {
                if (envio.ComplementoRps[j].IdentificacaoRps.Serie == r1.IdentificacaoRps.Serie &&
                    envio.ComplementoRps[j].IdentificacaoRps.Numero == r1.IdentificacaoRps.Numero)
                {
                    if (envio.ComplementoRps[j].Observacao != null && envio.ComplementoRps[j].Observacao != "")
                    {
                        t.Observacao = t.Observacao + envio.ComplementoRps[j].Observacao;
                    }
                }
            }

            if (t1.RegimeEspecialTributacao > 0)
            {
                t.RegimeEspecialTributacao = new nfse_agili_blue.tcRegimeEspecialTributacao();
                t.RegimeEspecialTributacao.Codigo = (t1.RegimeEspecialTributacao * -1).ToString();
            }

            t.OptanteMEISimei = 0;

            if (t1.OptanteSimplesNacional == 1)
            {
                t.OptanteSimplesNacional = t1.OptanteSimplesNacional;
                if (t.RegimeEspecialTributacao != null && t.RegimeEspecialTributacao.Codigo == "-5")
                {
                    t.RegimeEspecialTributacao.Codigo = "-7";
                    t.OptanteMEISimei = 1;
                }
            }
            else
            {
                t.OptanteSimplesNacional = 0;
            }

            if (t2.IssRetido == 1)
                t.ISSQNRetido = t2.IssRetido;
            else
                t.ISSQNRetido = 0;

            t.ResponsavelISSQN = new nfse_agili_blue.tcResponsavelISSQN();
            t.ResponsavelISSQN.Codigo = "-3";
            if (t.ISSQNRetido == 1)
            {
                t.ResponsavelISSQN.Codigo = "-1"; //Prefeitura
            }

            t.ValorISSQNRecolherSpecified = t2.Valores.ValorIssSpecified;
            t.ValorISSQNRecolher = t2.Valores.ValorIss;

            if (t.ISSQNRetido == 0)
            {
                t.ValorISSQNCalculadoSpecified = t2.Valores.ValorIssSpecified;
                t.ValorISSQNCalculado = t2.Valores.ValorIss;

                // On this path the amount to collect is zeroed when ISS is not retained. An ISS of
                // 20 not retained is sent as calculated 20 and to-collect 0.00. When retained, the
                // 20 stays as to-collect and is subtracted from the net value below.
                t.ValorISSQNRecolher = 0.00M;
            }

            string utilItemLei = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "UtilizaItemLei116AtividadeEconomica").Trim().ToLower();
            // EnviaCNAE only matters when the activity flag is "sim"; it then adds the plain CNAE
            // to each matching line, without the list item.
            string enviaCNAE = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "EnviaCNAE").Trim().ToLower();
            if (utilItemLei == "sim")
            {
                t.ItemLei116AtividadeEconomica = t2.ItemListaServico;
            }
            else
            {
                t.CodigoAtividadeEconomica = t2.CodigoTributacaoMunicipio;
            }

            int ibgeResponsavelDpsXml = envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio;
            t.ExigibilidadeISSQN = new nfse_agili_blue.tcExigibilidadeISSQN();
            t.ExigibilidadeISSQN.Codigo = Convert.ToString(t2.ExigibilidadeISS * -1);

            decimal vDescTot = 0;

            t.MunicipioIncidencia = new nfse_agili_blue.tcIdentificacaoMunicipioIncidencia();
            t.MunicipioIncidencia.CodigoMunicipioIBGE = Convert.ToString(t2.CodigoMunicipio);
            t.ValorServicos = t2.Valores.ValorServicos;
            t.ValorLiquido = t.ValorServicos;

            if (t2.Valores.DescontoCondicionadoSpecified)
                vDescTot += t2.Valores.DescontoCondicionado;
            if (t2.Valores.DescontoIncondicionadoSpecified)
                vDescTot += t2.Valores.DescontoIncondicionado;

            if (vDescTot != 0)
            {
                t.ValorDescontosSpecified = true;
                t.ValorDescontos = vDescTot;
            }

            t.ValorPisSpecified = t2.Valores.ValorPisSpecified;
            t.ValorPis = t2.Valores.ValorPis;
            t.ValorCofinsSpecified = t2.Valores.ValorCofinsSpecified;
            t.ValorCofins = t2.Valores.ValorCofins;
            t.ValorInssSpecified = t2.Valores.ValorInssSpecified;
            t.ValorInss = t2.Valores.ValorInss;
            t.ValorIrrfSpecified = t2.Valores.ValorIrSpecified;
            t.ValorIrrf = t2.Valores.ValorIr;
            t.ValorCsllSpecified = t2.Valores.ValorCsllSpecified;
            t.ValorCsll = t2.Valores.ValorCsll;
            t.ValorOutrasRetencoesSpecified = t2.Valores.OutrasRetencoesSpecified;
            t.ValorOutrasRetencoes = t2.Valores.OutrasRetencoes;

            t.ValorLiquido = t.ValorLiquido - (t.ValorPis + t.ValorCofins + t.ValorInss + t.ValorIrrf + t.ValorCsll + t.ValorOutrasRetencoes);

            if (t.ValorDescontos != 0)
                t.ValorLiquido -= t.ValorDescontos;

            t.AliquotaISSQNSpecified = t2.Valores.AliquotaSpecified;
            t.AliquotaISSQN = t2.Valores.Aliquota;

            t.ValorBaseCalculoISSQNSpecified = true;
            t.ValorBaseCalculoISSQN = t2.Valores.ValorServicos - vDescTot;

            if (t.ISSQNRetido == 1)
                t.ValorLiquido -= t.ValorISSQNRecolher;

            string calculaAutomaticoValor = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ComplementoLote.DadosPrestador.IdentificacaoPrestador.CpfCnpj.Item, "ValidaQuantidadeValorUnitario").Trim().ToLower();
            // The array has one slot per service complement regardless of RPS, and every slot
            // first gets an empty tcDadosServico. Only slots whose series and number match this
            // RPS are filled, so j is the complement index. Example: complements for RPS 10, 11
            // and 10 give three entries, with the middle one empty.
            t.ListaServico = new nfse_agili_blue.tcDadosServico[envio.ComplementoServicos.Length];
            for (int j = 0; j < envio.ComplementoServicos.Length; j++)
            {
                t.ListaServico[j] = new nfse_agili_blue.tcDadosServico();
                if (envio.ComplementoServicos[j].IdentificacaoRps.Serie == r1.IdentificacaoRps.Serie &&
                    envio.ComplementoServicos[j].IdentificacaoRps.Numero == r1.IdentificacaoRps.Numero)
                {
                    if (envio.ComplementoServicos[j].Servico.Discriminacao != null && envio.ComplementoServicos[j].Servico.Discriminacao != "")
                    {
                        t.ListaServico[j].Discriminacao = envio.ComplementoServicos[j].Servico.Discriminacao;
                    }
                    if (utilItemLei != "sim")
                    {
                        t2.CodigoCnaeSpecified = true;
                        if (ibgeResponsavelDpsXml == 1100023) //ibge prestador Ariquemes
                            t.ListaServico[j].CodigoCnae = t2.CodigoTributacaoMunicipio; //enviando cod antigo direto, porque enviando cnae nao calcula imposto corretamente
                        else
                            t.ListaServico[j].CodigoCnae = t2.CodigoCnae.ToString();
                        t.ListaServico[j].ItemLei116 = envio.ComplementoServicos[j].Servico.ItemListaServico;
                    }
                    else
                    {
                        if (enviaCNAE == "sim")
                        {
                            t2.CodigoCnaeSpecified = true;
                            t.ListaServico[j].CodigoCnae = t2.CodigoCnae.ToString();
                        }
                    }

                    t.ListaServico[j].Quantidade = envio.ComplementoServicos[j].Quantidade;

                    decimal vDesc = 0;
                    if (t2.Valores.DescontoCondicionadoSpecified)
                        vDesc += envio.ComplementoServicos[j].Servico.Valores.DescontoCondicionado;
                    if (t2.Valores.DescontoIncondicionadoSpecified)
                        vDesc += envio.ComplementoServicos[j].Servico.Valores.DescontoIncondicionado;
                    if (envio.ComplementoServicos[j].Servico.Valores.ValorServicos != 0) // verificação devido False validar valor unitario para que a são seja utilizado o valor total quando Agrupar = False.
                    {
                        t.ListaServico[j].ValorServico = envio.ComplementoServicos[j].Servico.Valores.ValorServicos;
                    }
                    else
                    {
                        t.ListaServico[j].ValorServico = envio.ComplementoServicos[j].ValorUnitario;
                    }
                    if (vDesc != 0)
                    {
                        t.ListaServico[j].ValorDescontoSpecified = true;
                        t.ListaServico[j].ValorDesconto = vDesc;
                    }

                    // This setting is read again for each matching line. "sim" forces quantity 1
                    // and a unit price equal to the line value even when the product check passes,
                    // so 4 × 25 against a total of 100 is still rewritten.
                    string utilValorUnitarioAdiciona = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "defineQuantidadeValorUnitario").Trim().ToLower();
                    if (calculaAutomaticoValor == "sim" || utilValorUnitarioAdiciona == "sim")
                    {
                        if (t.ListaServico[j].Quantidade * envio.ComplementoServicos[j].ValorUnitario != t.ValorServicos
                            || utilValorUnitarioAdiciona == "sim")
                        {
                            t.ListaServico[j].Quantidade = 1;
                            t.ListaServico[j].ValorUnitario = t.ListaServico[j].ValorServico;
                            t.ListaServico[j].ValorUnitarioSpecified = true;
                        }
                    }
                }
            }

            t.Versao = "1.00";

            return dest;
        }

        #region Converte Respostas

        /// <summary>
        /// Converts the GerarNfse reply with a fixed precedence. A CodigoErro element wins and
        /// yields one message from the first code and the first MensagemErro. Otherwise any
        /// MensagemRetorno yields a message list. Otherwise the reply is treated as an issued note.
        /// Any parse or lookup failure lands in the catch, which logs and returns E99 with the raw
        /// reply escaped into Correcao.
        /// </summary>
        public string converteGerarNfseResposta(string respostaagili_blue, nfsetipos.BeltaroEnviarLoteRpsEnvio envio)
        {
            string retorno = "";
            System.Xml.XmlDocument docretorno = new System.Xml.XmlDocument();
            System.Xml.XmlNodeList listaRetdataEmissao = null;
            System.Xml.XmlNodeList listaRetNumero = null;
            System.Xml.XmlNodeList listaRetMsg = null;
            System.Xml.XmlNodeList listaRetErr = null;
            System.Xml.XmlNodeList listaRetErrMsg = null;

            try
            {
                docretorno.LoadXml(respostaagili_blue);
                listaRetdataEmissao = docretorno.GetElementsByTagName("DataEmissao", "*");
                listaRetNumero = docretorno.GetElementsByTagName("IdentificacaoRps", "*");
                listaRetMsg = docretorno.GetElementsByTagName("MensagemRetorno", "*");
                listaRetErr = docretorno.GetElementsByTagName("CodigoErro", "*");
                listaRetErrMsg = docretorno.GetElementsByTagName("MensagemErro", "*");

                if (listaRetErr != null && listaRetErr.Count > 0)
                {
                    retorno = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>" + listaRetErr[0].InnerText + "</Codigo>"
                        + "<Mensagem>" + listaRetErrMsg[0].InnerText + "</Mensagem><Correcao></Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
                }
                else
                {
                    if (listaRetMsg != null && listaRetMsg.Count > 0)
                    {
                        // Repeats the lookup above with the same arguments, so the list is
                        // unchanged.
                        listaRetMsg = docretorno.GetElementsByTagName("MensagemRetorno", "*");

                        string mensagem = "";
                        foreach (XmlNode item in listaRetMsg)
                        {
                            mensagem = mensagem + "<MensagemRetorno>"
                                                + "<Codigo>" + item.ChildNodes.Item(0).InnerText + "</Codigo>"
                                                + "<Mensagem>" + item.ChildNodes.Item(1).InnerText + "</Mensagem>"
                                                + "<Correcao>" + item.ChildNodes.Item(2).InnerText + "</Correcao>"
                                              + "</MensagemRetorno>";
                        }

                        retorno = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                        + "<ListaMensagemRetorno>"
                                            + mensagem
                                        + "</ListaMensagemRetorno>"
                                        + "</EnviarLoteRpsResposta>";
                    }
                    else
                    {
                        // The protocol joins the lot CNPJ and the first three children of the
                        // first IdentificacaoRps with dots. Example: "11111111000111" with
                        // children 15, 1 and -2 gives "11111111000111.15.1.-2", which
                        // BeltaroConsultarLoteRps later recognizes by its three or more parts.
                        string protocolo = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + listaRetNumero[0].ChildNodes[0].InnerText + "." + listaRetNumero[0].ChildNodes[1].InnerText + "." + listaRetNumero[0].ChildNodes[2].InnerText;
                        // The raw reply is stored under the protocol name. GravaArquivo keeps an
                        // existing file, so a repeated protocol leaves the first reply in place.
                        GravaArquivo(respostaagili_blue, protocolo);

                        // This operation returns no lot number, so the request's number is echoed
                        // and the note's first DataEmissao serves as the receipt date.
                        retorno = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                        + "<NumeroLote>" + envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote + "</NumeroLote>"
                                        + "<DataRecebimento>" + listaRetdataEmissao[0].InnerText + "</DataRecebimento>"
                                        + "<Protocolo>" + protocolo + "</Protocolo>"
                                        + "</EnviarLoteRpsResposta>";
                    }
                }
            }
            catch (Exception ex)
            {
                nfsecomum.Log.WriteLine("ERRO converteGerarNfseResposta: " + respostaagili_blue + "\n" + ex);
                retorno = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                + "<ListaMensagemRetorno>"
                                    + "<MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_agili_blue</Mensagem><Correcao>" + System.Security.SecurityElement.Escape(respostaagili_blue) + "</Correcao></MensagemRetorno>"
                                + "</ListaMensagemRetorno>"
                                + "</EnviarLoteRpsResposta>";
            }

            return retorno;
        }
        #endregion Converte Respostas

        #region ConverteConsultarNfseFaixaEnvio
        /// <summary>
        /// Builds the range query. The provider identity comes from the request and configuration,
        /// and both bounds pass through retornaNumeroNfse, so a long number with a four-digit
        /// prefix is shortened and an empty one becomes "0".
        /// </summary>
        public nfse_agili_blue.ConsultarNfseFaixaEnvio ConverteConsultarNfseEnvio(nfsetipos.BeltaroConsultarNfseEnvio orig)
        {
            nfse_agili_blue.ConsultarNfseFaixaEnvio dest = new nfse_agili_blue.ConsultarNfseFaixaEnvio();
            dest.IdentificacaoPrestador = new nfse_agili_blue.tcIdentificacaoPrestador();
            dest.UnidadeGestora = CnpjPrefeitura(orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item);
            dest.Versao = "1.00";
            dest.IdentificacaoPrestador.Item = BuscaChaveConfigurador(orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item);
            dest.IdentificacaoPrestador.CpfCnpj = new nfse_agili_blue.tcCpfCnpj();
            dest.IdentificacaoPrestador.CpfCnpj.ItemElementName = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.ItemElementName == 0 ? nfse_agili_blue.ItemChoiceType1.Cnpj : nfse_agili_blue.ItemChoiceType1.Cpf;
            dest.IdentificacaoPrestador.CpfCnpj.Item = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;
            dest.IdentificacaoPrestador.InscricaoMunicipal = orig.ConsultarNfseFaixaEnvio.Prestador.InscricaoMunicipal;
            dest.NumeroNfseInicial = retornaNumeroNfse(orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial);
            dest.NumeroNfseFinal = retornaNumeroNfse(orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal);
            return dest;
        }
        #endregion ConverteConsultarNfseFaixaEnvio

        #region ConverteEnviarLoteRpsRespostaOrig
        /// <summary>
        /// Converts the lot reply with the same precedence as converteGerarNfseResposta:
        /// CodigoErro, then MensagemRetorno, then success. On success the lot number, receipt date
        /// and protocol are copied from the first element of each name, the protocol being the
        /// service's own. A reply lacking any of those three throws and yields the E99 reply.
        /// </summary>
        private string converteEnviarLoteRpsRespostaOrig(string respostaagili_blue)
        {
            string retorno = "";

            try
            {
                System.Xml.XmlDocument docretorno = new System.Xml.XmlDocument();
                System.Xml.XmlNodeList listaRetProtocolo = null;
                System.Xml.XmlNodeList listaRetNumeroLote = null;
                System.Xml.XmlNodeList listaRetData = null;
                System.Xml.XmlNodeList listaRetMsg = null;
                System.Xml.XmlNodeList listaRetErr = null;
                System.Xml.XmlNodeList listaRetErrMsg = null;

                docretorno.LoadXml(respostaagili_blue);
                listaRetProtocolo = docretorno.GetElementsByTagName("Protocolo", "*");
                listaRetNumeroLote = docretorno.GetElementsByTagName("NumeroLote", "*");
                listaRetData = docretorno.GetElementsByTagName("DataRecebimento", "*");
                listaRetMsg = docretorno.GetElementsByTagName("MensagemRetorno", "*");
                listaRetErr = docretorno.GetElementsByTagName("CodigoErro", "*");
                listaRetErrMsg = docretorno.GetElementsByTagName("MensagemErro", "*");

                if (listaRetErr != null && listaRetErr.Count > 0)
                {
                    retorno = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>" + listaRetErr[0].InnerText + "</Codigo>"
                        + "<Mensagem>" + listaRetErrMsg[0].InnerText + "</Mensagem><Correcao></Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
                }
                else
                {
                    if (listaRetMsg != null && listaRetMsg.Count > 0)
                    {
                        // Repeats the lookup above with the same arguments, so the list is
                        // unchanged.
                        listaRetMsg = docretorno.GetElementsByTagName("MensagemRetorno", "*");

                        string mensagem = "";
                        foreach (XmlNode item in listaRetMsg)
                        {
                            mensagem = mensagem + "<MensagemRetorno>"
                                                + "<Codigo>" + item.ChildNodes.Item(0).InnerText + "</Codigo>"
                                                + "<Mensagem>" + item.ChildNodes.Item(1).InnerText + "</Mensagem>"
                                                + "<Correcao>" + item.ChildNodes.Item(2).InnerText + "</Correcao>"
                                              + "</MensagemRetorno>";
                        }

                        retorno = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                        + "<ListaMensagemRetorno>"
                                            + mensagem
                                        + "</ListaMensagemRetorno>"
                                        + "</EnviarLoteRpsResposta>";
                    }
                    else
                    {
                        // Nothing is stored on disk here, so a later query with this protocol is
                        // answered locally only if it happens to contain three or more
                        // dot-separated parts.
                        retorno = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                        + "<NumeroLote>" + listaRetNumeroLote[0].InnerText + "</NumeroLote>"
                                        + "<DataRecebimento>" + listaRetData[0].InnerText + "</DataRecebimento>"
                                        + "<Protocolo>" + listaRetProtocolo[0].InnerText + "</Protocolo>"
                                        + "</EnviarLoteRpsResposta>";
                    }
                }
            }
            catch
            {
                nfsecomum.Log.WriteLine("Nota com erro 2: catch");
                retorno = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                + "<ListaMensagemRetorno>"
                                    + "<MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_agili_blue</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno>"
                                + "</ListaMensagemRetorno>"
                                + "</EnviarLoteRpsResposta>";
            }

            return retorno;
        }
        #endregion ConverteEnviarLoteRpsRespostaOrig

        #region ConverteConsultarLoteRpsEnvio
        /// <summary>
        /// Builds the lot query request. Protocolo is copied as received, including the local
        /// dotted form, which the caller then answers from disk without sending it.
        /// </summary>
        public nfse_agili_blue.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(BeltaroConsultarLoteRpsEnvio envio)
        {
            nfsetipos.ConsultarLoteRpsEnvio orig = envio.ConsultarLoteRpsEnvio;

            nfse_agili_blue.ConsultarLoteRpsEnvio dest = new nfse_agili_blue.ConsultarLoteRpsEnvio();
            dest.IdentificacaoPrestador = new nfse_agili_blue.tcIdentificacaoPrestador();
            dest.IdentificacaoPrestador.Item = BuscaChaveConfigurador(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item);
            dest.UnidadeGestora = CnpjPrefeitura(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item);
            dest.Versao = "1.00";
            dest.IdentificacaoPrestador.CpfCnpj = new nfse_agili_blue.tcCpfCnpj();
            dest.IdentificacaoPrestador.CpfCnpj.ItemElementName = orig.Prestador.CpfCnpj.ItemElementName == 0 ? nfse_agili_blue.ItemChoiceType1.Cnpj : nfse_agili_blue.ItemChoiceType1.Cpf;
            dest.IdentificacaoPrestador.CpfCnpj.Item = orig.Prestador.CpfCnpj.Item;
            dest.IdentificacaoPrestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;
            dest.Protocolo = orig.Protocolo;

            return dest;
        }
        #endregion ConverteConsultarLoteRpsEnvio

        #region ConverteConsultarLoteRpsRespostaOrig
        /// <summary>
        /// Success is judged by any Numero element; it builds one CompNfse from the reply and marks
        /// Situacao 4. Otherwise the MensagemRetorno list is returned with Situacao 3. Any
        /// exception, including an empty reply from a missing stored file, yields Situacao 1 with
        /// the escaped exception text.
        /// </summary>
        public string ConverteConsultarLoteRpsRespostaOrig(string respostaagili_blue, BeltaroConsultarLoteRpsEnvio envio)
        {
            string strretorno = "";

            try
            {
                System.Xml.XmlDocument docretorno = new System.Xml.XmlDocument();
                System.Xml.XmlNodeList listaRet = null;
                docretorno.LoadXml(respostaagili_blue);
                listaRet = docretorno.GetElementsByTagName("Numero", "*");

                if (listaRet != null && listaRet.Count > 0)
                {
                    string CompNfse = MontaCompNfse(respostaagili_blue, envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item);
                    strretorno = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                        "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                        "<Situacao>4</Situacao>" +
                        "<ListaNfse>" + CompNfse + "</ListaNfse>" +
                        "</ConsultarLoteRpsResposta>";
                }
                else
                {
                    System.Xml.XmlNodeList listaRetMsg = null;
                    listaRetMsg = docretorno.GetElementsByTagName("MensagemRetorno", "*");
                    string mensagem = "";
                    foreach (XmlNode item in listaRetMsg)
                    {
                        mensagem = mensagem + "<MensagemRetorno>"
                                            + "<Codigo>" + item.ChildNodes.Item(0).InnerText + "</Codigo>"
                                            + "<Mensagem>" + item.ChildNodes.Item(1).InnerText + "</Mensagem>"
                                            + "<Correcao>" + item.ChildNodes.Item(2).InnerText + "</Correcao>"
                                          + "</MensagemRetorno>";
                    }
                    strretorno = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                    + "<Situacao>3</Situacao>"
                                    + "<ListaMensagemRetorno>"
                                        + mensagem
                                    + "</ListaMensagemRetorno>"
                                    + "</ConsultarLoteRpsResposta>";
                }
            }
            catch (Exception e)
            {
                nfsecomum.Log.WriteLine("Nota com erro 2: catch");
                strretorno = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                + "<Situacao>1</Situacao>"
                                + "<ListaMensagemRetorno>"
                                    + "<MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_agili_blue</Mensagem><Correcao>" + System.Security.SecurityElement.Escape(e.ToString()) + "</Correcao></MensagemRetorno>"
                                + "</ListaMensagemRetorno>"
                                + "</ConsultarLoteRpsResposta>";
            }

            return strretorno;
        }
        #endregion ConverteConsultarLoteRpsRespostaOrig

        #region ConverteConsultarNfseRpsEnvio
        /// <summary>
        /// Builds the RPS query. The RPS type goes through TipoRps, so source type 2 is sent as
        /// "-4", and UnidadeGestora and the prestador key come from configuration as elsewhere.
        /// </summary>
        public nfse_agili_blue.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(BeltaroConsultarNfseRpsEnvio envio)
        {
            nfsetipos.ConsultarNfseRpsEnvio orig = envio.ConsultarNfseRpsEnvio;

            nfse_agili_blue.ConsultarNfseRpsEnvio dest = new nfse_agili_blue.ConsultarNfseRpsEnvio();
            dest.UnidadeGestora = CnpjPrefeitura(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item);
            dest.Versao = "1.00";
            dest.IdentificacaoRps = new nfse_agili_blue.tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.IdentificacaoRps.Numero;
            dest.IdentificacaoRps.Serie = orig.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = TipoRps(orig.IdentificacaoRps.Tipo);
            dest.IdentificacaoPrestador = new nfse_agili_blue.tcIdentificacaoPrestador();
            dest.IdentificacaoPrestador.Item = BuscaChaveConfigurador(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item);
            dest.IdentificacaoPrestador.CpfCnpj = new nfse_agili_blue.tcCpfCnpj();
            dest.IdentificacaoPrestador.CpfCnpj.ItemElementName = orig.Prestador.CpfCnpj.ItemElementName == 0 ? nfse_agili_blue.ItemChoiceType1.Cnpj : nfse_agili_blue.ItemChoiceType1.Cpf;
            dest.IdentificacaoPrestador.CpfCnpj.Item = orig.Prestador.CpfCnpj.Item;
            dest.IdentificacaoPrestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;

            return dest;
        }
        #endregion ConverteConsultarNfseRpsEnvio

        #region ConverteConsultarNfseFaixaRespostaOrig
        /// <summary>
        /// Follows the lot query converter but without Situacao. Any Numero means success, and
        /// MontaCompNfse renders the first note found inside ListaNfse. Otherwise messages are
        /// returned, and exceptions yield E99.
        /// </summary>
        public string ConverteConsultarNfseFaixaRespostaOrig(string respostaagili_blue, BeltaroConsultarNfseEnvio envio)
        {
            string strretorno = "";

            try
            {
                System.Xml.XmlDocument docretorno = new System.Xml.XmlDocument();
                System.Xml.XmlNodeList listaRet = null;
                docretorno.LoadXml(respostaagili_blue);
                listaRet = docretorno.GetElementsByTagName("Numero", "*");

                if (listaRet != null && listaRet.Count > 0)
                {
                    strretorno = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                        "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                        "<ListaNfse>" + MontaCompNfse(respostaagili_blue, envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item) + "</ListaNfse>" +
                        "</ConsultarNfseFaixaResposta>";
                }
                else
                {
                    System.Xml.XmlNodeList listaRetMsg = null;
                    listaRetMsg = docretorno.GetElementsByTagName("MensagemRetorno", "*");
                    string mensagem = "";
                    foreach (XmlNode item in listaRetMsg)
                    {
                        mensagem = mensagem + "<MensagemRetorno>"
                                            + "<Codigo>" + item.ChildNodes.Item(0).InnerText + "</Codigo>"
                                            + "<Mensagem>" + item.ChildNodes.Item(1).InnerText + "</Mensagem>"
                                            + "<Correcao>" + item.ChildNodes.Item(2).InnerText + "</Correcao>"
                                          + "</MensagemRetorno>";
                    }
                    strretorno = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                    + "<ListaMensagemRetorno>"
                                        + mensagem
                                    + "</ListaMensagemRetorno>"
                                    + "</ConsultarNfseFaixaResposta>";
                }
            }
            catch
            {
                nfsecomum.Log.WriteLine("Nota com erro 2: catch");
                strretorno = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                + "<ListaMensagemRetorno>"
                                    + "<MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_agili_blue</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno>"
                                + "</ListaMensagemRetorno>"
                                + "</ConsultarNfseFaixaResposta>";
            }

            return strretorno;
        }
        #endregion ConverteConsultarNfseFaixaRespostaOrig

        #region ConverteConsultarNfseRps
        /// <summary>
        /// The CompNfse is placed directly under ConsultarNfseRpsResposta, with no ListaNfse
        /// wrapper.
        /// </summary>
        public string ConverteConsultarNfseRpsRespostaOrig(string respostaagili_blue, BeltaroConsultarNfseRpsEnvio envio)
        {
            string strretorno = "";

            try
            {
                System.Xml.XmlDocument docretorno = new System.Xml.XmlDocument();
                System.Xml.XmlNodeList listaRet = null;
                docretorno.LoadXml(respostaagili_blue);
                listaRet = docretorno.GetElementsByTagName("Numero", "*");

                if (listaRet != null && listaRet.Count > 0)
                {
                    strretorno = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                        "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                        MontaCompNfse(respostaagili_blue, envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item) +
                        "</ConsultarNfseRpsResposta>";
                }
                else
                {
                    System.Xml.XmlNodeList listaRetMsg = null;
                    listaRetMsg = docretorno.GetElementsByTagName("MensagemRetorno", "*");
                    string mensagem = "";
                    foreach (XmlNode item in listaRetMsg)
                    {
                        mensagem = mensagem + "<MensagemRetorno>"
                                            + "<Codigo>" + item.ChildNodes.Item(0).InnerText + "</Codigo>"
                                            + "<Mensagem>" + item.ChildNodes.Item(1).InnerText + "</Mensagem>"
                                            + "<Correcao>" + item.ChildNodes.Item(2).InnerText + "</Correcao>"
                                          + "</MensagemRetorno>";
                    }
                    strretorno = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                    + "<ListaMensagemRetorno>"
                                        + mensagem
                                    + "</ListaMensagemRetorno>"
                                    + "</ConsultarNfseRpsResposta>";
                }
            }
            catch
            {
                nfsecomum.Log.WriteLine("Nota com erro 2: catch");
                strretorno = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                + "<ListaMensagemRetorno>"
                                    + "<MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_agili_blue</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno>"
                                + "</ListaMensagemRetorno>"
                                + "</ConsultarNfseRpsResposta>";
            }

            return strretorno;
        }
        #endregion ConverteConsultarNfseRps

        #region ConverteCancelarNfseEnvio
        /// <summary>
        /// Builds the cancellation request. The NFS-e number passes through retornaNumeroNfse, the
        /// code is sent as its decimal text, and the justification is the text FunGenericas gives
        /// for that code.
        /// </summary>
        public nfse_agili_blue.CancelarNfseEnvio ConverteCancelarNfseEnvio(BeltaroCancelarNfseEnvio envio)
        {
            nfsetipos.CancelarNfseEnvio orig = envio.CancelarNfseEnvio;

            nfse_agili_blue.CancelarNfseEnvio dest = new nfse_agili_blue.CancelarNfseEnvio();
            dest.PedidoCancelamento = new nfse_agili_blue.tcPedidoCancelamento();

            dest.UnidadeGestora = CnpjPrefeitura(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item);

            dest.PedidoCancelamento.IdentificacaoNfse = new nfse_agili_blue.tcIdentificacaoNfse();
            dest.PedidoCancelamento.IdentificacaoNfse.Numero = retornaNumeroNfse(orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
            dest.PedidoCancelamento.IdentificacaoNfse.IdentificacaoPrestador = new nfse_agili_blue.tcIdentificacaoPrestador();
            dest.PedidoCancelamento.IdentificacaoNfse.IdentificacaoPrestador.Item = BuscaChaveConfigurador(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item);
            dest.PedidoCancelamento.IdentificacaoNfse.IdentificacaoPrestador.CpfCnpj = new nfse_agili_blue.tcCpfCnpj();
            dest.PedidoCancelamento.IdentificacaoNfse.IdentificacaoPrestador.CpfCnpj.ItemElementName = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName == 0 ? nfse_agili_blue.ItemChoiceType1.Cnpj : nfse_agili_blue.ItemChoiceType1.Cpf;
            dest.PedidoCancelamento.IdentificacaoNfse.IdentificacaoPrestador.CpfCnpj.Item = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.PedidoCancelamento.IdentificacaoNfse.IdentificacaoPrestador.InscricaoMunicipal = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            dest.PedidoCancelamento.CodigoCancelamento = orig.Pedido.InfPedidoCancelamento.CodigoCancelamento.ToString();
            dest.PedidoCancelamento.JustificativaCancelamento = Funcoes.FunGenericas.DescJustificativaCancelamento(orig.Pedido.InfPedidoCancelamento.CodigoCancelamento);
            dest.PedidoCancelamento.Versao = "1.00";
            return dest;
        }
        #endregion ConverteCancelarNfseEnvio

        /// <summary>
        /// Copies code, message and correction into the first entry of dest.MensagemRetorno when
        /// the source message is non-empty; nothing is written for a null or empty message.
        /// </summary>
        private void ConverteListaMensagemRetorno(nfse_agili_blue.tcMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
        {
            if (orig.Mensagem != null && orig.Mensagem.Length != 0)
            {
                dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.Mensagem.Length];
                dest.MensagemRetorno[0] = new nfsetipos.tcMensagemRetorno();
                dest.MensagemRetorno[0].Codigo = orig.Codigo;
                dest.MensagemRetorno[0].Mensagem = orig.Mensagem;
                dest.MensagemRetorno[0].Correcao = orig.Correcao;
            }
        }


        #endregion conversões

        #region Transmitir
        /// <summary>
        /// Posts xml as UTF-8 and returns the response body as text. An HTTP error status still
        /// returns its body, read from the WebException. Any other failure is logged and yields an
        /// empty string, which callers' converters then fail to parse.
        /// </summary>
        private string Transmite(string url, X509Certificate2 certificado, string cnpj, string xml)
        {
            string strret = "";
            try
            {
                nfsecomum.Log.WriteLine("url: " + url);
                // Stops HttpWebRequest from sending an Expect: 100-continue header and waiting
                // before the body. These ServicePointManager settings are process-wide and also
                // apply to every later request in the process.
                ServicePointManager.Expect100Continue = false;

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

                // The certificate is attached only for https; an http URL is posted without it.
                if (url.ToLower().StartsWith("https"))
                {
                    req.ClientCertificates.Add(certificado);
                }

                // Timeout comes from the provider's configuration in milliseconds, so "60000" sets
                // 60 seconds. Blank, non-numeric, zero or negative values keep the default
                // HttpWebRequest timeout.
                string complemento = Funcoes.FunGenericas.BuscaComplementosConfigurador(cnpj, "Timeout").Trim();
                int timeout = 0;
                int.TryParse(complemento, out timeout);
                if (timeout > 0)
                {
                    nfsecomum.Log.WriteLine("Timeout original: " + req.Timeout + "; alterado para: " + timeout);
                    req.Timeout = timeout;
                }

                try
                {
                    UTF8Encoding encoding = new UTF8Encoding();
                    byte[] arrData = encoding.GetBytes(xml);

                    req.Method = "POST";
                    req.ContentType = "application/xml";
                    req.ContentLength = arrData.Length;
                    req.KeepAlive = false;

                    // The body is written in full before GetResponse is called, and ContentLength
                    // was set to its byte count beforehand.
                    using (Stream sendStream = req.GetRequestStream())
                    {
                        sendStream.Write(arrData, 0, arrData.Length);

                        using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
                        {
                            nfsecomum.Log.WriteLine("StatusCode: " + response.StatusCode);
                            using (Stream responseStream = response.GetResponseStream())
                            {
                                using (StreamReader sr = new StreamReader(responseStream))
                                {
                                    strret = sr.ReadToEnd();
                                }
                            }
                        }
                    }
                }
                catch (WebException ex)
                {
                    nfsecomum.Log.WriteLine("WebException: " + ex.ToString());
                    // Error statuses come with a response whose body is returned directly. A
                    // failure with no response reaches the outer catch, leaving strret empty.
                    using (WebResponse response = ex.Response)
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            using (StreamReader sr = new StreamReader(responseStream))
                            {
                                strret = sr.ReadToEnd();
                                return strret;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                nfsecomum.Log.WriteLine("ERRO: " + ex.ToString());
            }
            return strret;
        }
        /// <summary>
        /// Busca a Chave DPS XML parametrizada pela prefeitura
        /// </summary>
        /// <param name="cnpj">Cnpj do Prestador DA NFSe</param>
        /// <returns>Retorna a Chave DPS XML cadastrada pela prefeitura</returns>
        public static string BuscaChaveConfigurador(string cnpj)
        {
            // Loads integrador_nfse.xml from the current directory on every call. The node after
            // the document's first child is taken as the company list. Each company's first child
            // holds the CNPJ, compared exactly, and its later siblings are searched for a chave
            // element. If several match, the last one read wins; no match gives an empty string.
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load("integrador_nfse.xml");

            System.Xml.XmlNode ListaEmpresasProd = xDoc.FirstChild.NextSibling;
            string chave = "";

            foreach (System.Xml.XmlNode node in ListaEmpresasProd)
            {
                System.Xml.XmlNode listEmpresaProdutora = node.FirstChild;
                if (listEmpresaProdutora.InnerText.Equals(cnpj))
                {
                    listEmpresaProdutora = listEmpresaProdutora.NextSibling;
                    while (listEmpresaProdutora != null)
                    {
                        if (listEmpresaProdutora.LocalName.Equals("chave")) chave = listEmpresaProdutora.InnerText;
                        listEmpresaProdutora = listEmpresaProdutora.NextSibling;
                    }
                }
            }

            return chave;
        }
        #endregion Transmitir

        /// <summary>
        /// Renders every MensagemRetorno in resp, matching children by name, so missing or
        /// reordered children become empty fields. Angle brackets in message and correction text
        /// become parentheses. A code of E221 sets situacao to "2", and an absent list yields a
        /// fixed 9999 message. Malformed resp makes LoadXml throw to the caller.
        /// </summary>
        private string retornaMesagemRetorno(string resp, ref string situacao)
        {
            string mensagem = "";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(resp);

            System.Xml.XmlNodeList listaRetMsg = doc.GetElementsByTagName("MensagemRetorno", "*");

            if (listaRetMsg != null && listaRetMsg.Count > 0)
            {
                string mensagemRetornoPrincipal = listaRetMsg[0].FirstChild.Value;
                System.Xml.XmlNodeList rets = doc.GetElementsByTagName("MensagemRetorno", "*");

                if (rets != null && rets.Count > 0)
                {
                    for (int i = 0; i < rets.Count; i++)
                    {
                        XmlNode ret = rets[i];

                        String codigoRetorno = "";
                        String mensagemRetorno = "";
                        String correcaoRetorno = "";

                        foreach (XmlNode itemRet in ret.ChildNodes)
                        {
                            if (itemRet.LocalName.Equals("Codigo"))
                                codigoRetorno = (itemRet.InnerText);
                            else if (itemRet.LocalName.Equals("Mensagem"))
                                mensagemRetorno = (itemRet.InnerText);
                            else if (itemRet.LocalName.Equals("Correcao"))
                                correcaoRetorno = (itemRet.InnerText);
                        }

                        mensagemRetorno = mensagemRetorno.Replace("<", "(").Replace(">", ")");
                        correcaoRetorno = correcaoRetorno.Replace("<", "(").Replace(">", ")");

                        mensagem = mensagem + "<MensagemRetorno><Codigo>" + codigoRetorno + "</Codigo>" + "<Mensagem>" + mensagemRetorno + "</Mensagem>"
                               + "<Correcao>" + correcaoRetorno + "</Correcao></MensagemRetorno>";

                        if (codigoRetorno.Equals("E221"))
                            situacao = "2";
                    }
                }
                return mensagem;
            }
            else
                return "<MensagemRetorno><Codigo>9999</Codigo><Mensagem>Erro XML retorno. Não foi encontrada lista de erros!</Mensagem><Correcao>Verificar Log de resposta da prefeitura</Correcao></MensagemRetorno>";
        }

        /// <summary>
        /// Stores a reply under lotes, relative to the current directory. A name that is empty or
        /// resolves outside lotes is rejected with a log line. An existing file is never
        /// overwritten, so the first reply for a protocol stays.
        /// </summary>
        private void GravaArquivo(string dado, String chave)
        {
            // Verifica se a pasta existe, se não o faz
            if (!Directory.Exists("lotes"))
                Directory.CreateDirectory("lotes");

            if (!CaminhoDentroDeLotes(chave))
            {
                nfsecomum.Log.WriteLine("Nome de arquivo de lote inválido: " + chave);
                return;
            }

            //Verifica se o arquivo existe, se não o cria
            if (!File.Exists(Path.Combine("lotes", chave)))
            {
                /* cria um novo documento XML para escrita */
                StreamWriter writer;
                writer = new StreamWriter(Path.Combine("lotes", chave));
                writer.WriteLine(dado);
                writer.Close();
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and requires the target to start with the lotes
        /// folder plus a separator, ignoring case. "a.b" passes and "..\x" resolves beside lotes
        /// and fails. "." resolves to the folder itself and fails, because the trailing separator
        /// is required.
        /// </summary>
        private static bool CaminhoDentroDeLotes(string chave)
        {
            if (String.IsNullOrEmpty(chave))
                return false;
            string pastaBase = Path.GetFullPath("lotes").TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string caminho = Path.GetFullPath(Path.Combine("lotes", chave));
            return caminho.StartsWith(pastaBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Monta o tcComNfse para ser enviado como mensagem de retorno;
        /// </summary>
        /// <param name="respPrefeitura"></param>
        /// <returns></returns>
        public static string MontaCompNfse(string respPrefeitura, string cnpj)
        {

            // Builds one CompNfse from the first occurrence of each element. IdentificacaoRps,
            // DeclaracaoPrestacaoServico and DataEmissao are matched by qualified name, so they
            // must appear without a prefix. Numero, CodigoAutenticidade and OptanteSimplesNacional
            // match in any namespace. A missing element throws and is handled by the caller's
            // catch.
            XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(respPrefeitura);

            System.Xml.XmlNodeList lNumero = doc.GetElementsByTagName("Numero", "*");
            System.Xml.XmlNodeList lCodigoVerificacao = doc.GetElementsByTagName("CodigoAutenticidade", "*");
            System.Xml.XmlNodeList lIdentificacaoRps = doc.GetElementsByTagName("IdentificacaoRps");
            System.Xml.XmlNodeList lDeclaracaoPrestacaoServico = doc.GetElementsByTagName("DeclaracaoPrestacaoServico");
            System.Xml.XmlNodeList lDataEmissao = doc.GetElementsByTagName("DataEmissao");
            System.Xml.XmlNodeList lOptanteSimplesNacional = doc.GetElementsByTagName("OptanteSimplesNacional", "*");
            // IdentificacaoRps children are read by position as number, series and type.
            string rpsnumero = lIdentificacaoRps[0].ChildNodes[0].InnerText;
            string rpsSerie = lIdentificacaoRps[0].ChildNodes[1].InnerText;
            string rpsTipo = lIdentificacaoRps[0].ChildNodes[2].InnerText;
            // Maps the service's RPS type back: "-4" gives "2", "-5" gives "3", and anything else,
            // including "-2", gives "1". This is the reverse of TipoRps.
            rpsTipo = rpsTipo == "-4" || rpsTipo == "-5" ? rpsTipo : "1";
            if (rpsTipo == "-4")
            {
                rpsTipo = "2";
            }
            if (rpsTipo == "-5")
            {
                rpsTipo = "3";
            }
            string dataEnviNfse = lDataEmissao[0].InnerText;
            // The note number passes through FunGenericas.VerificaNumeroNfseParam with the
            // provider CNPJ before being written.
            string numeroNfse = Funcoes.FunGenericas.VerificaNumeroNfseParam(cnpj, lNumero[0].InnerText);
            string indicadorIncentivoFiscal = "2";
            // A date without a time part, such as a ten-character yyyy-MM-dd value, gets
            // "T00:00:00" appended. The same value then fills the note date, the RPS date and the
            // competence.
            if (dataEnviNfse.Length < 12)
                dataEnviNfse += "T00:00:00";

            string retorno = "<CompNfse>"
                    + "<Nfse><InfNfse><Numero>" + numeroNfse + "</Numero>"
                    + "<CodigoVerificacao>" + lCodigoVerificacao[0].InnerText + "</CodigoVerificacao>"
                    + "<DataEmissao>" + dataEnviNfse + "</DataEmissao>"
                    + "<DeclaracaoPrestacaoServico>"
                    + "<InfDeclaracaoPrestacaoServico>"
                    + "<Rps><IdentificacaoRps><Numero>" + rpsnumero + "</Numero>"
                                                + "<Serie>" + rpsSerie + "</Serie>"
                                                + "<Tipo>" + rpsTipo + "</Tipo></IdentificacaoRps>"
                                                + "<DataEmissao>" + dataEnviNfse + "</DataEmissao> <Status>1</Status></Rps>"
                                     + "<Competencia>" + dataEnviNfse + "</Competencia>";
            // Simples Nacional is reported as "2" only when the first OptanteSimplesNacional reads
            // "0"; an absent element or any other text gives "1". IncentivoFiscal is always "2"
            // and the RPS Status always 1.
            string optanteSN = "1";
            if (lOptanteSimplesNacional != null && lOptanteSimplesNacional.Count > 0)
            {
                if (lOptanteSimplesNacional[0].InnerText == "0")
                {
                    optanteSN = "2";
                }
            }
            retorno = retorno + "<OptanteSimplesNacional>" + optanteSN + "</OptanteSimplesNacional>";
            retorno = retorno + "<IncentivoFiscal>" + indicadorIncentivoFiscal + "</IncentivoFiscal>";

            retorno += "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse>";
            return retorno;
        }

        /// <summary>
        /// Reads the stored reply named by chave from lotes and returns its XML as re-serialized by
        /// XmlDocument. A missing folder or file, a name outside lotes or a load error all return
        /// an empty string.
        /// </summary>
        private string BuscaNotaPorProtocolo(string chave)
        {
            string retorno = "";

            try
            {
                //Verifica se o arquivo existe
                if (Directory.Exists("lotes") && CaminhoDentroDeLotes(chave) && File.Exists(Path.Combine("lotes", chave)))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Path.Combine("lotes", chave));
                    retorno = doc.OuterXml;
                }

                return retorno;
            }
            catch
            {
                return retorno;
            }
        }

        /// <summary>
        /// Carrega o parametro que informa se deve retornar a mesma numeração para Cancelamento de nota
        /// </summary>
        /// <param name="cnpj">cnpj do prestador</param>
        /// <returns></returns>
        public static bool CarregaParamNumeroNotaPrefeitura(string cnpj)
        {
            // Walks integrador_nfse.xml the same way as BuscaChaveConfigurador but reads
            // numeroNotaPrefeitura. Only exactly "s" gives true, so "S" or "sim" give false.
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load("integrador_nfse.xml");

            System.Xml.XmlNode ListaEmpresas = xDoc.FirstChild.NextSibling;
            string numeroNotaPrefeitura = "";

            foreach (System.Xml.XmlNode node in ListaEmpresas)
            {
                System.Xml.XmlNode listEmpresa = node.FirstChild;
                if (listEmpresa.InnerText.Equals(cnpj))
                {
                    listEmpresa = listEmpresa.NextSibling;
                    while (listEmpresa != null)
                    {
                        if (listEmpresa.LocalName.Equals("numeroNotaPrefeitura")) numeroNotaPrefeitura = listEmpresa.InnerText;
                        listEmpresa = listEmpresa.NextSibling;
                    }
                }
            }
            return (numeroNotaPrefeitura.Equals("s") ? true : false);
        }

        /// <summary>
        /// Normalizes an NFS-e number to plain integer text. Trimmed text longer than 11 characters
        /// loses its first four characters, so "202501000045" becomes "01000045" and then 1000045.
        /// Leading zeros drop, as "00042" gives "42", and null or empty gives "0". Non-numeric
        /// text, or a value above Int32.MaxValue, makes Parse throw to the caller.
        /// </summary>
        public static string retornaNumeroNfse(string numeroNfse)
        {
            int numeroNfseRetorno = 0;

            if (numeroNfse != null && numeroNfse.Trim().Length > 11) //caso: 20200000123456789 numero enviado padrão com anoMesEnvio + numero da nfse envio
                numeroNfse = long.Parse(numeroNfse.Substring(4)).ToString(); //descartando os quatro primeiros dígitos

            if (numeroNfse != null && numeroNfse != "")
                numeroNfseRetorno = Int32.Parse(numeroNfse);

            return numeroNfseRetorno.ToString();
        }

        /// <summary>
        /// Monta o tcRetCancelamento para ser enviado como mensagem de retorno;
        /// </summary>
        /// <param name="respPrefeitura"></param>
        /// <returns></returns>
        public static string MontaRetCancelamento(string respPrefeitura, nfsetipos.BeltaroCancelarNfseEnvio envio)
        {
            // Builds the cancellation confirmation from the first Cnpj, DataHora, Numero and
            // InscricaoMunicipal in the reply; any of them missing throws into
            // BeltaroCancelarNfse's catch. The number goes through VerificaNumeroNfseParam keyed
            // by the reply's CNPJ. The municipality code comes from the request, and
            // CodigoCancelamento is always written as 2 whatever code was requested.
            XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(respPrefeitura);

            System.Xml.XmlNodeList lCNPJ = doc.GetElementsByTagName("Cnpj", "*");
            System.Xml.XmlNodeList lDataHora = doc.GetElementsByTagName("DataHora", "*");
            System.Xml.XmlNodeList lNumero = doc.GetElementsByTagName("Numero", "*");
            System.Xml.XmlNodeList lInscricao = doc.GetElementsByTagName("InscricaoMunicipal", "*");

            string numeroOrig = lNumero[0].InnerText;
            numeroOrig = Funcoes.FunGenericas.VerificaNumeroNfseParam(lCNPJ[0].InnerText, numeroOrig);

            string retorno = "<RetCancelamento><NfseCancelamento versao=\"2.01\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse>"
                                + "<Numero>" + numeroOrig + "</Numero>"
                                + "<CpfCnpj>"
                                + "<Cnpj>" + lCNPJ[0].InnerText + "</Cnpj>"
                                + "</CpfCnpj>"
                                + "<InscricaoMunicipal>" + lInscricao[0].InnerText + "</InscricaoMunicipal>"
                                + "<CodigoMunicipio>" + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio.ToString() + "</CodigoMunicipio>"
                                + "</IdentificacaoNfse>"
                                + "<CodigoCancelamento>2</CodigoCancelamento>"
                                + "</InfPedidoCancelamento></Pedido><DataHora>" + lDataHora[0].InnerText + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento>";

            return retorno;
        }

        /// <summary>
        /// Maps the source RPS type to the service's signed codes: 1 gives "-2", 2 gives "-4" and 3
        /// gives "-5". Any other value also gives "-2". MontaCompNfse applies the reverse mapping
        /// on replies.
        /// </summary>
        private string TipoRps(sbyte piTipo)
        {
            switch (piTipo)
            {
                case 1: return "-2";
                case 2: return "-4";
                case 3: return "-5";
                default: return "-2"; //Recibo Provisório de Serviço - RPS
            }
        }
        #region CnpjPrefeitura
        /// <summary>
        /// Reads the provider's CnpjPref setting; the result becomes UnidadeGestora in every
        /// request this class builds.
        /// </summary>
        private string CnpjPrefeitura(string cnpjPrestador)
        {
            return Funcoes.FunGenericas.BuscaComplementosConfigurador(cnpjPrestador, "CnpjPref");
        }
        #endregion CnpjPrefeitura
    }
}
