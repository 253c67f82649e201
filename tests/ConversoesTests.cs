/*
 * Calls the plug-in's Converte methods directly, without the server, and checks how an ABRASF
 * request from Pedidos maps onto the nfse_agili_blue types. Each test first rewrites
 * integrador_nfse.xml so the conversion reads the settings it needs. Every test class writes that
 * shared file and the lotes folder, so the assembly attribute turns off parallel test runs.
 */
using System.IO;
using System.Xml.Serialization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ConversoesTests
{
    readonly plugins.plugin_agili_blue plugin = new plugins.plugin_agili_blue();

    /// <summary>
    /// Serializes with XmlSerializer into text so assertions can look for exact element sequences
    /// in the wire form.
    /// </summary>
    static string Serializa<T>(T objeto)
    {
        StringWriter texto = new StringWriter();
        new XmlSerializer(typeof(T)).Serialize(texto, objeto);
        return texto.ToString();
    }

    [Fact]
    public void GerarNfseConverteIssRetidoSimplesNacionalENumeroSemNumero()
    {
        Pedidos.GravaConfiguracao();
        nfsetipos.BeltaroEnviarLoteRpsEnvio envio = Pedidos.Lote("101");
        // With IssRetido 1 on a RPS of 100 with ISS 5, the test expects responsible code -1 and a
        // net value of 95, which is 100 minus the withheld 5.
        envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.IssRetido = 1;

        nfse_agili_blue.GerarNfseEnvio gerar = plugin.ConverteGerarNfseEnvio(envio);
        nfse_agili_blue.tcDeclaracaoPrestacaoServico d = gerar.DeclaracaoPrestacaoServico;

        // UnidadeGestora comes from the CnpjPref written by GravaConfiguracao, not from the
        // provider CNPJ.
        Assert.Equal("99888777000166", gerar.UnidadeGestora);
        Assert.Equal("-1", d.ResponsavelISSQN.Codigo);
        Assert.Equal(95m, d.ValorLiquido);
        Assert.Equal("-7", d.RegimeEspecialTributacao.Codigo);
        Assert.Equal(1, d.OptanteMEISimei);
        nfse_agili_blue.tcEndereco endereco = (nfse_agili_blue.tcEndereco)d.DadosTomador.Item;
        // The tomador number "S/N" is sent as "0", with "(S/N)" moved into the complement.
        Assert.Equal("0", endereco.Numero);
        Assert.Contains("(S/N)", endereco.Complemento);
        Assert.Equal("620910000", d.CodigoAtividadeEconomica);
        Assert.Null(d.ItemLei116AtividadeEconomica);
        // Line breaks and double spaces are stripped so one string can match the whole provider
        // block: the configured key comes first, then the CNPJ and the municipal registration.
        Assert.Contains("<IdentificacaoPrestador><ChaveDigital>" + Pedidos.Chave + "</ChaveDigital><CpfCnpj><Cnpj>" + Pedidos.Cnpj
            + "</Cnpj></CpfCnpj><InscricaoMunicipal>4567</InscricaoMunicipal></IdentificacaoPrestador>",
            Serializa(gerar).Replace("\r", "").Replace("\n", "").Replace("  ", ""));
    }

    [Fact]
    public void GerarNfseComItemLei116EnviaItemEmVezDaAtividade()
    {
        Pedidos.GravaConfiguracao("UtilizaItemLei116AtividadeEconomica", "SIM");

        nfse_agili_blue.tcDeclaracaoPrestacaoServico d = plugin.ConverteGerarNfseEnvio(Pedidos.Lote("101")).DeclaracaoPrestacaoServico;

        Assert.Equal("01.07", d.ItemLei116AtividadeEconomica);
        Assert.Null(d.CodigoAtividadeEconomica);
    }

    [Fact]
    public void GerarNfseEnviaQuantidadeEValorDeCadaServico()
    {
        Pedidos.GravaConfiguracao();

        nfse_agili_blue.tcDadosServico[] servicos = plugin.ConverteGerarNfseEnvio(Pedidos.Lote("101")).DeclaracaoPrestacaoServico.ListaServico;

        // Each service keeps the quantity and total from its ComplementoServicos entry: 2 and 60,
        // then 1 and 40.
        Assert.Equal(new[] { 2m, 1m }, new[] { servicos[0].Quantidade, servicos[1].Quantidade });
        Assert.Equal(new[] { 60m, 40m }, new[] { servicos[0].ValorServico, servicos[1].ValorServico });
    }

    [Fact]
    public void GerarNfseValidaQuantidadeValorUnitarioEnviaUmaUnidadeDoValorDoServico()
    {
        Pedidos.GravaConfiguracao("ValidaQuantidadeValorUnitario", "sim");

        string xml = Serializa(plugin.ConverteGerarNfseEnvio(Pedidos.Lote("101")));

        // With the setting on, the first service (2 units at 30, total 60) is sent as 1 unit at
        // 60, so no quantity of 2 appears.
        Assert.Contains("<Quantidade>1</Quantidade>", xml);
        Assert.Contains("<ValorUnitario>60</ValorUnitario>", xml);
        Assert.DoesNotContain("<Quantidade>2</Quantidade>", xml);
    }

    [Theory]
    [InlineData(1, "-2")]
    [InlineData(2, "-4")]
    [InlineData(3, "-5")]
    public void TipoRpsDaConsultaPorRps(sbyte tipo, string esperado)
    {
        Pedidos.GravaConfiguracao();
        nfsetipos.BeltaroConsultarNfseRpsEnvio envio = new nfsetipos.BeltaroConsultarNfseRpsEnvio
        {
            ConsultarNfseRpsEnvio = new nfsetipos.ConsultarNfseRpsEnvio { IdentificacaoRps = Pedidos.Rps("101", tipo), Prestador = Pedidos.Prestador() }
        };

        // RPS types 1, 2 and 3 map to the codes -2, -4 and -5.
        Assert.Equal(esperado, plugin.ConverteConsultarNfseRpsEnvio(envio).IdentificacaoRps.Tipo);
    }

    [Theory]
    [InlineData("20260000000000123", "123")]
    [InlineData("", "0")]
    public void NumeroNfseLongoEVazio(string numero, string esperado)
    {
        // The 17-digit form, 2026 followed by 13 digits, becomes 123; an empty string gives 0.
        Assert.Equal(esperado, plugins.plugin_agili_blue.retornaNumeroNfse(numero));
    }
}
