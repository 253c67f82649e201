/*
 * Drives the plug-in against a local ServidorAgiliBlue instance the way the host would. The static
 * constructor clears the lotes folder, starts the server on one free loopback port and keeps a
 * second free port with nothing bound to it. Each helper builds a nfsetipos request, calls the
 * matching IPluginSolucao method with a null third argument and reads back the ref response
 * string. Most helpers parse that string through Documento, while ConsultaLote returns it raw.
 * Helpers default to Url, and callers pass UrlSemServidor to reach a port where nothing listens.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using nfsetipos;

/// <summary>
/// Starts the city's stand-in in-process on a free loopback port and calls the plug-in as the host
/// does, through nfsecomum.IPluginSolucao, returning its ABRASF answer.
/// </summary>
static class Cidade
{
    public static readonly string Url;
    /// <summary>
    /// Nothing is started on this port, so connections to it fail; tests use it to reach the
    /// plug-in's unreachable-city path and its local lotes path.
    /// </summary>
    public static readonly string UrlSemServidor;
    static readonly nfsecomum.IPluginSolucao plugin = new plugins.plugin_agili_blue();

    static Cidade()
    {
        // Removes protocol files left in lotes by earlier runs, so lookups by protocol only see
        // responses written in this run; this runs once, before Cidade is first used.
        if (Directory.Exists("lotes"))
            Directory.Delete("lotes", true);
        Url = "http://localhost:" + PortaLivre() + "/api/";
        new AgiliBlueServer.ServidorAgiliBlue(Url).Inicia();
        UrlSemServidor = "http://localhost:" + PortaLivre() + "/api/";
    }

    static int PortaLivre()
    {
        // Port 0 lets the operating system pick an unused loopback port; the listener is stopped
        // at once so the caller can bind that port.
        TcpListener ouvinte = new TcpListener(IPAddress.Loopback, 0);
        ouvinte.Start();
        int porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
        ouvinte.Stop();
        return porta;
    }

    public static XmlDocument Documento(string resposta)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(resposta);
        return doc;
    }

    public static string Texto(XmlDocument doc, string elemento)
    {
        // "*" matches any namespace, so the helper reads answers whatever namespace they carry; it
        // returns null when the element is absent and the first match when there are several.
        XmlNodeList lista = doc.GetElementsByTagName(elemento, "*");
        return lista.Count == 0 ? null : lista[0].InnerText;
    }

    public static XmlDocument Envia(BeltaroEnviarLoteRpsEnvio envio, string url = null)
    {
        string resposta = "";
        plugin.BeltaroEnviarLoteRps(envio, url ?? Url, null, ref resposta);
        return Documento(resposta);
    }

    /// <summary>
    /// The plug-in's answer as raw text.
    /// </summary>
    public static string ConsultaLote(string protocolo, string url = null)
    {
        string resposta = "";
        BeltaroConsultarLoteRpsEnvio envio = new BeltaroConsultarLoteRpsEnvio { ConsultarLoteRpsEnvio = new ConsultarLoteRpsEnvio { Prestador = Pedidos.Prestador(), Protocolo = protocolo } };
        plugin.BeltaroConsultarLoteRps(envio, url ?? Url, null, ref resposta);
        return resposta;
    }

    public static XmlDocument ConsultaRps(string numero, string url = null)
    {
        string resposta = "";
        BeltaroConsultarNfseRpsEnvio envio = new BeltaroConsultarNfseRpsEnvio { ConsultarNfseRpsEnvio = new ConsultarNfseRpsEnvio { IdentificacaoRps = Pedidos.Rps(numero), Prestador = Pedidos.Prestador() } };
        plugin.BeltaroConsultarNfseRps(envio, url ?? Url, null, ref resposta);
        return Documento(resposta);
    }

    public static XmlDocument ConsultaFaixa(string inicial, string final)
    {
        string resposta = "";
        BeltaroConsultarNfseEnvio envio = new BeltaroConsultarNfseEnvio
        {
            ConsultarNfseFaixaEnvio = new ConsultarNfseFaixaEnvio { Prestador = Pedidos.Prestador(), Faixa = new ConsultarNfseFaixaEnvioFaixa { NumeroNfseInicial = inicial, NumeroNfseFinal = final } }
        };
        // Always goes to Url; this lookup has no unreachable-port variant.
        plugin.BeltaroConsultarNfse(envio, Url, null, ref resposta);
        return Documento(resposta);
    }

    public static XmlDocument Cancela(string numero)
    {
        string resposta = "";
        // Identifies the note by its number plus the same provider CNPJ, municipal registration
        // and municipality the lots were sent with, using cancellation code 2.
        tcIdentificacaoNfse nfse = new tcIdentificacaoNfse { Numero = numero, CpfCnpj = Pedidos.CpfCnpj(), InscricaoMunicipal = "4567", CodigoMunicipio = 1100023 };
        BeltaroCancelarNfseEnvio envio = new BeltaroCancelarNfseEnvio
        {
            CancelarNfseEnvio = new CancelarNfseEnvio { Pedido = new tcPedidoCancelamento { InfPedidoCancelamento = new tcInfPedidoCancelamento { IdentificacaoNfse = nfse, CodigoCancelamento = 2 } } }
        };
        plugin.BeltaroCancelarNfse(envio, Url, null, ref resposta);
        return Documento(resposta);
    }
}
