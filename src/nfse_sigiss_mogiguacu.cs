// Proxy cliente do WebService SigISS de Mogi Guacu (SOAP 1.1, rpc/encoded, urn:sigiss_ws), no formato
// que o wsdl.exe gera, apenas com as operacoes e os campos que o plug-in usa.

namespace nfse_sigiss_mogiguacu
{
    [System.Web.Services.WebServiceBindingAttribute(Name = "sigiss_wsBinding", Namespace = "urn:sigiss_ws")]
    public partial class WebServiceSigISS : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        /// <summary>
        /// SoapRpcMethod makes this an RPC-style, SOAP-encoded call with the given SOAPAction.
        /// Invoke sends the object array as the operation's parameters in order and returns the
        /// output values in order: the RetornoNota result first, then the DescricaoErros out
        /// parameter.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:sigiss_ws#GerarNota", RequestNamespace = "urn:sigiss_ws", ResponseNamespace = "urn:sigiss_ws")]
        [return: System.Xml.Serialization.SoapElementAttribute("RetornoNota")]
        public tcRetornoNota GerarNota(tcDescricaoRps DescricaoRps, out tcEstruturaDescricaoErros[] DescricaoErros)
        {
            // Invoke throws on a SOAP fault or a transport failure. In that case neither the
            // result nor DescricaoErros is assigned to the caller.
            object[] results = this.Invoke("GerarNota", new object[] {
                        DescricaoRps});
            // The index follows the order of outputs: 0 is the return value, 1 is the only out
            // parameter.
            DescricaoErros = ((tcEstruturaDescricaoErros[])(results[1]));
            return ((tcRetornoNota)(results[0]));
        }

        /// <summary>
        /// Same pattern as GerarNota, with the same error structure in DescricaoErros.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:sigiss_ws#CancelarNota", RequestNamespace = "urn:sigiss_ws", ResponseNamespace = "urn:sigiss_ws")]
        [return: System.Xml.Serialization.SoapElementAttribute("RetornoNota")]
        public tcRetornoNota CancelarNota(tcDadosCancelaNota DadosCancelaNota, out tcEstruturaDescricaoErros[] DescricaoErros)
        {
            object[] results = this.Invoke("CancelarNota", new object[] {
                        DadosCancelaNota});
            DescricaoErros = ((tcEstruturaDescricaoErros[])(results[1]));
            return ((tcRetornoNota)(results[0]));
        }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "urn:sigiss_ws")]
    public partial class tcDescricaoRps
    {
        /// <summary>
        /// SoapType gives SOAP-encoded serialization: each field becomes a child element carrying
        /// its xsi:type. Most amounts, such as valor and the taxes, are strings, so the caller
        /// decides their text format.
        /// </summary>
        public string ccm;

        public string cnpj;

        public string senha;

        public string aliquota_simples;

        public string id_sis_legado;

        public int servico;

        public string situacao;

        public string retencao_iss;

        public int outro_municipio;

        public int cod_outro_municipio;

        public string valor;

        /// <summary>
        /// The @ lets the field be named base despite the C# keyword, and the element is still
        /// written as base.
        /// </summary>
        public string @base;

        public string irrf;

        public string pis;

        public string cofins;

        public string csll;

        public string inss;

        public string descricaoNF;

        public int tomador_tipo;

        public string tomador_im;

        public string tomador_cnpj;

        public string tomador_ie;

        public string tomador_razao;

        public string tomador_fantasia;

        public string tomador_endereco;

        public string tomador_numero;

        public string tomador_complemento;

        public string tomador_bairro;

        public string tomador_CEP;

        public string tomador_cod_cidade;

        public string tomador_email;

        public string tomador_fone;

        /// <summary>
        /// The RPS date goes as three separate integers, rps_dia, rps_mes and rps_ano, not as one
        /// date value.
        /// </summary>
        public int rps_num;

        public string rps_serie;

        public int rps_dia;

        public int rps_mes;

        public int rps_ano;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "urn:sigiss_ws")]
    public partial class tcDadosCancelaNota
    {
        /// <summary>
        /// ccm is an int here but a string in tcDescricaoRps, so the two requests fill it
        /// differently.
        /// </summary>
        public int ccm;

        public string cnpj;

        public string senha;

        public int nota;

        public string motivo;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "urn:sigiss_ws")]
    public partial class tcRetornoNota
    {
        /// <summary>
        /// Resultado, Nota and autenticidade are the service's answer. Any errors arrive
        /// separately, through the DescricaoErros out parameter.
        /// </summary>
        public int Resultado;

        public int Nota;

        public string autenticidade;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace = "urn:sigiss_ws")]
    public partial class tcEstruturaDescricaoErros
    {
        public int id;

        public string DescricaoProcesso;

        public string DescricaoErro;
    }
}
