/*
 * Maps request and reply XML documents to plain classes for
 * System.Xml.Serialization.XmlSerializer, all in one XML namespace. Each class marked as an XML
 * root is a whole message that the serializer reads or writes, and the other classes are nested
 * elements inside those messages. Most reply classes hold a single object Item, and which element
 * it becomes depends on the runtime type stored there. Fields are written in declaration order, so
 * reordering them changes the element order in the produced XML.
 */
namespace nfse_agili_blue {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcIdentificacaoNfse {
        
        /// <summary>
        /// DataType nonNegativeInteger kept as a string, so any length of digits fits without
        /// numeric overflow; the serializer writes the text as given.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string Numero;
        
        public tcIdentificacaoPrestador IdentificacaoPrestador;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable=false)]
    public partial class CancelarNfseResposta {
        
        public string UnidadeGestora;
        
        /// <summary>
        /// Item is a choice: on write the serializer picks the element name from the runtime type
        /// (DateTime gives DataHora, string gives ProtocoloRequerimentoCancelamento, and so on); on
        /// read it holds whichever one element appeared. Assigning a type not in this list makes
        /// serialization fail.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataHora", typeof(System.DateTime))]
        [System.Xml.Serialization.XmlElementAttribute("PedidoCancelamento", typeof(tcPedidoCancelamento))]
        [System.Xml.Serialization.XmlElementAttribute("ProtocoloRequerimentoCancelamento", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("ListaMensagemRetorno", typeof(tcMensagemRetorno[]))]
        public object Item;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable=false)]
    public partial class SubstituirNfseEnvio {
        
        public string UnidadeGestora;
        
        /// <summary>
        /// Fields are serialized in this order, so the cancellation request is written before the
        /// service declaration.
        /// </summary>
        public tcPedidoCancelamento PedidoCancelamento;
        
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable=false)]
    public partial class SubstituirNfseResposta {
        
        public string UnidadeGestora;
        
        /// <summary>
        /// Choice between a RetSubstituicao result and a message list; on read, check the runtime
        /// type of Item to tell success from returned messages.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("RetSubstituicao", typeof(SubstituirNfseRespostaRetSubstituicao))]
        [System.Xml.Serialization.XmlElementAttribute("ListaMensagemRetorno", typeof(tcMensagemRetorno[]))]
        public object Item;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class SubstituirNfseRespostaRetSubstituicao {
        
        public SubstituirNfseRespostaRetSubstituicaoNfseSubstituida NfseSubstituida;
        
        public SubstituirNfseRespostaRetSubstituicaoNfseSubstituidora NfseSubstituidora;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class SubstituirNfseRespostaRetSubstituicaoNfseSubstituida {
        
        public tcPedidoCancelamento PedidoCancelamento;
        
        /// <summary>
        /// DateTime is a value type without a Specified flag, so it is always written, as
        /// DateTime.MinValue if never set.
        /// </summary>
        public System.DateTime DataHora;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class SubstituirNfseRespostaRetSubstituicaoNfseSubstituidora {
        
        public tcNfse Nfse;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable=false)]
    public partial class ConsultarLoteRpsEnvio {
        
        public string UnidadeGestora;
        
        public tcIdentificacaoPrestador IdentificacaoPrestador;
        
        public string Protocolo;
        
        /// <summary>
        /// Plain string with no DataType, so the serializer accepts any text here.
        /// </summary>
        public string Versao;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable=false)]
    public partial class ConsultarLoteRpsResposta {
        
        public string UnidadeGestora;
        
        /// <summary>
        /// Integer code held as text; parse it before comparing values, since "01" and "1" differ
        /// as strings.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string Situacao;
        
        /// <summary>
        /// Both choices are arrays, told apart only by element type: a tcNfse[] is written as
        /// ListaNfse and a tcMensagemRetorno[] as ListaMensagemRetorno.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ListaMensagemRetorno", typeof(tcMensagemRetorno[]))]
        [System.Xml.Serialization.XmlElementAttribute("ListaNfse", typeof(tcNfse[]))]
        public object Item;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable=false)]
    public partial class ConsultarNfseRpsEnvio {
        
        public string UnidadeGestora;
        
        public tcIdentificacaoRps IdentificacaoRps;
        
        public tcIdentificacaoPrestador IdentificacaoPrestador;
        
        public string Versao;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable=false)]
    public partial class ConsultarNfseRpsResposta {
        
        public string UnidadeGestora;
        
        /// <summary>
        /// A single tcNfse becomes the Nfse element, while an array of tcMensagemRetorno becomes
        /// ListaMensagemRetorno.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Nfse", typeof(tcNfse))]
        [System.Xml.Serialization.XmlElementAttribute("ListaMensagemRetorno", typeof(tcMensagemRetorno[]))]
        public object Item;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable=false)]
    public partial class ConsultarNfseFaixaEnvio {
        
        public string UnidadeGestora;
        
        public tcIdentificacaoPrestador IdentificacaoPrestador;
        
        /// <summary>
        /// Range start; it and NumeroNfseFinal are strings, so ordering between them is not checked
        /// here, and comparing them as text would rank "9" above "10".
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string NumeroNfseInicial;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string NumeroNfseFinal;
        
        public string Versao;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable=false)]
    public partial class ConsultarNfseFaixaResposta {
        
        public string UnidadeGestora;
        
        /// <summary>
        /// Same choice as in the batch reply: an array type decides between ListaNfse and
        /// ListaMensagemRetorno.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ListaMensagemRetorno", typeof(tcMensagemRetorno[]))]
        [System.Xml.Serialization.XmlElementAttribute("ListaNfse", typeof(tcNfse[]))]
        public object Item;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable=false)]
    public partial class ConsultarRequerimentoCancelamentoEnvio {
        
        public string UnidadeGestora;
        
        public tcIdentificacaoPrestador IdentificacaoPrestador;
        
        public string Protocolo;
        
        public string Versao;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd", IsNullable=false)]
    public partial class ConsultarRequerimentoCancelamentoResposta {
        
        public string UnidadeGestora;
        
        public tcSituacaoRequerimentoCancelamento SituacaoRequerimentoCancelamento;
        
        /// <summary>
        /// Unlike the other replies, this is a fixed array rather than a choice: the serializer
        /// wraps the items in ListaMensagemRetorno with one MensagemRetorno child each, and null
        /// entries are skipped rather than written as nil. A null array leaves out the wrapper.
        /// </summary>
        [System.Xml.Serialization.XmlArrayAttribute("ListaMensagemRetorno")]
        [System.Xml.Serialization.XmlArrayItemAttribute("MensagemRetorno", IsNullable=false)]
        public tcMensagemRetorno[] Item;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agili.com.br/nfse_v_1.00.xsd")]
    public partial class tcSituacaoRequerimentoCancelamento {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string Codigo;
        
        public string Descricao;
        
        /// <summary>
        /// Always serialized, since it has no matching Specified field.
        /// </summary>
        public System.DateTime DataRequerimento;
        
        /// <summary>
        /// Written only when DataAvaliacaoSpecified is true; setting this date alone does not put
        /// it in the XML.
        /// </summary>
        public System.DateTime DataAvaliacao;
        
        /// <summary>
        /// XmlIgnore keeps this flag out of the XML; the serializer sets it to true when
        /// DataAvaliacao is read and checks it before writing that date.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DataAvaliacaoSpecified;
        
        public string Protocolo;
        
        public string JustificativaCancelamento;
        
        public string Observacao;
    }
}
