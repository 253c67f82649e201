/*
 * Exercises each plug-in operation end to end through Cidade against the running server. Many
 * tests chain calls: a lot is sent first, and its protocol or the issued note number then feeds a
 * lot, RPS, range or cancellation lookup. The constructor rewrites integrador_nfse.xml before
 * every test with numeroNotaPrefeitura set to n, and under that setting lookups return the long
 * note number.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

/// <summary>
/// One test for each operation of plugin_agili_blue, called as the host does, against the city's stand-in.
/// </summary>
public class OperacoesTests
{
    public OperacoesTests()
    {
        Pedidos.GravaConfiguracao("numeroNotaPrefeitura", "n");
    }

    /// <summary>
    /// Sends a one-RPS lot and reads the note number back through the RPS lookup; it returns null
    /// if the lookup has no Numero.
    /// </summary>
    static string NumeroEmitido(string rps)
    {
        Cidade.Envia(Pedidos.Lote(rps));
        return Cidade.Texto(Cidade.ConsultaRps(rps), "Numero");
    }

    [Fact]
    public void VersaoEUrls()
    {
        nfsecomum.IPluginSolucao plugin = new plugins.plugin_agili_blue();
        string versao = "", producao = "", homologacao = "";
        plugin.Versao(ref versao);
        plugin.RetornaURLs(ref producao, ref homologacao);

        Assert.Equal("15", versao);
        Assert.EndsWith("/api/", producao);
        Assert.EndsWith("/api/", homologacao);
        // The production and homologation URLs must differ, so swapping one for the other cannot
        // pass unnoticed.
        Assert.NotEqual(producao, homologacao);
    }

    [Fact]
    public void EmiteUmaNfseEGuardaARespostaEmLotes()
    {
        XmlDocument resposta = Cidade.Envia(Pedidos.Lote("301"));

        string protocolo = Cidade.Texto(resposta, "Protocolo");
        // A one-RPS lot gets a local protocol made of CNPJ, RPS number, series and -2 joined by
        // dots, where -2 matches the code for RPS type 1 in ConversoesTests; the full response is
        // stored under that name in lotes.
        Assert.Equal(Pedidos.Cnpj + ".301.A.-2", protocolo);
        Assert.Equal("7", Cidade.Texto(resposta, "NumeroLote"));
        Assert.NotEmpty(Cidade.Texto(resposta, "DataRecebimento"));
        Assert.Contains("<GerarNfseResposta", File.ReadAllText(Path.Combine("lotes", protocolo)));
    }

    [Fact]
    public void EnviaLoteEConsultaPeloProtocoloDaPrefeitura()
    {
        XmlDocument resposta = Cidade.Envia(Pedidos.Lote("401", "402"));

        string protocolo = Cidade.Texto(resposta, "Protocolo");
        // A lot with two RPS gets an all-digit protocol instead, which ConsultaLote then sends to
        // the server; situation 4 and the first RPS number come back.
        Assert.Matches("^[0-9]+$", protocolo);
        Assert.Equal("7", Cidade.Texto(resposta, "NumeroLote"));
        Assert.NotEmpty(Cidade.Texto(resposta, "DataRecebimento"));
        XmlDocument consulta = Cidade.Documento(Cidade.ConsultaLote(protocolo));
        Assert.Equal("4", Cidade.Texto(consulta, "Situacao"));
        Assert.Equal("401", consulta.GetElementsByTagName("IdentificacaoRps", "*")[0].FirstChild.InnerText);
    }

    [Fact]
    public void LoteSincronoNaoImplementado()
    {
        nfsecomum.IPluginSolucao plugin = new plugins.plugin_agili_blue();
        string resposta = "";
        // The answer must still be a well-formed EnviarLoteRpsSincronoResposta whose message names
        // the operation.
        plugin.BeltaroEnviarLoteRpsSincrono(Pedidos.Lote("351"), Cidade.Url, null, 1, 0, ref resposta);

        XmlDocument doc = Cidade.Documento(resposta);
        Assert.Equal("EnviarLoteRpsSincronoResposta", doc.DocumentElement.LocalName);
        Assert.Contains("EnviarLoteRpsSincrono", Cidade.Texto(doc, "Mensagem"));
    }

    [Fact]
    public void ConsultaLoteComPontosLeDeLotesSemChamarAPrefeitura()
    {
        string protocolo = Cidade.Texto(Cidade.Envia(Pedidos.Lote("501")), "Protocolo");

        // The URL has no listener, so a call to the city would fail; a correct answer proves that
        // a dotted protocol is read from the file in lotes.
        XmlDocument consulta = Cidade.Documento(Cidade.ConsultaLote(protocolo, Cidade.UrlSemServidor));

        Assert.Equal("4", Cidade.Texto(consulta, "Situacao"));
        Assert.Equal(1, consulta.GetElementsByTagName("CompNfse", "*").Count);
    }

    [Fact]
    public void ConsultaNfsePorRpsDevolveNumeroLongo()
    {
        Cidade.Envia(Pedidos.Lote("601"));

        XmlDocument consulta = Cidade.ConsultaRps("601");

        Assert.Equal(1, consulta.GetElementsByTagName("CompNfse", "*").Count);
        // The long number is the current year followed by 13 digits, so this check depends on the
        // clock at run time.
        Assert.Matches("^" + DateTime.Now.Year + "[0-9]{13}$", Cidade.Texto(consulta, "Numero"));
    }

    [Fact]
    public void ConsultaNfsePorFaixaComNumeroLongo()
    {
        string numero = NumeroEmitido("701");

        XmlDocument consulta = Cidade.ConsultaFaixa(numero, numero);

        Assert.Equal(1, consulta.GetElementsByTagName("ListaNfse", "*").Count);
        Assert.Equal(numero, Cidade.Texto(consulta, "Numero"));
    }

    [Fact]
    public void CancelaNfseComNumeroLongo()
    {
        string numero = NumeroEmitido("801");

        XmlDocument resposta = Cidade.Cancela(numero);

        Assert.Equal(1, resposta.GetElementsByTagName("RetCancelamento", "*").Count);
        // The cancellation answer echoes the long number that was sent, along with the provider
        // CNPJ and a time stamp.
        Assert.Equal(numero, Cidade.Texto(resposta, "Numero"));
        Assert.Equal(Pedidos.Cnpj, Cidade.Texto(resposta, "Cnpj"));
        Assert.NotEmpty(Cidade.Texto(resposta, "DataHora"));
    }
}
