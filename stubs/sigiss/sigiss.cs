// SUBSTITUTO (stand-in) do WebService SigISS da prefeitura de Mogi Guacu, para rodar o plug-in e os testes
// nesta maquina: o servico real nao e alcancavel daqui. Atende, em SOAP 1.1 rpc/encoded (urn:sigiss_ws),
// apenas GerarNota e CancelarNota, de um unico prestador, com as notas so em memoria, sem TLS.
// Uso: mono sigiss.exe <prefixo> <ccm> <cnpj> <senha>    (ex.: prefixo http://127.0.0.1:8089/)

namespace sigiss
{
    public static class Programa
    {
        private static string ccm;
        private static string cnpj;
        private static string senha;

        // Notas emitidas: numero -> autenticidade; e as canceladas
        private static System.Collections.Generic.Dictionary<int, string> notas = new System.Collections.Generic.Dictionary<int, string>();
        private static System.Collections.Generic.HashSet<int> canceladas = new System.Collections.Generic.HashSet<int>();

        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                System.Console.Error.WriteLine("Uso: mono sigiss.exe <prefixo> <ccm> <cnpj> <senha>");
                return 1;
            }
            ccm = args[1];
            cnpj = args[2];
            senha = args[3];

            System.Net.HttpListener servidor = new System.Net.HttpListener();
            servidor.Prefixes.Add(args[0]);
            servidor.Start();
            System.Console.WriteLine("SigISS (substituto) atendendo em " + args[0]);
            while (true)
            {
                Atende(servidor.GetContext());
            }
        }

        private static void Atende(System.Net.HttpListenerContext contexto)
        {
            string resposta;
            try
            {
                System.Xml.XmlDocument pedido = new System.Xml.XmlDocument();
                pedido.Load(contexto.Request.InputStream);
                System.Xml.XmlElement corpo = (System.Xml.XmlElement)pedido.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0];
                System.Xml.XmlElement operacao = PrimeiroFilho(corpo);
                System.Collections.Generic.Dictionary<string, string> campos = Campos(corpo, PrimeiroFilho(operacao));

                if (operacao.LocalName == "GerarNota")
                {
                    resposta = GerarNota(campos);
                }
                else if (operacao.LocalName == "CancelarNota")
                {
                    resposta = CancelarNota(campos);
                }
                else
                {
                    throw new System.Exception("Operacao desconhecida: " + operacao.LocalName);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Pedido recusado: " + ex.Message);
                contexto.Response.StatusCode = 500;
                resposta = Envelope("<SOAP-ENV:Fault><faultcode>SOAP-ENV:Client</faultcode><faultstring>" + System.Security.SecurityElement.Escape(ex.Message) + "</faultstring></SOAP-ENV:Fault>");
            }
            byte[] b = System.Text.Encoding.UTF8.GetBytes(resposta);
            contexto.Response.ContentType = "text/xml; charset=utf-8";
            contexto.Response.ContentLength64 = b.Length;
            contexto.Response.OutputStream.Write(b, 0, b.Length);
            contexto.Response.Close();
        }

        private static System.Xml.XmlElement PrimeiroFilho(System.Xml.XmlNode no)
        {
            foreach (System.Xml.XmlNode filho in no.ChildNodes)
            {
                if (filho is System.Xml.XmlElement) return (System.Xml.XmlElement)filho;
            }
            throw new System.Exception("Elemento sem filhos: " + no.Name);
        }

        // Le os campos do parametro; o cliente pode envia-lo como multi-ref (href="#id1")
        private static System.Collections.Generic.Dictionary<string, string> Campos(System.Xml.XmlElement corpo, System.Xml.XmlElement parametro)
        {
            string href = parametro.GetAttribute("href");
            if (href.StartsWith("#"))
            {
                parametro = (System.Xml.XmlElement)corpo.SelectSingleNode("*[@id='" + href.Substring(1) + "']");
                if (parametro == null) throw new System.Exception("Referencia nao encontrada: " + href);
            }
            System.Collections.Generic.Dictionary<string, string> campos = new System.Collections.Generic.Dictionary<string, string>();
            foreach (System.Xml.XmlNode filho in parametro.ChildNodes)
            {
                if (filho is System.Xml.XmlElement) campos[filho.LocalName] = filho.InnerText;
            }
            return campos;
        }

        private static string Campo(System.Collections.Generic.Dictionary<string, string> campos, string nome)
        {
            string valor;
            return campos.TryGetValue(nome, out valor) ? valor : "";
        }

        private static bool PrestadorValido(System.Collections.Generic.Dictionary<string, string> campos)
        {
            return Campo(campos, "ccm") == ccm && Campo(campos, "cnpj") == cnpj && Campo(campos, "senha") == senha;
        }

        private static string GerarNota(System.Collections.Generic.Dictionary<string, string> campos)
        {
            System.Collections.Generic.List<string[]> erros = new System.Collections.Generic.List<string[]>();
            if (!PrestadorValido(campos))
            {
                erros.Add(new string[] { "1", "Autenticação do prestador", "Prestador não encontrado: ccm, cnpj ou senha inválidos" });
            }
            int servico;
            if (!int.TryParse(Campo(campos, "servico"), out servico) || servico == 0)
            {
                erros.Add(new string[] { "2", "Validação da nota", "Serviço não informado" });
            }
            System.Globalization.NumberFormatInfo virgula = new System.Globalization.NumberFormatInfo();
            virgula.NumberDecimalSeparator = ",";
            decimal valor;
            if (!decimal.TryParse(Campo(campos, "valor"), System.Globalization.NumberStyles.AllowDecimalPoint, virgula, out valor) || valor <= 0)
            {
                erros.Add(new string[] { "3", "Validação da nota", "Valor da nota inválido: " + Campo(campos, "valor") });
            }
            if (erros.Count > 0)
            {
                System.Console.WriteLine("GerarNota: recusada: " + erros[0][2]);
                return Resposta("GerarNota", 0, 0, "", erros);
            }

            int nota = notas.Count + 1;
            string autenticidade = System.Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant();
            notas[nota] = autenticidade;
            System.Console.WriteLine("GerarNota: nota " + nota + " emitida, autenticidade " + autenticidade);
            return Resposta("GerarNota", 1, nota, autenticidade, erros);
        }

        private static string CancelarNota(System.Collections.Generic.Dictionary<string, string> campos)
        {
            System.Collections.Generic.List<string[]> erros = new System.Collections.Generic.List<string[]>();
            int nota;
            int.TryParse(Campo(campos, "nota"), out nota);
            if (!PrestadorValido(campos))
            {
                erros.Add(new string[] { "1", "Autenticação do prestador", "Prestador não encontrado: ccm, cnpj ou senha inválidos" });
            }
            else if (!notas.ContainsKey(nota))
            {
                erros.Add(new string[] { "4", "Cancelamento da nota", "Nota " + nota + " não encontrada" });
            }
            else if (canceladas.Contains(nota))
            {
                erros.Add(new string[] { "5", "Cancelamento da nota", "Nota " + nota + " já está cancelada" });
            }
            if (erros.Count > 0)
            {
                System.Console.WriteLine("CancelarNota: recusada: " + erros[0][2]);
                return Resposta("CancelarNota", 0, 0, "", erros);
            }

            canceladas.Add(nota);
            System.Console.WriteLine("CancelarNota: nota " + nota + " cancelada");
            return Resposta("CancelarNota", 1, nota, notas[nota], erros);
        }

        private static string Resposta(string operacao, int resultado, int nota, string autenticidade, System.Collections.Generic.List<string[]> erros)
        {
            System.Text.StringBuilder xml = new System.Text.StringBuilder();
            xml.Append("<ns1:" + operacao + "Response xmlns:ns1=\"urn:sigiss_ws\">");
            xml.Append("<RetornoNota xsi:type=\"tns:tcRetornoNota\"><Resultado xsi:type=\"xsd:int\">" + resultado + "</Resultado>");
            xml.Append("<Nota xsi:type=\"xsd:int\">" + nota + "</Nota><autenticidade xsi:type=\"xsd:string\">" + autenticidade + "</autenticidade></RetornoNota>");
            xml.Append("<DescricaoErros xsi:type=\"SOAP-ENC:Array\" SOAP-ENC:arrayType=\"tns:tcEstruturaDescricaoErros[" + erros.Count + "]\">");
            foreach (string[] erro in erros)
            {
                xml.Append("<item xsi:type=\"tns:tcEstruturaDescricaoErros\"><id xsi:type=\"xsd:int\">" + erro[0] + "</id>");
                xml.Append("<DescricaoProcesso xsi:type=\"xsd:string\">" + System.Security.SecurityElement.Escape(erro[1]) + "</DescricaoProcesso>");
                xml.Append("<DescricaoErro xsi:type=\"xsd:string\">" + System.Security.SecurityElement.Escape(erro[2]) + "</DescricaoErro></item>");
            }
            xml.Append("</DescricaoErros></ns1:" + operacao + "Response>");
            return Envelope(xml.ToString());
        }

        private static string Envelope(string corpo)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><SOAP-ENV:Envelope SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\""
                + " xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\""
                + " xmlns:tns=\"urn:sigiss_ws\"><SOAP-ENV:Body>" + corpo + "</SOAP-ENV:Body></SOAP-ENV:Envelope>";
        }
    }
}
