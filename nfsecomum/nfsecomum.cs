using System;

namespace nfsecomum
{
    /// <summary>
    /// Operacoes que cada plug-in de prefeitura implementa e que o gateway chama
    /// </summary>
    public interface IPluginSolucao
    {
        void Versao(ref string versao);

        void RetornaURLs(ref string producao, ref string homologacao);

        void BeltaroEnviarLoteRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio
            , string url
            , System.Security.Cryptography.X509Certificates.X509Certificate2 certificado
            , ref string resposta);

        void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio
            , string url
            , System.Security.Cryptography.X509Certificates.X509Certificate2 certificado
            , int tentativas
            , int intervalo
            , ref string resposta);

        void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio
            , string url
            , System.Security.Cryptography.X509Certificates.X509Certificate2 certificado
            , ref string resposta);

        void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio
            , string url
            , System.Security.Cryptography.X509Certificates.X509Certificate2 certificado
            , ref string resposta);

        void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio
            , string url
            , System.Security.Cryptography.X509Certificates.X509Certificate2 certificado
            , ref string resposta);

        void BeltaroCancelarNfse(nfsetipos.BeltaroCancelarNfseEnvio envio
            , string url
            , System.Security.Cryptography.X509Certificates.X509Certificate2 certificado
            , ref string resposta);
    }

    /// <summary>
    /// Log do gateway: acrescenta cada linha, com data e hora, ao arquivo nfse.log da pasta de trabalho
    /// </summary>
    public static class Log
    {
        private static readonly object trava = new object();

        public static void WriteLine(string linha)
        {
            lock (trava)
            {
                System.IO.File.AppendAllText("nfse.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + linha + Environment.NewLine);
            }
        }
    }

    /// <summary>
    /// Guarda o XML devolvido pela prefeitura para cada nota, na pasta xmlprefeitura da pasta de trabalho
    /// </summary>
    public static class GravaXmlPrefeitura
    {
        public static void GravaXmlPrefeituraConsulta(string cnpj, string numeroNota, string xml)
        {
            Grava(cnpj, numeroNota, "consulta", xml);
        }

        public static void GravaXmlPrefeituraCancelamento(string cnpj, string numeroNota, string xml)
        {
            Grava(cnpj, numeroNota, "cancelamento", xml);
        }

        private static void Grava(string cnpj, string numeroNota, string tipo, string xml)
        {
            System.IO.Directory.CreateDirectory("xmlprefeitura");
            System.IO.File.WriteAllText(System.IO.Path.Combine("xmlprefeitura", cnpj + "_" + numeroNota + "_" + tipo + ".xml"), xml);
        }
    }

    public static class Rotinas
    {
        /// <summary>
        /// Retorna uma ListaMensagemRetorno (ABRASF) dizendo que a operacao nao esta implementada
        /// </summary>
        public static string OperacaoNaoImplementada(string op)
        {
            return "<?xml version=\"1.0\"?><ListaMensagemRetorno xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><MensagemRetorno><Codigo>E999</Codigo><Mensagem>Operação "
                + op + " não implementada para este município.</Mensagem></MensagemRetorno></ListaMensagemRetorno>";
        }
    }

    /// <summary>
    /// Dados de um lote, RPS ou nota, como o plug-in os grava em lotes\
    /// </summary>
    public class Dados
    {
        public string NumeroRps;
        public string serie;
        public string tipo;
        public DateTime EmissaoRps;
        public string NumeroNota;
        public string valorNota;
        public string autenticacao;
        public DateTime EmissaoNota;
        public string OptanteSimplesNacional;
        public string IncentivoFiscal;
        public string xmlNfse;
        public string xmlConsultarLoteErros;
        public string xmlGravaXmlPrefeitura;
    }
}
