/*
 * Plain public-field classes that XmlSerializer maps to and from the XML messages of one NFS-e
 * namespace. Three root envelopes carry requests: a batch of declarations under LoteRps, a single
 * DeclaracaoPrestacaoServico, and a cancellation request. Two further root types read the replies.
 * The same building blocks nest inside several messages, so tcDeclaracaoPrestacaoServico,
 * tcIdentificacaoPrestador and tcCpfCnpj also reappear inside the tcNfse returned by
 * GerarNfseResposta. Fields become child elements in declaration order, so reordering them changes
 * the written XML. Optional value-type fields are paired with an ignored ...Specified flag, and
 * slots that can take several element names are resolved by runtime type or by a companion
 * ItemChoiceType enum.
 */
namespace nfse_agili_blue
{
    using System.Xml.Serialization;


    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class EnviarLoteRpsEnvio
    {

        /// <summary>
        /// Written as the first child of the root element; a null value omits the element, since no
        /// IsNullable is set on the field.
        /// </summary>
        public string UnidadeGestora;

        /// <summary>
        /// A null LoteRps leaves the whole batch element out of the message.
        /// </summary>
        public tcLoteRps LoteRps;

        /// <summary>
        /// Versao is serialized as a child element after LoteRps, not as an attribute, because no
        /// XmlAttribute is applied.
        /// </summary>
        public string Versao;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcLoteRps
    {

        /// <summary>
        /// Held as a string rather than a numeric type even though the schema type is
        /// nonNegativeInteger, so the caller formats the digits itself, for example "42" for lot
        /// 42.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger")]
        public string NumeroLote;

        public tcIdentificacaoPrestador IdentificacaoPrestador;

        /// <summary>
        /// Set independently of ListaRps; nothing here derives it from the array length, so a batch
        /// of three declarations needs QuantidadeRps = 3 assigned by the caller. Being an int, it
        /// is always written, as 0 when unset.
        /// </summary>
        public int QuantidadeRps;

        /// <summary>
        /// Serialized as a ListaRps wrapper element with one DeclaracaoPrestacaoServico child per
        /// array entry; a null array omits the wrapper, while an empty array writes an empty
        /// ListaRps element.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("DeclaracaoPrestacaoServico", IsNullable = false)]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcDadosServico
    {

        public string Discriminacao;

        public string CodigoCnae;

        public string ItemLei116;

        /// <summary>
        /// Quantidade, ValorServico and the other decimals without a Specified partner are always
        /// written, so an unset value appears as 0 instead of being left out.
        /// </summary>
        public decimal Quantidade;

        public decimal ValorServico;

        public decimal ValorUnitario;

        /// <summary>
        /// XmlSerializer writes ValorUnitario only when this flag is true and sets the flag to true
        /// when the element is read; assigning ValorUnitario alone leaves the element out.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorUnitarioSpecified;

        public decimal ValorDesconto;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorDescontoSpecified;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcIdentificacaoMunicipioIncidencia
    {

        /// <summary>
        /// Same three fields as tcIdentificacaoMunicipio but a distinct type, so a value of one
        /// cannot be assigned to a field of the other.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string CodigoMunicipioIBGE;

        public string Descricao;

        public string Uf;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcExigibilidadeISSQN
    {

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string Codigo;

        public string Descricao;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcResponsavelISSQN
    {

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string Codigo;

        public string Descricao;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcRegimeEspecialTributacao
    {

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string Codigo;

        public string Descricao;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcItemUsado
    {

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string IdItemUsado;

        public string DescricaoItemUsado;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string IdUnidadeMedida;

        public string DescricaoUnidadeMedida;

        public decimal Quantidade;

        public decimal ValorTotal;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcNotaUsada
    {

        /// <summary>
        /// A nested CpfCnpj element whose single child is either Cpf or Cnpj, chosen through
        /// tcCpfCnpj.ItemElementName.
        /// </summary>
        public tcCpfCnpj CpfCnpj;

        public string NomeFornecedor;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger")]
        public string NumeroNF;

        /// <summary>
        /// DataType date makes the serializer write only the yyyy-MM-dd part; any time of day set
        /// here is dropped on output and reads back as midnight.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "date")]
        public System.DateTime DataNF;

        /// <summary>
        /// Wrapper ListaItemUsado with ItemUsado children; ListaNotaUsada and ListaServico use the
        /// same wrapper-and-item pattern.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("ItemUsado", IsNullable = false)]
        public tcItemUsado[] ListaItemUsado;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcCpfCnpj
    {

        /// <summary>
        /// One string slot serialized under two possible element names. ItemElementName picks Cpf
        /// or Cnpj when writing and records which one was found when reading. The enum default is
        /// Cpf, so a CNPJ value written without setting ItemElementName to Cnpj comes out as a Cpf
        /// element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Cpf", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Cnpj", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public string Item;

        /// <summary>
        /// Never written itself; it only drives the element name used for Item.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType1 ItemElementName;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcDadosMaterialUsado
    {

        public string CodigoObra;

        public string Art;

        [System.Xml.Serialization.XmlArrayItemAttribute("NotaUsada", IsNullable = false)]
        public tcNotaUsada[] ListaNotaUsada;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcIdentificacaoIntermediario
    {

        public tcCpfCnpj CpfCnpj;

        public string InscricaoMunicipal;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcDadosIntermediario
    {

        public tcIdentificacaoIntermediario IdentificacaoIntermediario;

        public string RazaoSocial;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcContato
    {

        public string Telefone;

        public string Email;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcEnderecoExterior
    {

        public string Descricao;

        public tcIdentificacaoPais Pais;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcIdentificacaoPais
    {

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string CodigoPaisBacen;

        public string Descricao;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcIdentificacaoMunicipio
    {

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string CodigoMunicipioIBGE;

        public string Descricao;

        public string Uf;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcEndereco
    {

        public string TipoLogradouro;

        public string Logradouro;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string Numero;

        public string Complemento;

        public string Bairro;

        public tcIdentificacaoMunicipio Municipio;

        public tcIdentificacaoPais Pais;

        public string Cep;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcIdentificacaoTomador
    {

        public tcCpfCnpj CpfCnpj;

        public string InscricaoMunicipal;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcDadosTomador
    {

        public tcIdentificacaoTomador IdentificacaoTomador;

        public string RazaoSocial;

        /// <summary>
        /// An sbyte holds -128 to 127 and, as a value type with no Specified flag, is always
        /// written; 0 is emitted when nothing is assigned.
        /// </summary>
        public sbyte LocalEndereco;

        /// <summary>
        /// No choice identifier here: the serializer picks EnderecoExterior or Endereco from the
        /// runtime type of the object, so assigning a tcEndereco writes an Endereco element. Any
        /// other type makes serialization throw, and null omits the element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("EnderecoExterior", typeof(tcEnderecoExterior))]
        [System.Xml.Serialization.XmlElementAttribute("Endereco", typeof(tcEndereco))]
        public object Item;

        public tcContato Contato;

        public string InscricaoEstadual;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcIdentificacaoRps
    {

        [System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger")]
        public string Numero;

        public string Serie;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string Tipo;

        public string Descricao;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcRps
    {

        public tcIdentificacaoRps IdentificacaoRps;

        /// <summary>
        /// Date-only, unlike tcNfse.DataEmissao, which carries no DataType and is written as a full
        /// dateTime with time of day.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "date")]
        public System.DateTime DataEmissao;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcDeclaracaoPrestacaoServico
    {

        public tcIdentificacaoPrestador IdentificacaoPrestador;

        /// <summary>
        /// Kept as text under a nonNegativeInteger schema type; null omits the element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger")]
        public string NfseSubstituida;

        public tcRps Rps;

        public tcDadosTomador DadosTomador;

        public tcDadosIntermediario DadosIntermediario;

        public tcDadosMaterialUsado DadosMaterialUsado;

        public tcRegimeEspecialTributacao RegimeEspecialTributacao;

        /// <summary>
        /// OptanteSimplesNacional, OptanteMEISimei and ISSQNRetido are small signed numbers that
        /// are always emitted, with 0 when unset.
        /// </summary>
        public sbyte OptanteSimplesNacional;

        public sbyte OptanteMEISimei;

        public sbyte ISSQNRetido;

        public tcResponsavelISSQN ResponsavelISSQN;

        public string CodigoAtividadeEconomica;

        public string ItemLei116AtividadeEconomica;

        public tcExigibilidadeISSQN ExigibilidadeISSQN;

        public string BeneficioProcesso;

        public tcIdentificacaoMunicipioIncidencia MunicipioIncidencia;

        /// <summary>
        /// ValorServicos and ValorLiquido have no Specified partner and are always sent; the
        /// retention amounts that follow are sent only when their own flag is true.
        /// </summary>
        public decimal ValorServicos;

        public decimal ValorDescontos;

        /// <summary>
        /// Every ...Specified flag in this class follows one rule: XmlIgnore keeps the flag out of
        /// the XML, the serializer omits the paired value while the flag is false, and reading sets
        /// it to true if the element appeared. Setting ValorPis = 12.50m without ValorPisSpecified
        /// = true sends no ValorPis element.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorDescontosSpecified;

        public decimal ValorPis;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorPisSpecified;

        public decimal ValorCofins;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorCofinsSpecified;

        public decimal ValorInss;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorInssSpecified;

        public decimal ValorIrrf;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorIrrfSpecified;

        public decimal ValorCsll;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorCsllSpecified;

        public decimal ValorOutrasRetencoes;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorOutrasRetencoesSpecified;

        public decimal ValorBaseCalculoISSQN;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorBaseCalculoISSQNSpecified;

        public decimal AliquotaISSQN;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AliquotaISSQNSpecified;

        public decimal ValorISSQNCalculado;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorISSQNCalculadoSpecified;

        /// <summary>
        /// Text under an integer schema type; null leaves the element out, whereas PercAbatimento
        /// below depends on its own flag instead.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string TipoAbatimento;

        public decimal PercAbatimento;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PercAbatimentoSpecified;

        public decimal ValorISSQNRecolher;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorISSQNRecolherSpecified;

        public decimal ValorDeducaoConstCivil;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorDeducaoConstCivilSpecified;

        public decimal ValorLiquido;

        public string Observacao;

        public string Complemento;

        /// <summary>
        /// Wrapper ListaServico with DadosServico children, written after Complemento and before
        /// Versao.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("DadosServico", IsNullable = false)]
        public tcDadosServico[] ListaServico;

        /// <summary>
        /// Versao is an element here too, written last inside the declaration.
        /// </summary>
        public string Versao;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [System.Xml.Serialization.XmlRootAttribute("DSAKeyValue", Namespace = "http://www.w3.org/2000/09/xmldsig#", IsNullable = false)]
    public partial class DSAKeyValueType
    {

        /// <summary>
        /// P, Q, G, Y, J, Seed and PgenCounter are byte arrays that the serializer encodes as
        /// base64 text in the XML signature namespace; a null array omits its element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] P;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] Q;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] G;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] Y;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] J;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] Seed;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] PgenCounter;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable = false)]
    public partial class EnviarLoteRpsResposta
    {

        /// <summary>
        /// A null UnidadeGestora omits the element; when present it is the first child of the
        /// reply.
        /// </summary>
        public string UnidadeGestora;

        /// <summary>
        /// A single object slot mapped to five possible element names. After reading,
        /// ItemElementName says which element the value came from, and it must be set before
        /// writing. The runtime type must agree with that name: DateTime for DataRecebimento,
        /// tcMensagemRetorno[] for ListaMensagemRetorno and string for the others, or serialization
        /// fails.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Protocolo", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Versao", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("DataRecebimento", typeof(System.DateTime))]
        [System.Xml.Serialization.XmlElementAttribute("NumeroLote", typeof(string), DataType = "nonNegativeInteger")]
        [System.Xml.Serialization.XmlElementAttribute("ListaMensagemRetorno", typeof(tcMensagemRetorno[]))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item;

        /// <summary>
        /// Starts as DataRecebimento, the first enum member, so a reply built in code with a string
        /// Item and no explicit choice will not serialize.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType2 ItemElementName;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcMensagemRetorno
    {

        public string Codigo;

        public string Mensagem;

        public string Correcao;

        public string Versao;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable = false)]
    public partial class GerarNfseEnvio
    {

        public string UnidadeGestora;

        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable = false)]
    public partial class GerarNfseResposta
    {

        public string UnidadeGestora;

        /// <summary>
        /// Chosen by runtime type: a reply carrying Nfse deserializes to a tcNfse, and one carrying
        /// ListaMensagemRetorno deserializes to a tcMensagemRetorno array. Callers therefore test
        /// the type of Item before casting.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ListaMensagemRetorno", typeof(tcMensagemRetorno[]))]
        [System.Xml.Serialization.XmlElementAttribute("Nfse", typeof(tcNfse))]
        public object Item;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcNfse
    {

        [System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger")]
        public string Numero;

        public string CodigoAutenticidade;

        /// <summary>
        /// No DataType, so this is a full xs:dateTime, and a time of day is kept on both read and
        /// write.
        /// </summary>
        public System.DateTime DataEmissao;

        public tcSituacaoNfse SituacaoNfse;

        public tcIdentificacaoOrgaoGerador IdentificacaoOrgaoGerador;

        public tcDadosPrestador DadosPrestador;

        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcSituacaoNfse
    {

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string Codigo;

        public string Descricao;

        public System.DateTime DataCancelamento;

        /// <summary>
        /// DataCancelamento is read and written only when this flag is true; a note without that
        /// element leaves the flag false and DataCancelamento at DateTime.MinValue.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DataCancelamentoSpecified;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string CodigoCancelamento;

        public string MotivoCancelamento;

        public string JustificativaCancelamento;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcIdentificacaoOrgaoGerador
    {

        public tcIdentificacaoMunicipio Municipio;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcDadosPrestador
    {

        public string RazaoSocial;

        public string NomeFantasia;

        public tcEndereco Endereco;

        public tcContato Contato;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable = false)]
    public partial class CancelarNfseEnvio
    {

        public string UnidadeGestora;

        public tcPedidoCancelamento PedidoCancelamento;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcPedidoCancelamento
    {

        public tcIdentificacaoNfse IdentificacaoNfse;

        /// <summary>
        /// Cancellation code kept as text under an integer schema type; JustificativaCancelamento
        /// and Versao follow it in this order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string CodigoCancelamento;

        public string JustificativaCancelamento;

        public string Versao;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcIdentificacaoPrestador
    {

        /// <summary>
        /// The company's access key, read from integrador_nfse.xml, written as ChaveDigital.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ChaveDigital")]
        public string Item;

        /// <summary>
        /// Written after ChaveDigital, with InscricaoMunicipal last.
        /// </summary>
        public tcCpfCnpj CpfCnpj;

        public string InscricaoMunicipal;
    }

    /// <summary>
    /// IncludeInSchema = false keeps this enum out of any generated schema; its member names must
    /// equal the element names on tcCpfCnpj.Item, since they are matched by name.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd", IncludeInSchema = false)]
    public enum ItemChoiceType1
    {

        Cpf,

        Cnpj,
    }

    /// <summary>
    /// Member order sets the numeric values, so DataRecebimento is 0; each member name must match
    /// an element name listed on EnviarLoteRpsResposta.Item, and renaming one breaks that match.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.agili.com.br/nfse_v_1.00.xsd", IncludeInSchema = false)]
    public enum ItemChoiceType2
    {

        DataRecebimento,

        ListaMensagemRetorno,

        NumeroLote,

        Protocolo,

        Versao,
    }
}
