// Tipos da NFS-e ABRASF 2.0 e dos envelopes 'Beltaro' do gateway, no formato das classes que o xsd.exe
// gera do nfse.xsd (opcao /fields), apenas com os membros que os plug-ins usam.

namespace nfsetipos
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class BeltaroEnviarLoteRpsEnvio
    {
        /// <summary>
        /// Nests the standard ABRASF request element unchanged inside the envelope, with the extra
        /// data in the members after it. XmlSerializer writes public fields in declaration order,
        /// so moving a field changes the element order in the XML.
        /// </summary>
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;

        /// <summary>
        /// A null reference field is simply not written. An absent element reads back as null, so
        /// check Credenciais before reading Senha.
        /// </summary>
        public tcCredenciais Credenciais;

        public tcComplementoLote ComplementoLote;

        /// <summary>
        /// XmlElement on an array writes each entry as a repeated ComplementoRps element directly
        /// inside the envelope, with no wrapping element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ComplementoRps")]
        public tcComplementoRps[] ComplementoRps;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcCredenciais
    {
        public string Senha;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcComplementoLote
    {
        public tcDadosPrestador DadosPrestador;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcComplementoRps
    {
        public string InscricaoEstadualTomador;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class BeltaroConsultarLoteRpsEnvio
    {
        public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class BeltaroConsultarNfseRpsEnvio
    {
        public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class BeltaroConsultarNfseEnvio
    {
        public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class BeltaroCancelarNfseEnvio
    {
        public CancelarNfseEnvio CancelarNfseEnvio;

        public tcCredenciais Credenciais;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class EnviarLoteRpsEnvio
    {
        /// <summary>
        /// EnviarLoteRpsEnvio also carries XmlRoot, so it can be read or written as a document of
        /// its own as well as nested in the envelope.
        /// </summary>
        public tcLoteRps LoteRps;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcLoteRps
    {
        /// <summary>
        /// DataType nonNegativeInteger maps the element to that schema type, while the value stays
        /// a .NET string. The number is therefore not limited to the range of int or long.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger")]
        public string NumeroLote;

        public tcCpfCnpj CpfCnpj;

        /// <summary>
        /// XmlArrayItem gives the wrapped form: one ListaRps element holding one Rps element per
        /// entry. Because IsNullable is false, a null entry is not written as an xsi:nil element.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("Rps", IsNullable = false)]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcCpfCnpj
    {
        /// <summary>
        /// One string stands for either a Cnpj or a Cpf element. Both alternatives are strings, so
        /// the type cannot tell them apart, and XmlChoiceIdentifier hands the choice to
        /// ItemElementName. Example: Item "123" with ItemElementName Cpf is written as
        /// &lt;Cpf&gt;123&lt;/Cpf&gt;, and reading that element sets ItemElementName back to Cpf.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Cnpj", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Cpf", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public string Item;

        /// <summary>
        /// XmlIgnore keeps the selector out of the XML. Its default is Cnpj, the first enum member,
        /// so a tcCpfCnpj built in code without setting it is written as Cnpj.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType ItemElementName;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;

        public tcDadosServico Servico;

        public tcIdentificacaoPrestador Prestador;

        public tcDadosTomador Tomador;

        /// <summary>
        /// An sbyte holds -128 to 127, and a number outside that range in the XML makes
        /// deserialization throw. With no Specified companion the field is always written, as 0
        /// when unset, and an absent element also reads as 0.
        /// </summary>
        public sbyte OptanteSimplesNacional;

        public sbyte IncentivoFiscal;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;

        /// <summary>
        /// DataType date writes only the date part, as yyyy-MM-dd, and reads it back with midnight
        /// as the time. DataEmissao in tcInfNfse has no DataType, so it keeps the time of day.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "date")]
        public System.DateTime DataEmissao;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoRps
    {
        [System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger")]
        public string Numero;

        public string Serie;

        /// <summary>
        /// Like the other sbyte codes without a Specified field, Tipo is always written, so an
        /// unset value goes out as 0.
        /// </summary>
        public sbyte Tipo;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;

        public sbyte IssRetido;

        public string ItemListaServico;

        public string Discriminacao;

        /// <summary>
        /// An int with no Specified companion is always written. An unset code therefore appears as
        /// 0 rather than being left out.
        /// </summary>
        public int CodigoMunicipio;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcValoresDeclaracaoServico
    {
        /// <summary>
        /// ValorServicos, and Aliquota below, have no Specified field, so they are always written,
        /// as 0 when unset. The other amounts in this class are written only when their flag is
        /// true.
        /// </summary>
        public decimal ValorServicos;

        public decimal ValorDeducoes;

        /// <summary>
        /// XmlSerializer pairs a bool named XSpecified with the member X. While the flag is false,
        /// ValorDeducoes is left out even if it holds a value; on reading, the flag becomes true
        /// only when the element was present. Setting the amount without setting the flag loses it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorDeducoesSpecified;

        public decimal ValorPis;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorPisSpecified;

        public decimal ValorCofins;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorCofinsSpecified;

        public decimal ValorInss;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorInssSpecified;

        public decimal ValorIr;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorIrSpecified;

        public decimal ValorCsll;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorCsllSpecified;

        public decimal OutrasRetencoes;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OutrasRetencoesSpecified;

        public decimal ValorIss;

        /// <summary>
        /// Test ValorIssSpecified to tell an absent ValorIss element from one that holds zero,
        /// because both leave ValorIss at 0.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorIssSpecified;

        /// <summary>
        /// XmlSerializer writes decimals with XmlConvert, independent of the machine's culture. The
        /// separator is therefore always a point: 2.5 is written as 2.5, never 2,5.
        /// </summary>
        public decimal Aliquota;

        public decimal DescontoIncondicionado;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DescontoIncondicionadoSpecified;

        public decimal DescontoCondicionado;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DescontoCondicionadoSpecified;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoPrestador
    {
        /// <summary>
        /// Uses the same Cnpj/Cpf choice as tcLoteRps.CpfCnpj, so ItemElementName must be set here
        /// too.
        /// </summary>
        public tcCpfCnpj CpfCnpj;

        public string InscricaoMunicipal;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosPrestador
    {
        /// <summary>
        /// Reached through BeltaroEnviarLoteRpsEnvio.ComplementoLote, so this address travels
        /// outside the ABRASF request itself.
        /// </summary>
        public tcEndereco Endereco;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosTomador
    {
        /// <summary>
        /// Each part of the tomador may be null and is then omitted from the XML. Code reading
        /// these fields must check each one.
        /// </summary>
        public tcIdentificacaoTomador IdentificacaoTomador;

        public string RazaoSocial;

        public tcEndereco Endereco;

        public tcContato Contato;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;

        public string InscricaoMunicipal;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcEndereco
    {
        public string Endereco;

        public string Numero;

        public string Complemento;

        public string Bairro;

        /// <summary>
        /// An int with no Specified flag, so it is always written, as 0 when unset.
        /// </summary>
        public int CodigoMunicipio;

        public string Uf;

        public string Cep;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcContato
    {
        public string Telefone;

        public string Email;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class EnviarLoteRpsResposta
    {
        /// <summary>
        /// Holds the response's elements in document order. Each entry's .NET type follows its
        /// element: DataRecebimento becomes a DateTime, while NumeroLote and Protocolo become
        /// strings. Since two of these alternatives are strings, the runtime type alone cannot say
        /// which element an entry came from.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataRecebimento", typeof(System.DateTime))]
        [System.Xml.Serialization.XmlElementAttribute("NumeroLote", typeof(string), DataType = "nonNegativeInteger")]
        [System.Xml.Serialization.XmlElementAttribute("Protocolo", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items;

        /// <summary>
        /// ItemsElementName[i] names the element of Items[i], and XmlIgnore keeps this array out of
        /// the XML. When writing, fill both arrays in step. After reading, find Protocolo in this
        /// array and take Items at the same index.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType3[] ItemsElementName;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfNfse
    {
        [System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger")]
        public string Numero;

        public string CodigoVerificacao;

        /// <summary>
        /// With no DataType, the value is an xs:dateTime, so the time of day is carried, unlike
        /// tcInfRps.DataEmissao.
        /// </summary>
        public System.DateTime DataEmissao;

        public tcValoresNfse ValoresNfse;

        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcValoresNfse
    {
        public decimal BaseCalculo;

        /// <summary>
        /// Same XSpecified convention as in tcValoresDeclaracaoServico: BaseCalculo, Aliquota and
        /// ValorIss are written only when their flag is true.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaseCalculoSpecified;

        public decimal Aliquota;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AliquotaSpecified;

        public decimal ValorIss;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorIssSpecified;

        /// <summary>
        /// With no Specified companion, ValorLiquidoNfse is always written, as 0 when unset.
        /// </summary>
        public decimal ValorLiquidoNfse;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcCompNfse
    {
        /// <summary>
        /// Reaching a note number takes the chain CompNfse.Nfse.InfNfse.Numero. Any link can be
        /// null when its element is absent from the XML.
        /// </summary>
        public tcNfse Nfse;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcNfse
    {
        public tcInfNfse InfNfse;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;

        public string Protocolo;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarLoteRpsResposta
    {
        /// <summary>
        /// An sbyte with no Specified flag, so a response without Situacao reads as 0.
        /// </summary>
        public sbyte Situacao;

        /// <summary>
        /// Holds a ListaMensagemRetorno or a ConsultarLoteRpsRespostaListaNfse, depending on which
        /// element the XML contains. The two types differ, so no choice identifier is needed and
        /// the caller tells them apart by testing the runtime type. Null means neither element was
        /// present.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [System.Xml.Serialization.XmlElementAttribute("ListaNfse", typeof(ConsultarLoteRpsRespostaListaNfse))]
        public object Item;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class ConsultarLoteRpsRespostaListaNfse
    {
        /// <summary>
        /// AnonymousType marks a type defined inline under ListaNfse in the schema. XmlElement on
        /// the array writes each CompNfse element directly inside ListaNfse.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;

        public tcIdentificacaoPrestador Prestador;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseRpsResposta
    {
        /// <summary>
        /// Either a tcCompNfse for the note found or a ListaMensagemRetorno with errors. Test the
        /// runtime type, as with ConsultarLoteRpsResposta.Item.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("CompNfse", typeof(tcCompNfse))]
        [System.Xml.Serialization.XmlElementAttribute("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;

        /// <summary>
        /// Another inline schema type, written as the Faixa element. Only the starting note number
        /// is modelled here.
        /// </summary>
        public ConsultarNfseFaixaEnvioFaixa Faixa;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class ConsultarNfseFaixaEnvioFaixa
    {
        [System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger")]
        public string NumeroNfseInicial;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseFaixaResposta
    {
        /// <summary>
        /// Either the CompNfse of a note or a ListaMensagemRetorno. The two differ in type, so a
        /// runtime type test picks the branch.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("CompNfse", typeof(tcCompNfse))]
        [System.Xml.Serialization.XmlElementAttribute("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class CancelarNfseEnvio
    {
        /// <summary>
        /// Reaching the note to cancel takes the chain
        /// Pedido.InfPedidoCancelamento.IdentificacaoNfse, and each step may be null.
        /// </summary>
        public tcPedidoCancelamento Pedido;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;

        /// <summary>
        /// Unlike the other sbyte codes, CodigoCancelamento has a Specified companion. It is
        /// written only when CodigoCancelamentoSpecified is true.
        /// </summary>
        public sbyte CodigoCancelamento;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CodigoCancelamentoSpecified;

        /// <summary>
        /// XmlAttribute writes Id as an attribute of InfPedidoCancelamento, not as a child element,
        /// typed xs:ID. A null Id leaves the attribute out.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "ID")]
        public string Id;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoNfse
    {
        /// <summary>
        /// Kept as a string, like the other nonNegativeInteger numbers.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger")]
        public string Numero;

        public tcCpfCnpj CpfCnpj;

        public string InscricaoMunicipal;

        public int CodigoMunicipio;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class CancelarNfseResposta
    {
        /// <summary>
        /// Either a ListaMensagemRetorno or a RetCancelamento. Test the runtime type to know
        /// whether the cancellation was refused or confirmed.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [System.Xml.Serialization.XmlElementAttribute("RetCancelamento", typeof(RetCancelamento))]
        public object Item;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class RetCancelamento
    {
        /// <summary>
        /// Each cancelled note appears as a repeated NfseCancelamento element inside
        /// RetCancelamento, with no extra wrapper.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("NfseCancelamento")]
        public tcCancelamentoNfse[] NfseCancelamento;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcCancelamentoNfse
    {
        public tcConfirmacaoCancelamento Confirmacao;

        /// <summary>
        /// Written as an attribute of type xs:token rather than as an element.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "token")]
        public string versao;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcConfirmacaoCancelamento
    {
        /// <summary>
        /// Reuses tcPedidoCancelamento, so the confirmation carries the same InfPedidoCancelamento
        /// structure, including its Id attribute.
        /// </summary>
        public tcPedidoCancelamento Pedido;

        /// <summary>
        /// No DataType, so the time of the confirmation is kept along with the date.
        /// </summary>
        public System.DateTime DataHora;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ListaMensagemRetorno
    {
        /// <summary>
        /// The string built by Rotinas.OperacaoNaoImplementada has this shape in the ABRASF
        /// namespace. It reads back as one entry with Codigo E999.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcMensagemRetorno
    {
        public string Codigo;

        public string Mensagem;
    }

    /// <summary>
    /// IncludeInSchema false keeps this enum out of the schema, since it only records the choice.
    /// XmlSerializer matches each member name to the element of the same name, so Cnpj and Cpf must
    /// equal the names in the XmlElement attributes on tcCpfCnpj.Item.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        Cnpj,
        Cpf
    }

    /// <summary>
    /// The member names must equal the three element names declared on EnviarLoteRpsResposta.Items.
    /// Renaming one breaks both reading and writing.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
    public enum ItemsChoiceType3
    {
        DataRecebimento,
        NumeroLote,
        Protocolo
    }
}
