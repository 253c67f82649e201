/*
 * Builds the test inputs. GravaConfiguracao writes integrador_nfse.xml in the working directory
 * with one empresa holding the provider CNPJ, the key and the city CNPJ, plus optional extra tags.
 * The other helpers build nfsetipos requests that share one provider CNPJ, municipal registration
 * 4567 and municipality 1100023. Lote is the main builder: for each RPS number it fills ListaRps,
 * ComplementoRps and ComplementoServicos in step, each complement carrying the same RPS
 * identification as its declaration.
 */
using System;
using System.IO;
using nfsetipos;

/// <summary>
/// Monta os pedidos do integrador e o integrador_nfse.xml usados nos testes.
/// </summary>
static class Pedidos
{
    public const string Cnpj = "11222333000181";
    public const string Chave = "0123456789abcdef0123456789abcdef";

    /// <summary>
    /// complementos are read as name and value pairs, so ("chave", "") appends an empty chave
    /// element after the default one; an odd count throws IndexOutOfRangeException on the last
    /// name.
    /// </summary>
    public static void GravaConfiguracao(params string[] complementos)
    {
        string empresa = "<cnpj>" + Cnpj + "</cnpj><chave>" + Chave + "</chave><CnpjPref>99888777000166</CnpjPref>";
        for (int i = 0; i < complementos.Length; i += 2)
            empresa += "<" + complementos[i] + ">" + complementos[i + 1] + "</" + complementos[i] + ">";
        // Overwrites the whole file on each call, so settings from one test never carry over to
        // the next.
        File.WriteAllText("integrador_nfse.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><empresas><empresa>" + empresa + "</empresa></empresas>");
    }

    public static tcCpfCnpj CpfCnpj(string cnpj = Cnpj)
    {
        return new tcCpfCnpj { Item = cnpj, ItemElementName = ItemChoiceType.Cnpj };
    }

    public static tcIdentificacaoPrestador Prestador()
    {
        return new tcIdentificacaoPrestador { CpfCnpj = CpfCnpj(), InscricaoMunicipal = "4567" };
    }

    /// <summary>
    /// The series is always A, and tipo defaults to 1.
    /// </summary>
    public static tcIdentificacaoRps Rps(string numero, sbyte tipo = 1)
    {
        return new tcIdentificacaoRps { Numero = numero, Serie = "A", Tipo = tipo };
    }

    /// <summary>
    /// Every service uses item 01.07, municipal code 620910000 and aliquota 5; only the value and
    /// the ISS vary.
    /// </summary>
    static tcDadosServico Servico(decimal valor, decimal iss)
    {
        return new tcDadosServico
        {
            Valores = new tcValoresDeclaracaoServico { ValorServicos = valor, ValorIss = iss, ValorIssSpecified = true, Aliquota = 5, AliquotaSpecified = true },
            ItemListaServico = "01.07",
            CodigoTributacaoMunicipio = "620910000",
            CodigoCnae = 6209100,
            Discriminacao = "Suporte técnico",
            CodigoMunicipio = 1100023,
        };
    }

    /// <summary>
    /// Um lote com um RPS de R$ 100 (dois serviços, 60 e 40) para cada número dado.
    /// </summary>
    public static BeltaroEnviarLoteRpsEnvio Lote(params string[] numeros)
    {
        BeltaroEnviarLoteRpsEnvio envio = new BeltaroEnviarLoteRpsEnvio();
        // The lot number is always 7, and QuantidadeRps equals the count of numbers given; Lote()
        // with no numbers yields empty arrays and a count of 0.
        envio.EnviarLoteRpsEnvio = new EnviarLoteRpsEnvio { LoteRps = new tcLoteRps { NumeroLote = "7", CpfCnpj = CpfCnpj(), InscricaoMunicipal = "4567", QuantidadeRps = numeros.Length } };
        envio.ComplementoLote = new ComplementoLote { DadosPrestador = new tcDadosPrestador { IdentificacaoPrestador = Prestador(), Endereco = new tcEndereco { CodigoMunicipio = 1100023 } } };
        envio.EnviarLoteRpsEnvio.LoteRps.ListaRps = new tcDeclaracaoPrestacaoServico[numeros.Length];
        envio.ComplementoRps = new ComplementoRps[numeros.Length];
        // Each RPS has two service complements, at indexes 2i and 2i+1.
        envio.ComplementoServicos = new ComplementoServicos[2 * numeros.Length];
        for (int i = 0; i < numeros.Length; i++)
        {
            tcInfDeclaracaoPrestacaoServico inf = new tcInfDeclaracaoPrestacaoServico
            {
                Rps = new tcInfRps { IdentificacaoRps = Rps(numeros[i]), DataEmissao = new DateTime(2026, 12, 1) },
                Servico = Servico(100, 5),
                Prestador = Prestador(),
                Tomador = new tcDadosTomador
                {
                    IdentificacaoTomador = new tcIdentificacaoTomador { CpfCnpj = CpfCnpj("44555666000177") },
                    RazaoSocial = "Tomador Ltda",
                    Endereco = new tcEndereco { Endereco = "Rua das Flores", Numero = "S/N", Bairro = "Centro", CodigoMunicipio = 1100023, Uf = "RO", Cep = "76870000" },
                    Contato = new tcContato { Telefone = "6935350000", Email = "tomador@example.com" },
                },
                OptanteSimplesNacional = 1,
                RegimeEspecialTributacao = 5,
            };
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[i] = new tcDeclaracaoPrestacaoServico { InfDeclaracaoPrestacaoServico = inf };
            envio.ComplementoRps[i] = new ComplementoRps { IdentificacaoRps = Rps(numeros[i]), Observacao = "Obs " + numeros[i] };
            // Quantity times unit value gives each service total: 2 × 30 = 60 and 1 × 40 = 40.
            // These add up to the declaration's own value of 100, and their ISS of 3 + 2 adds up
            // to its 5.
            envio.ComplementoServicos[2 * i] = new ComplementoServicos { IdentificacaoRps = Rps(numeros[i]), Servico = Servico(60, 3), Quantidade = 2, ValorUnitario = 30 };
            envio.ComplementoServicos[2 * i + 1] = new ComplementoServicos { IdentificacaoRps = Rps(numeros[i]), Servico = Servico(40, 2), Quantidade = 1, ValorUnitario = 40 };
        }
        return envio;
    }
}
