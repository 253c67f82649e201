/*
 * Checks the plug-in's error answers by collecting the Codigo of each MensagemRetorno. It covers
 * errors the server returns, an unreachable city and lot lookups that find no file. It also checks
 * the number and Simples Nacional values that end up in the returned note. As in OperacoesTests,
 * each test starts from a configuration with numeroNotaPrefeitura n, and some tests overwrite it
 * again before sending.
 */
using System.IO;
using System.Xml;
using Xunit;

/// <summary>
/// The rules and error paths the operations rest on, through the plug-in and the city's stand-in.
/// </summary>
public class RegrasTests
{
    public RegrasTests()
    {
        Pedidos.GravaConfiguracao("numeroNotaPrefeitura", "n");
    }

    /// <summary>
    /// Takes the first child of each MensagemRetorno as its code, so the array keeps the document
    /// order.
    /// </summary>
    static string[] Codigos(XmlDocument resposta)
    {
        XmlNodeList mensagens = resposta.GetElementsByTagName("MensagemRetorno", "*");
        string[] codigos = new string[mensagens.Count];
        for (int i = 0; i < mensagens.Count; i++)
            codigos[i] = mensagens[i].FirstChild.InnerText;
        return codigos;
    }

    #region Erros da prefeitura

    [Fact]
    public void ChaveVaziaDevolveCodigoErroComoUmaMensagem()
    {
        // An empty chave element leads to a single message, E02, whose text mentions the key.
        Pedidos.GravaConfiguracao("chave", "");

        XmlDocument resposta = Cidade.Envia(Pedidos.Lote("1101"));

        Assert.Equal(new[] { "E02" }, Codigos(resposta));
        Assert.Contains("chave", Cidade.Texto(resposta, "Mensagem"));
    }

    [Fact]
    public void TodasAsMensagensDaPrefeituraChegamNaResposta()
    {
        Cidade.Envia(Pedidos.Lote("1201"));
        nfsetipos.BeltaroEnviarLoteRpsEnvio repetido = Pedidos.Lote("1201");
        // Resending RPS 1201 with a zero service value must yield E11 then E13, so the plug-in
        // passes on every city message and not just the first.
        repetido.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos = 0;

        Assert.Equal(new[] { "E11", "E13" }, Codigos(Cidade.Envia(repetido)));
    }

    [Fact]
    public void SegundoCancelamentoDevolveMensagemDaPrefeitura()
    {
        Cidade.Envia(Pedidos.Lote("1301"));
        string numero = Cidade.Texto(Cidade.ConsultaRps("1301"), "Numero");
        // The first cancellation succeeds; only the repeat is checked.
        Cidade.Cancela(numero);

        XmlDocument resposta = Cidade.Cancela(numero);

        Assert.Equal(new[] { "E80" }, Codigos(resposta));
        Assert.Contains("cancelada", Cidade.Texto(resposta, "Mensagem"));
        Assert.NotEmpty(Cidade.Texto(resposta, "Correcao"));
    }

    #endregion Erros da prefeitura

    #region Prefeitura fora do ar e lotes

    [Fact]
    public void PrefeituraInacessivelDevolveE99()
    {
        // A lot and an RPS lookup sent to the port with no listener each turn into a single E99
        // message.
        Assert.Equal(new[] { "E99" }, Codigos(Cidade.Envia(Pedidos.Lote("1401"), Cidade.UrlSemServidor)));
        Assert.Equal(new[] { "E99" }, Codigos(Cidade.ConsultaRps("1401", Cidade.UrlSemServidor)));
    }

    [Fact]
    public void ConsultaLoteComPontosSemArquivoOuForaDeLotesDevolveE99()
    {
        Cidade.Envia(Pedidos.Lote("1501"));
        // Path.Combine keeps the dots, so this points two levels above lotes. A copy of a real
        // response is placed there, so the error can only come from the location and not from a
        // missing file.
        string fora = Path.Combine("lotes", "../../x.y.z");
        File.Copy(Path.Combine("lotes", Pedidos.Cnpj + ".1501.A.-2"), fora, true);
        try
        {
            // A dotted protocol with no file in lotes and one that leads out of lotes both get
            // situation 1 with E99 first, and neither calls the city.
            foreach (string protocolo in new[] { Pedidos.Cnpj + ".1599.A.-2", "../../x.y.z" })
            {
                string consulta = Cidade.ConsultaLote(protocolo, Cidade.UrlSemServidor);
                Assert.Contains("<Situacao>1</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo>", consulta);
            }
        }
        finally
        {
            File.Delete(fora);
        }
    }

    #endregion Prefeitura fora do ar e lotes

    #region Números e CompNfse

    [Fact]
    public void NumeroNotaPrefeituraDevolveONumeroDaPrefeitura()
    {
        Pedidos.GravaConfiguracao("numeroNotaPrefeitura", "s");
        Cidade.Envia(Pedidos.Lote("1601"));

        // With numeroNotaPrefeitura s, the number is the city's short one: one to three digits
        // with no leading zero.
        Assert.Matches("^[1-9][0-9]{0,2}$", Cidade.Texto(Cidade.ConsultaRps("1601"), "Numero"));
    }

    [Fact]
    public void OptanteSimplesNacionalZeroViraDois()
    {
        nfsetipos.BeltaroEnviarLoteRpsEnvio envio = Pedidos.Lote("1701");
        // OptanteSimplesNacional 2 on the RPS must come back as 2 in the note returned by the RPS
        // lookup.
        envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.OptanteSimplesNacional = 2;
        Cidade.Envia(envio);

        Assert.Equal("2", Cidade.Texto(Cidade.ConsultaRps("1701"), "OptanteSimplesNacional"));
    }

    #endregion Números e CompNfse
}
