/*
 * Adapts NFS-e requests expressed in nfsetipos types to the nfse_sigiss_mogiguacu web service
 * client and turns its replies back into nfsetipos response XML. Sending converts the first RPS of
 * a lot into a tcDescricaoRps, calls GerarNota, and writes the outcome as line-based files in a
 * "lotes" directory: under a lot key and an RPS key, and on success also under a ".nfse" note key.
 * The three query methods never call the service; they load one of those files through
 * CarregaDados and rebuild a response from it, so a query only finds what an earlier send on this
 * machine saved. Cancellation calls CancelarNota directly. The fields gsXmlPrefeitura and
 * gsNumeroNota carry the raw service reply and the note number from one step of a call to the
 * archiving calls at its end.
 */
using System;
using System.Text;
using nfsetipos;
using nfsecomum;

namespace plugins
{
    /// <summary>
    /// Implements nfsecomum.IPluginSolucao. The instance fields are overwritten by every send,
    /// cancel or query, so each public call leaves behind the values from its own run.
    /// </summary>
    public class plugin_sigiss_mogiguacu : nfsecomum.IPluginSolucao
    {
        /// <summary>
        /// VERSAONOVA is the value Versao reports to the host; VERSAO is only appended to log
        /// lines.
        /// </summary>
        private const string VERSAONOVA = "5";
        private const string VERSAO = "v5 26/10/2020";
        private const string NAMESPACE = "";

        // Mogi-Gaucu
        private nfsetipos.EnviarLoteRpsResposta respEnvio = null;
        /// <summary>
        /// Raw service reply of the latest call: for a send or cancel, the serialized tcRetornoNota
        /// followed by the first error (if any); for a query, the text loaded from the data file.
        /// GravaDados stores it as the last part of each file, and GravaXmlPrefeitura receives it.
        /// </summary>
        private string gsXmlPrefeitura = "";
        /// <summary>
        /// Note number handed to GravaXmlPrefeitura. Queries set it from the data file;
        /// ConverteCancelarNfseResposta clears it and sets it again only when the cancellation
        /// succeeded. An empty value skips the archiving call.
        /// </summary>
        private string gsNumeroNota = "";

        /// <summary>
        /// Returns only VERSAONOVA; VERSAO is not exposed.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Hands back the production and test WSDL addresses; the other methods receive their
        /// endpoint through their url parameter.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "https://mogiguacu.sigiss.com.br/mogiguacu/ws/sigiss_ws.php?wsdl";
            homologacao = "https://testemogiguacu.sigiss.com.br:443/testemogiguacu/ws/sigiss_ws.php?wsdl";
        }

        private static bool ValidaCertificado(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate
            , System.Security.Cryptography.X509Certificates.X509Chain chain
            , System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            nfsecomum.Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Masks the text inside every &lt;senha&gt; element before the XML is logged. Singleline
        /// lets "." match line breaks, and the lazy ".*?" stops at the first closing tag, so
        /// "&lt;senha&gt;a&lt;/senha&gt;&lt;x/&gt;&lt;senha&gt;b&lt;/senha&gt;" becomes two masked
        /// elements instead of one span that also swallows "&lt;x/&gt;". A null input is returned
        /// as null.
        /// </summary>
        private static string OcultaSenha(string xml)
        {
            if (xml == null) return xml;
            return System.Text.RegularExpressions.Regex.Replace(xml, "<senha>.*?</senha>", "<senha>***</senha>", System.Text.RegularExpressions.RegexOptions.Singleline);
        }

        /// <summary>
        /// Issues one note. It maps ListaRps[0] to the service format, drops the placeholder RPS
        /// elements, calls GerarNota, and returns an EnviarLoteRpsResposta in resposta. It then
        /// saves data files that later let BeltaroConsultarLoteRps, BeltaroConsultarNfseRps and
        /// BeltaroConsultarNfse answer without calling the service. Any RPS after the first in
        /// ListaRps is ignored.
        /// </summary>
        public void BeltaroEnviarLoteRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio
            , string url
            , System.Security.Cryptography.X509Certificates.X509Certificate2 certificado
            , ref string resposta)
        {
            // ConverteEnviarLoteRpsResposta fills this with a ConsultarLoteRpsResposta error
            // document only when Resultado is 0; otherwise it stays empty.
            string consultarLote = "";

            nfsecomum.Log.WriteLine("plugin_sigiss_mogiguacu BeltaroEnviarLoteRps " + VERSAO);

            // Converte 'Beltaro' para o XML do WebService da Prefeitura
            nfse_sigiss_mogiguacu.tcDescricaoRps nota = ConverteEnviarLoteRpsEnvio(envio);

            // Converte o objeto '..tcDescricaoRps' em string XML
            System.IO.Stream s = new System.IO.MemoryStream(512000);
            // Each XmlSerializer round trip in this class follows the same steps: serialize into a
            // MemoryStream, rewind, read the whole stream into a byte array and decode it as
            // UTF-8. The 512000 passed to the stream is only its starting capacity; the stream
            // grows when the document is larger.
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(nfse_sigiss_mogiguacu.tcDescricaoRps));
            x.Serialize(s, nota);
            s.Seek(0, System.IO.SeekOrigin.Begin);
            // The length is taken after rewinding. A single Read fills the whole array because a
            // MemoryStream returns every byte requested that it holds.
            byte[] b = new byte[s.Length];
            s.Read(b, 0, (int)s.Length);
            string xmlEnvio = System.Text.Encoding.UTF8.GetString(b);
            nfsecomum.Log.WriteLine("ENVIO convertido_1\r\n" + OcultaSenha(xmlEnvio));

            // ConverteEnviarLoteRpsEnvio always sets the five rps_* members to 0 or "0". These
            // replacements remove exactly those elements, so the request carries no RPS
            // identification. Each one matches only the literal tag with the value 0 and no
            // attributes, so changing those placeholder values in the converter stops the removal.
            xmlEnvio = xmlEnvio
                .Replace("<rps_num>0</rps_num>", "")
                .Replace("<rps_serie>0</rps_serie>", "")
                .Replace("<rps_dia>0</rps_dia>", "")
                .Replace("<rps_mes>0</rps_mes>", "")
                .Replace("<rps_ano>0</rps_ano>", "");

            // Logged again, with the password masked, so the log shows the XML after the edit.
            nfsecomum.Log.WriteLine("ENVIO convertido_2 - sem dados <rps...>\r\n" + OcultaSenha(xmlEnvio));

            // Recria o objeto caso tenha sido editado "xmlEnvio"
            s = new System.IO.MemoryStream(512000);
            // Deserializes the edited text back into nota, so the object sent is whatever that XML
            // produces. An element that was removed leaves its member with the value the
            // tcDescricaoRps constructor gives it.
            b = System.Text.Encoding.UTF8.GetBytes(xmlEnvio);
            s.Write(b, 0, b.Length);
            s.Seek(0, System.IO.SeekOrigin.Begin);
            System.Xml.Serialization.XmlSerializer x2 = new System.Xml.Serialization.XmlSerializer(typeof(nfse_sigiss_mogiguacu.tcDescricaoRps));
            nota = (nfse_sigiss_mogiguacu.tcDescricaoRps)x2.Deserialize(s);
            // >>>

            nfse_sigiss_mogiguacu.WebServiceSigISS svc = new nfse_sigiss_mogiguacu.WebServiceSigISS();
            // The endpoint comes from the caller, usually one of the addresses from RetornaURLs.
            svc.Url = url;

            // Both ServicePointManager settings apply to the whole process, so they also affect
            // every later HTTP request made by other code. They must be set before GerarNota opens
            // its connection.
            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

            // Chama o metodo do WebService da Prefeitura
            // _UPLOAD a nota
            // _GERAR O NUMERO da nota
            nfse_sigiss_mogiguacu.tcEstruturaDescricaoErros[] erros;
            // GerarNota returns the result and fills erros through the out parameter. The code
            // below reads erros.Length without a null check, so it relies on an array, possibly
            // empty, being returned.
            nfse_sigiss_mogiguacu.tcRetornoNota RetornoNota = svc.GerarNota(nota, out erros);

            // Converte o resultado 'tcRetornoNota' em string XML
            s = new System.IO.MemoryStream(512000);
            // The serialized result becomes the first part of the raw reply that is stored and
            // archived.
            x = new System.Xml.Serialization.XmlSerializer(typeof(nfse_sigiss_mogiguacu.tcRetornoNota));
            x.Serialize(s, RetornoNota);
            s.Seek(0, System.IO.SeekOrigin.Begin);
            b = new byte[s.Length];
            s.Read(b, 0, (int)s.Length);
            string respPlugin = System.Text.Encoding.UTF8.GetString(b);

            string erroStr = "";
            // Only the first error is serialized into erroStr for the raw reply. The whole array
            // still goes to ConverteEnviarLoteRpsResposta, which lists every error.
            nfsecomum.Log.WriteLine("erros.Length:" + erros.Length);
            if (erros.Length > 0)
            {
                s = new System.IO.MemoryStream(512000);
                x = new System.Xml.Serialization.XmlSerializer(typeof(nfse_sigiss_mogiguacu.tcEstruturaDescricaoErros));
                x.Serialize(s, erros[0]);
                s.Seek(0, System.IO.SeekOrigin.Begin);
                b = new byte[s.Length];
                s.Read(b, 0, (int)s.Length);
                erroStr = System.Text.Encoding.UTF8.GetString(b);
            }

            // When erroStr is not empty, this holds two XML documents one after the other, each
            // with its own declaration. It is kept as free text, never parsed again.
            this.gsXmlPrefeitura = respPlugin + erroStr;
            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + respPlugin + erroStr);

            consultarLote = "";
            // Returns the response items and, through consultarLote, the error document that is
            // saved for later queries.
            nfsetipos.EnviarLoteRpsResposta respEnvio = ConverteEnviarLoteRpsResposta(envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote, RetornoNota, erros, out consultarLote);

            // Converte o resultado 'nfsetipos.EnviarLoteRpsResposta' em string XML
            s = new System.IO.MemoryStream(512000);
            x = new System.Xml.Serialization.XmlSerializer(typeof(nfsetipos.EnviarLoteRpsResposta));
            // resposta is filled whatever the outcome. The failure details are not in this text;
            // they exist only in the saved consultarLote document.
            x.Serialize(s, respEnvio);
            s.Seek(0, System.IO.SeekOrigin.Begin);
            b = new byte[s.Length];
            s.Read(b, 0, (int)s.Length);
            resposta = System.Text.Encoding.UTF8.GetString(b);

            // A relative path, so the files go under the current working directory of the process.
            // The query methods read from the same place.
            if (!System.IO.Directory.Exists(@"lotes")) System.IO.Directory.CreateDirectory(@"lotes");
            nfsetipos.EnviarLoteRpsEnvio envioEnviarLote = envio.EnviarLoteRpsEnvio;

            // Lot key: provider CpfCnpj, a dot, then the lot number with leading zeros dropped by
            // long.Parse. For example, lot "000042" gives "<CpfCnpj>.42". BeltaroConsultarLoteRps
            // rebuilds the same key from Protocolo. long.Parse throws on a lot number that is not
            // numeric.
            string chave = envioEnviarLote.LoteRps.CpfCnpj.Item + "." + long.Parse(envioEnviarLote.LoteRps.NumeroLote).ToString();
            // Any Resultado other than 1 counts as not issued. The files keep the service's Nota
            // value and the error document, if one was built.
            if (RetornoNota.Resultado != 1)
            {
                // Grava o arquivo de dados, apenas com a <consultarlote>
                GravaDados(chave, envio, RetornoNota, null, consultarLote, gsXmlPrefeitura);

                // RPS key: CpfCnpj, RPS number without leading zeros, serie and tipo, separated by
                // dots. For example, RPS "0017", serie "A", tipo 1 gives "<CpfCnpj>.17.A.1".
                // BeltaroConsultarNfseRps rebuilds this same key.
                chave = envioEnviarLote.LoteRps.CpfCnpj.Item + "." + long.Parse(envioEnviarLote.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero).ToString() + "."
                    + envioEnviarLote.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie + "."
                    + envioEnviarLote.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo.ToString();

                //NOTA: grava o arquivo final
                GravaDados(chave, envio, RetornoNota, null, consultarLote, gsXmlPrefeitura);
            }
            else
            {
                // Success branch: Resultado is 1, so the files carry the issued note number and no
                // error document.
                nfsecomum.Log.WriteLine("respPlugin.Resultado:" + RetornoNota.Resultado);
                // Grava o arquivo de dados, apenas com a <consultarlote>
                GravaDados(chave, envio, RetornoNota, null, null, gsXmlPrefeitura);

                chave = envioEnviarLote.LoteRps.CpfCnpj.Item + "." + long.Parse(envioEnviarLote.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero).ToString() + "."
                    + envioEnviarLote.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie + "."
                    + envioEnviarLote.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo.ToString();
                // Overwrites any earlier file with the same RPS key, because GravaDados opens the
                // file without appending.
                GravaDados(chave, envio, RetornoNota, null, null, gsXmlPrefeitura);

                // Note key: CpfCnpj plus ".nfse" plus the note number. For example, Nota 305 gives
                // "<CpfCnpj>.nfse305". Only this branch writes it, so BeltaroConsultarNfse finds
                // issued notes only.
                chave = envioEnviarLote.LoteRps.CpfCnpj.Item + ".nfse" + RetornoNota.Nota.ToString();

                // Builds the note document locally from the RPS that was sent. Only Numero and
                // CodigoVerificacao come from the service, and DataEmissao is the local clock at
                // this moment.
                nfsetipos.tcInfNfse infnfse = new nfsetipos.tcInfNfse();
                infnfse.DeclaracaoPrestacaoServico = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0];

                infnfse.Numero = RetornoNota.Nota.ToString();
                infnfse.CodigoVerificacao = RetornoNota.autenticidade;
                infnfse.DataEmissao = DateTime.Now;
                infnfse.ValoresNfse = new nfsetipos.tcValoresNfse();
                // The tax rate is copied from the RPS, not from the service reply.
                infnfse.ValoresNfse.Aliquota = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.Aliquota;
                infnfse.ValoresNfse.AliquotaSpecified = true;
                // Base = ValorServicos, minus ValorDeducoes and DescontoIncondicionado when each
                // is marked Specified. For example, 1000.00 − 100.00 − 50.00 = 850.00.
                infnfse.ValoresNfse.BaseCalculo = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos;
                if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorDeducoesSpecified)
                {
                    infnfse.ValoresNfse.BaseCalculo = infnfse.ValoresNfse.BaseCalculo - envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorDeducoes;
                }
                if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoIncondicionadoSpecified)
                {
                    infnfse.ValoresNfse.BaseCalculo = infnfse.ValoresNfse.BaseCalculo - envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoIncondicionado;
                }
                infnfse.ValoresNfse.BaseCalculoSpecified = true;
                // ValorIss keeps the Specified flag it had in the RPS, so it is serialized only
                // when the caller supplied it.
                infnfse.ValoresNfse.ValorIss = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIss;
                infnfse.ValoresNfse.ValorIssSpecified = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIssSpecified;

                // 2019-04-10 ------------------
                infnfse.ValoresNfse.ValorLiquidoNfse = 0m;
                // Net value = ValorServicos, minus the ISS when IssRetido is 1, then minus each
                // retention and both discounts whose Specified flag is set. For example, 1000.00
                // with retained ISS 50.00, PIS 6.50 and an unconditional discount of 20.00 gives
                // 923.50.
                infnfse.ValoresNfse.ValorLiquidoNfse = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos;
                //informacao se a nota eh tributada
                if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.IssRetido == 1)
                {
                    // Only a retained ISS (IssRetido == 1) lowers the net value; a non-retained
                    // ISS leaves it unchanged.
                    infnfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIss;
                }
                //PIS COFINS INSS RETIDO
                if ((envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorPisSpecified))
                {
                    infnfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorPis;
                }
                if ((envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorCofinsSpecified))
                {
                    infnfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorCofins;
                }
                if ((envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorInssSpecified))
                {
                    infnfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorInss;
                }
                if ((envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIrSpecified))
                {
                    infnfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIr;
                }
                if ((envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorCsllSpecified))
                {
                    infnfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorCsll;
                }
                if ((envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.OutrasRetencoesSpecified))
                {
                    infnfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.OutrasRetencoes;
                }
                //DESCONTO
                if ((envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoIncondicionadoSpecified))
                {
                    // The unconditional discount is subtracted here as well as from BaseCalculo
                    // above; the two totals are computed independently.
                    infnfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoIncondicionado;
                }
                if ((envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoCondicionadoSpecified))
                {
                    infnfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoCondicionado;
                }
                // ---------------------------------

                // Converte o objeto 'tcInfNfse' em string XML
                s = new System.IO.MemoryStream(512000);
                // Serialized with the same stream round trip used throughout the class.
                x = new System.Xml.Serialization.XmlSerializer(typeof(nfsetipos.tcInfNfse));
                x.Serialize(s, infnfse);
                s.Seek(0, System.IO.SeekOrigin.Begin);
                b = new byte[s.Length];
                s.Read(b, 0, (int)s.Length);
                string xmlInfNfse = System.Text.Encoding.UTF8.GetString(b);

                // LoadXml drops insignificant whitespace by default, so OuterXml yields the
                // document in compact form. BeltaroConsultarNfse later matches the opening of this
                // stored text literally.
                System.Xml.XmlDocument d = new System.Xml.XmlDocument();
                d.LoadXml(xmlInfNfse);

                // Grava o arquivo de dados com o XML da NFS-e
                GravaDados(chave, envio, RetornoNota, d.OuterXml, null, gsXmlPrefeitura);
            }

        }

        /// <summary>
        /// Reads back a file written by GravaDados, one ReadLine per field in the same order. Both
        /// date lines must match "dd/MM/yyyy HH:mm:ss" exactly or ParseExact throws. A missing file
        /// makes the StreamReader constructor throw, so no query method answers for a key that was
        /// never saved.
        /// </summary>
        private Dados CarregaDados(string chave)
        {
            Dados dados = new Dados();

            // The key is joined to the relative "lotes" folder used by BeltaroEnviarLoteRps.
            using (System.IO.StreamReader fdados = new System.IO.StreamReader(@"lotes\" + chave))
            {
                dados.NumeroRps = fdados.ReadLine();
                dados.serie = fdados.ReadLine();
                dados.tipo = fdados.ReadLine();
                System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
                dados.EmissaoRps = DateTime.ParseExact(fdados.ReadLine(), "dd/MM/yyyy HH:mm:ss", provider);
                dados.NumeroNota = fdados.ReadLine();
                dados.valorNota = fdados.ReadLine();
                dados.autenticacao = fdados.ReadLine();
                dados.EmissaoNota = DateTime.ParseExact(fdados.ReadLine(), "dd/MM/yyyy HH:mm:ss", provider);
                dados.OptanteSimplesNacional = fdados.ReadLine();
                dados.IncentivoFiscal = fdados.ReadLine();
                // GravaDados always writes these two lines, even as blank lines, and ReadLine
                // returns "" for them. They are null only when the file ends before them.
                if (!fdados.EndOfStream) dados.xmlNfse = fdados.ReadLine(); else dados.xmlNfse = null;
                if (!fdados.EndOfStream) dados.xmlConsultarLoteErros = fdados.ReadLine(); else dados.xmlConsultarLoteErros = null;
                string str;
                while ((str = fdados.ReadLine()) != null) dados.xmlGravaXmlPrefeitura += str;
                nfsecomum.Log.WriteLine("dados.xmlGravaXmlPrefeitura:" + dados.xmlGravaXmlPrefeitura);
                fdados.Close();
            }

            return dados;
        }

        /// <summary>
        /// Writes one data file, overwriting any existing one. Line order: RPS number, serie, tipo,
        /// RPS date, note number, service value, verification code, write time, Simples flag,
        /// incentive flag, note XML, error document, raw reply. Every RPS field comes from
        /// ListaRps[0]. CarregaDados depends on this exact order.
        /// </summary>
        private void GravaDados(string chave, nfsetipos.BeltaroEnviarLoteRpsEnvio envio, nfse_sigiss_mogiguacu.tcRetornoNota respPlugin, string xmlNfse, string consultaLoteRpsResposta, string sXmlPrefeitura)
        {
            using (System.IO.StreamWriter fdados = new System.IO.StreamWriter(@"lotes\" + chave))
            {
                // Leading zeros are removed, matching the form used in the keys.
                fdados.WriteLine(long.Parse(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero).ToString());
                fdados.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie);
                fdados.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo.ToString());
                fdados.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                // The query methods read this line back and treat the text "0" as "no note
                // issued".
                fdados.WriteLine(respPlugin.Nota);
                // Written with the current culture and kept as text by CarregaDados; it is never
                // parsed back.
                fdados.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos.ToString());
                fdados.WriteLine(respPlugin.autenticidade);
                // The write time, read back as EmissaoNota. Files written one after another for
                // the same note can differ by a second.
                fdados.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                fdados.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.OptanteSimplesNacional);
                fdados.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.IncentivoFiscal);
                // CR and LF in the note XML become character references, so the document fits on
                // the single line CarregaDados reads for it. An XML parser turns them back into
                // line breaks.
                if (xmlNfse != null) fdados.WriteLine(xmlNfse.Replace("\r", "&#13;").Replace("\n", "&#10;")); else fdados.WriteLine("");
                if (consultaLoteRpsResposta != null) fdados.WriteLine(consultaLoteRpsResposta); else fdados.WriteLine("");
                // Must be the last line because CarregaDados reads everything left in the file
                // into this field. A null or empty reply becomes a blank line.
                if (sXmlPrefeitura != null) fdados.WriteLine(sXmlPrefeitura); else fdados.WriteLine("");
                fdados.Close();
            }
        }

        /// <summary>
        /// Sends the lot, then, if the response text contains a Protocolo element, answers at once
        /// from the lot file just written. That query replaces resposta with a
        /// ConsultarLoteRpsResposta.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio
            , string url
            , System.Security.Cryptography.X509Certificates.X509Certificate2 certificado
            , int tentativas
            , int intervalo
            , ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_sigiss_mogiguacu BeltaroEnviarLoteRpsSincrono " + VERSAO);

            //Enviar RPS/Lote
            BeltaroEnviarLoteRps(envio, url, certificado, ref resposta);

            //Consultar RPS/Lote
            if (resposta.Contains("<Protocolo>"))
            {
                nfsetipos.BeltaroConsultarLoteRpsEnvio LerEnvio = new nfsetipos.BeltaroConsultarLoteRpsEnvio();
                LerEnvio.ConsultarLoteRpsEnvio = new nfsetipos.ConsultarLoteRpsEnvio();
                LerEnvio.ConsultarLoteRpsEnvio.Prestador = new nfsetipos.tcIdentificacaoPrestador();
                LerEnvio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                // The provider data is taken from the first RPS. The query key matches the saved
                // lot file only when this CpfCnpj equals the LoteRps.CpfCnpj used when saving.
                LerEnvio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName;
                LerEnvio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item;
                LerEnvio.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal;
                // The lot number serves as the protocol, because the send response used it as
                // Protocolo.
                LerEnvio.ConsultarLoteRpsEnvio.Protocolo = envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote;

                BeltaroConsultarLoteRps(LerEnvio, url, certificado, ref resposta);
            }
            else
            {
                // Erro no EnviarLoteRps: Prepara outro retorno
                nfsetipos.ConsultarLoteRpsResposta CerLote = new nfsetipos.ConsultarLoteRpsResposta();
                CerLote.Situacao = 3;
                CerLote.Item = respEnvio.Items[0];
            }
        }

        /// <summary>
        /// Answers a lot query from the file saved under the lot key. No request is sent to the
        /// service. A saved note number gives Situacao 4 with one CompNfse; "0" returns the stored
        /// error document as is.
        /// </summary>
        public void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio
            , string url
            , System.Security.Cryptography.X509Certificates.X509Certificate2 certificado
            , ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_sigiss_mogiguacu BeltaroConsultarLoteRps " + VERSAO);

            // For example, Protocolo "000042" gives "<CpfCnpj>.42", the same key
            // BeltaroEnviarLoteRps used.
            string chave = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item + "." + long.Parse(envio.ConsultarLoteRpsEnvio.Protocolo).ToString();
            Dados dados = CarregaDados(chave);

            // Any value other than the exact text "0" counts as an issued note, including an empty
            // line.
            if (!(dados.NumeroNota.Equals("0")))
            {
                nfsetipos.ConsultarLoteRpsResposta ConRpsLote = new nfsetipos.ConsultarLoteRpsResposta();
                ConRpsLote.Situacao = 4;
                nfsetipos.ConsultarLoteRpsRespostaListaNfse listaNfse = new nfsetipos.ConsultarLoteRpsRespostaListaNfse();
                // Only the identification fields kept in the file are filled; values and parties
                // are not part of the rebuilt note.
                listaNfse.CompNfse = new nfsetipos.tcCompNfse[1];
                listaNfse.CompNfse[0] = new nfsetipos.tcCompNfse();
                listaNfse.CompNfse[0].Nfse = new nfsetipos.tcNfse();
                listaNfse.CompNfse[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                listaNfse.CompNfse[0].Nfse.InfNfse.Numero = dados.NumeroNota;
                listaNfse.CompNfse[0].Nfse.InfNfse.CodigoVerificacao = dados.autenticacao;
                listaNfse.CompNfse[0].Nfse.InfNfse.DataEmissao = dados.EmissaoNota;
                listaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
                listaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();
                listaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps= new nfsetipos.tcInfRps();
                listaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps= new nfsetipos.tcIdentificacaoRps();
                listaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = dados.NumeroRps;
                listaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie = dados.serie;
                // Tipo was saved as text. It is parsed as int and cast to sbyte, which wraps
                // values outside the sbyte range rather than throwing.
                listaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo = (sbyte)int.Parse(dados.tipo);
                listaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.DataEmissao = dados.EmissaoRps;
                listaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.OptanteSimplesNacional = sbyte.Parse(dados.OptanteSimplesNacional);
                listaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.IncentivoFiscal = sbyte.Parse(dados.IncentivoFiscal);
                ConRpsLote.Item = listaNfse;

                // Converte o resultado 'nfsetipos.ConsultarLoteRpsResposta' em string XML
                System.IO.Stream s = new System.IO.MemoryStream(512000);
                System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(nfsetipos.ConsultarLoteRpsResposta));
                x.Serialize(s, ConRpsLote);
                s.Seek(0, System.IO.SeekOrigin.Begin);
                byte[] b = new byte[s.Length];
                s.Read(b, 0, (int)s.Length);
                resposta = System.Text.Encoding.UTF8.GetString(b);

                // Loads the number and raw reply from the file into the fields, so
                // GravaXmlPrefeituraConsulta archives the data of the original send.
                this.gsNumeroNota = dados.NumeroNota;
                this.gsXmlPrefeitura = dados.xmlGravaXmlPrefeitura;
                if (this.gsNumeroNota != "")
                {
                    nfsecomum.GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, this.gsNumeroNota, this.gsXmlPrefeitura);
                }
            }
            else
            {
                // Situacao = 3 - Não processado
                resposta = dados.xmlConsultarLoteErros;
            }
        }

        /// <summary>
        /// Same lookup as BeltaroConsultarLoteRps, but keyed by the RPS identification and answered
        /// as a ConsultarNfseRpsResposta.
        /// </summary>
        public void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio
            , string url
            , System.Security.Cryptography.X509Certificates.X509Certificate2 certificado
            , ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_sigiss_mogiguacu BeltaroConsultarNfseRps " + VERSAO);

            // Must match the RPS key built in BeltaroEnviarLoteRps: CpfCnpj, number without
            // leading zeros, serie and tipo.
            string chave = envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item + "." + long.Parse(envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero).ToString() + "."
                + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie + "."
                + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo.ToString();
            Dados dados = CarregaDados(chave);

            if (!(dados.NumeroNota.Equals("0")))
            {
                nfsetipos.ConsultarNfseRpsResposta ConNFSeRps = new nfsetipos.ConsultarNfseRpsResposta();
                nfsetipos.tcCompNfse nfseConsulta = new nfsetipos.tcCompNfse();
                nfseConsulta.Nfse = new nfsetipos.tcNfse();
                nfseConsulta.Nfse.InfNfse = new nfsetipos.tcInfNfse();
                nfseConsulta.Nfse.InfNfse.Numero = dados.NumeroNota;
                nfseConsulta.Nfse.InfNfse.CodigoVerificacao = dados.autenticacao;
                nfseConsulta.Nfse.InfNfse.DataEmissao = dados.EmissaoNota;
                nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
                nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();
                nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps = new nfsetipos.tcInfRps();
                nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = dados.NumeroRps;
                nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie = dados.serie;
                nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo = (sbyte)int.Parse(dados.tipo);
                nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.DataEmissao = dados.EmissaoRps;
                nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.OptanteSimplesNacional = sbyte.Parse(dados.OptanteSimplesNacional);
                nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.IncentivoFiscal = sbyte.Parse(dados.IncentivoFiscal);
                ConNFSeRps.Item = nfseConsulta;

                // Converte o resultado 'nfsetipos.ConsultarNfseRpsResposta' em string XML
                System.IO.Stream s = new System.IO.MemoryStream(512000);
                System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(nfsetipos.ConsultarNfseRpsResposta));
                x.Serialize(s, ConNFSeRps);
                s.Seek(0, System.IO.SeekOrigin.Begin);
                byte[] b = new byte[s.Length];
                s.Read(b, 0, (int)s.Length);
                resposta = System.Text.Encoding.UTF8.GetString(b);

                this.gsNumeroNota = dados.NumeroNota;
                this.gsXmlPrefeitura = dados.xmlGravaXmlPrefeitura;
                if (this.gsNumeroNota != "")
                {
                    nfsecomum.GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, this.gsNumeroNota, this.gsXmlPrefeitura);
                }
            }
            else
            {
                // Situacao = 3 - Não processado
                resposta = dados.xmlConsultarLoteErros.Replace("ConsultarLoteRpsResposta", "ConsultarNfseRpsResposta").Replace("<Situacao>3</Situacao>", "");
            }
        }

        /// <summary>
        /// Looks up only NumeroNfseInicial of the requested range, through the ".nfse" key that is
        /// written only after a successful send. When the file holds the note XML, that XML is
        /// wrapped into a range response; otherwise a response is rebuilt from the identification
        /// fields.
        /// </summary>
        public void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio
            , string url
            , System.Security.Cryptography.X509Certificates.X509Certificate2 certificado
            , ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_sigiss_mogiguacu BeltaroConsultarNfse " + VERSAO);

            string nota = envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial;
            // Numbers longer than 11 characters lose their first four. For example, "123400000305"
            // becomes "00000305", then long.Parse turns it into 305, giving "<CpfCnpj>.nfse305".
            if (nota.Length > 11)
            {
                nota = nota.Substring(4);
            }
            string chave = envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item + ".nfse" + long.Parse(nota).ToString();
            Dados dados = CarregaDados(chave);

            // 2020-10-26 chamado #36560
            if (dados.xmlNfse != null)
            {
                // Builds the envelope by hand. The declaration and tcInfNfse root are swapped for
                // <InfNfse>, both attribute orders of the xsi/xsd declarations are handled, and
                // the inner default-namespace attribute is removed so the elements take the
                // envelope's namespace.
                resposta = "<?xml version=\"1.0\"?><ConsultarNfseFaixaResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaNfse><CompNfse><Nfse>" 
                    + dados.xmlNfse
                        .Replace("<?xml version=\"1.0\"?><tcInfNfse xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">", "<InfNfse>")
                        .Replace("<?xml version=\"1.0\"?><tcInfNfse xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">", "<InfNfse>")
                        .Replace("</tcInfNfse>", "</InfNfse>")
                        .Replace(" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"","")
                    + "</Nfse></CompNfse></ListaNfse></ConsultarNfseFaixaResposta>";
            }
            else
            {
                // Used only when the file ends before the note XML line; same rebuild as the other
                // queries.
                if (!(dados.NumeroNota.Equals("0")))
                {
                    nfsetipos.ConsultarNfseFaixaResposta ConNFSeRpsFaixa = new nfsetipos.ConsultarNfseFaixaResposta();
                    nfsetipos.tcCompNfse nfseConsulta = new nfsetipos.tcCompNfse();
                    nfseConsulta.Nfse = new nfsetipos.tcNfse();
                    nfseConsulta.Nfse.InfNfse = new nfsetipos.tcInfNfse();
                    nfseConsulta.Nfse.InfNfse.Numero = dados.NumeroNota;
                    nfseConsulta.Nfse.InfNfse.CodigoVerificacao = dados.autenticacao;
                    nfseConsulta.Nfse.InfNfse.DataEmissao = dados.EmissaoNota;
                    nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
                    nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();
                    nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps = new nfsetipos.tcInfRps();
                    nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                    nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = dados.NumeroRps;
                    nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie = dados.serie;
                    nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo = (sbyte)int.Parse(dados.tipo);
                    nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.DataEmissao = dados.EmissaoRps;

                    nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.OptanteSimplesNacional = sbyte.Parse(dados.OptanteSimplesNacional);
                    nfseConsulta.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.IncentivoFiscal = sbyte.Parse(dados.IncentivoFiscal);
                    ConNFSeRpsFaixa.Item = nfseConsulta;

                    // Converte o resultado 'nfsetipos.ConsultarNfseFaixaResposta' em string XML
                    System.IO.Stream s = new System.IO.MemoryStream(512000);
                    System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(nfsetipos.ConsultarNfseFaixaResposta));
                    x.Serialize(s, ConNFSeRpsFaixa);
                    s.Seek(0, System.IO.SeekOrigin.Begin);
                    byte[] b = new byte[s.Length];
                    s.Read(b, 0, (int)s.Length);
                    resposta = System.Text.Encoding.UTF8.GetString(b);

                    this.gsNumeroNota = dados.NumeroNota;
                    this.gsXmlPrefeitura = dados.xmlGravaXmlPrefeitura;
                    if (this.gsNumeroNota != "")
                    {
                        nfsecomum.GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, this.gsNumeroNota, this.gsXmlPrefeitura);
                    }
                }
                else
                {
                    // Situacao = 3 - Não processado
                    resposta = dados.xmlConsultarLoteErros.Replace("ConsultarLoteRpsResposta", "ConsultarNfseRpsResposta").Replace("<Situacao>3</Situacao>", "");
                }
            }
        }

        /// <summary>
        /// Cancels a note through CancelarNota and returns a CancelarNfseResposta. This path uses
        /// no data file. After a successful cancellation, the raw reply is archived with
        /// GravaXmlPrefeituraCancelamento.
        /// </summary>
        public void BeltaroCancelarNfse(nfsetipos.BeltaroCancelarNfseEnvio envio
            , string url
            , System.Security.Cryptography.X509Certificates.X509Certificate2 certificado
            , ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_sigiss_mogiguacu BeltaroCancelarNfse " + VERSAO);

            // Converte 'Beltaro' para o XML do WebService da Prefeitura
            nfse_sigiss_mogiguacu.tcDadosCancelaNota dadosCancelaNota = ConverteCancelarNfseEnvio(envio);

            // Converte o objeto 'nfse_sigiss_mogiguacu.tcDadosCancelaNota' em string XML
            System.IO.Stream s = new System.IO.MemoryStream(512000);
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(nfse_sigiss_mogiguacu.tcDadosCancelaNota));
            x.Serialize(s, dadosCancelaNota);
            s.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] b = new byte[s.Length];
            s.Read(b, 0, (int)s.Length);
            string xmlEnvio = System.Text.Encoding.UTF8.GetString(b);
            // The password is masked only in the logged copy; the request object keeps it.
            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + OcultaSenha(xmlEnvio));

            // Recria o objeto caso tenha sido editado "xmlEnvio"
            s = new System.IO.MemoryStream(512000);
            // Round trip through text, like the send path. No edit is made in between, so the
            // object is simply rebuilt from its own XML.
            b = System.Text.Encoding.UTF8.GetBytes(xmlEnvio);
            s.Write(b, 0, b.Length);
            s.Seek(0, System.IO.SeekOrigin.Begin);
            System.Xml.Serialization.XmlSerializer x2 = new System.Xml.Serialization.XmlSerializer(typeof(nfse_sigiss_mogiguacu.tcDadosCancelaNota));
            dadosCancelaNota = (nfse_sigiss_mogiguacu.tcDadosCancelaNota)x2.Deserialize(s);
            // >>>

            nfse_sigiss_mogiguacu.WebServiceSigISS svc = new nfse_sigiss_mogiguacu.WebServiceSigISS();
            svc.Url = url;

            // The client certificate is attached only when both conditions hold: the endpoint
            // starts with "https" (case-sensitive) and a certificate was given.
            if (url.StartsWith("https") && certificado != null)
            {
                svc.ClientCertificates.Add(certificado);
            }

            // Same process-wide settings as the send path, set before the request goes out.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.Expect100Continue = false;

            // Chama o metodo do WebService da Prefeitura
            // _CANCELA a nota
            nfse_sigiss_mogiguacu.tcEstruturaDescricaoErros[] erros;
            // As with GerarNota, erros is read below without a null check.
            nfse_sigiss_mogiguacu.tcRetornoNota RetornoNota = svc.CancelarNota(dadosCancelaNota, out erros);

            // Converte o resultado 'tcRetornoNota' em string XML
            s = new System.IO.MemoryStream(512000);
            x = new System.Xml.Serialization.XmlSerializer(typeof(nfse_sigiss_mogiguacu.tcRetornoNota));
            x.Serialize(s, RetornoNota);
            s.Seek(0, System.IO.SeekOrigin.Begin);
            b = new byte[s.Length];
            s.Read(b, 0, (int)s.Length);
            string respPlugin = System.Text.Encoding.UTF8.GetString(b);

            string erroStr = "";
            nfsecomum.Log.WriteLine("erros.Length:" + erros.Length);
            if (erros.Length > 0)
            {
                s = new System.IO.MemoryStream(512000);
                x = new System.Xml.Serialization.XmlSerializer(typeof(nfse_sigiss_mogiguacu.tcEstruturaDescricaoErros));
                x.Serialize(s, erros[0]);
                s.Seek(0, System.IO.SeekOrigin.Begin);
                b = new byte[s.Length];
                s.Read(b, 0, (int)s.Length);
                erroStr = System.Text.Encoding.UTF8.GetString(b);
            }

            // Same raw-reply layout as the send path: result document followed by the first error,
            // if any.
            this.gsXmlPrefeitura = respPlugin + erroStr;
            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + respPlugin + erroStr);

            // Converte o 'RetornoNota' em objeto 'CancelamentoNotaResposta' é atualiza a var gsNumeroNota
            nfsetipos.CancelarNfseResposta respEnvio = ConverteCancelarNfseResposta(envio, RetornoNota, erros);

            // Converte o resultado 'nfsetipos.CancelarNfseResposta' em string XML
            s = new System.IO.MemoryStream(512000);
            x = new System.Xml.Serialization.XmlSerializer(typeof(nfsetipos.CancelarNfseResposta));
            x.Serialize(s, respEnvio);
            s.Seek(0, System.IO.SeekOrigin.Begin);
            b = new byte[s.Length];
            s.Read(b, 0, (int)s.Length);
            resposta = System.Text.Encoding.UTF8.GetString(b);
            nfsecomum.Log.WriteLine("RESPOSTA convertida\r\n" + respPlugin);

            // Non-empty only after a successful cancellation, and it holds the note number exactly
            // as the caller sent it.
            if (this.gsNumeroNota != "")
            {
                nfsecomum.GravaXmlPrefeitura.GravaXmlPrefeituraCancelamento(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, this.gsNumeroNota, this.gsXmlPrefeitura);
            }
        }

        /// <summary>
        /// Retorna uma string com o erro: Operacao nao implementada
        /// </summary>
        private string ConsultarSituacaoLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio
            , string url
            , System.Security.Cryptography.X509Certificates.X509Certificate2 certificado)
        {
            nfsecomum.Log.WriteLine("plugin_sigiss_mogiguacu BeltaroConsultarNfseRps " + VERSAO);
            return nfsecomum.Rotinas.OperacaoNaoImplementada("ConsultarSituacaoLoteRps");
        }

        /// <summary>
        /// Maps ListaRps[0] of the lot to the service request. Money values are converted to text
        /// with "." replaced by ",". When conversion of the service code fails, it is logged and
        /// the member keeps its default. The rps_* members are set to placeholders that
        /// BeltaroEnviarLoteRps strips from the XML.
        /// </summary>
        private nfse_sigiss_mogiguacu.tcDescricaoRps ConverteEnviarLoteRpsEnvio(nfsetipos.BeltaroEnviarLoteRpsEnvio orig)
        {
            nfse_sigiss_mogiguacu.tcDescricaoRps dest = new nfse_sigiss_mogiguacu.tcDescricaoRps();

            nfsetipos.tcInfDeclaracaoPrestacaoServico DPS = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;
            nfsetipos.tcInfRps rps = DPS.Rps;
            nfsetipos.tcDadosServico Servico = DPS.Servico;

            dest.ccm = DPS.Prestador.InscricaoMunicipal;
            dest.cnpj = DPS.Prestador.CpfCnpj.Item;
            // The password goes into the request; OcultaSenha masks it in every log line.
            dest.senha = orig.Credenciais.Senha;
            // Sent only for Simples Nacional providers (flag 1), with the rate's default ToString.
            if (DPS.OptanteSimplesNacional == 1)
            {
                dest.aliquota_simples = Servico.Valores.Aliquota.ToString();
            }
            // The lot number is sent as the legacy id.
            dest.id_sis_legado = orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote;

            try
            {
                // Dots are removed before parsing, so "14.01" becomes 1401. A null or non-numeric
                // item is logged, and servico keeps its default.
                dest.servico = int.Parse(Servico.ItemListaServico.Replace(".", ""));
            }
            catch
            {
                nfsecomum.Log.WriteLine("ERRO: Serviço não informado!");
            }

            // Retained ISS gives "tt" plus the retained amount; otherwise "tp". A zero ISS then
            // replaces either value with "nt", so "nt" wins whatever IssRetido says.
            if (Servico.IssRetido == 1)
            {
                dest.situacao = "tt";
                // For example, 12.50 becomes "12,50". Under a culture that already uses a comma,
                // the text is unchanged.
                dest.retencao_iss = Servico.Valores.ValorIss.ToString().Replace(".", ",");
            }
            else
                dest.situacao = "tp";

            if (Servico.Valores.ValorIss == 0) dest.situacao = "nt";
            // outro_municipio
            if (Servico.CodigoMunicipio != orig.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio)
            {
                dest.outro_municipio = 1;
                dest.cod_outro_municipio = Servico.CodigoMunicipio;
            }

            if (Servico.Valores != null)
            {
                // valor and base both receive ValorServicos minus deductions and both discounts,
                // read whether or not their Specified flags are set. For example, 1000.00 − 100.00
                // − 20.00 − 30.00 = 850.00, sent as "850,00".
                decimal dValor = Servico.Valores.ValorServicos - Servico.Valores.ValorDeducoes - Servico.Valores.DescontoIncondicionado - Servico.Valores.DescontoCondicionado;
                dest.valor = dValor.ToString().Replace(".", ",");
                dest.@base = dValor.ToString().Replace(".", ",");

                dest.irrf = Servico.Valores.ValorIr.ToString().Replace(".", ",");
                dest.pis = Servico.Valores.ValorPis.ToString().Replace(".", ",");
                dest.cofins = Servico.Valores.ValorCofins.ToString().Replace(".", ",");

                dest.csll = Servico.Valores.ValorCsll.ToString().Replace(".", ",");
                dest.inss = Servico.Valores.ValorInss.ToString().Replace(".", ",");
            }

            dest.descricaoNF = Servico.Discriminacao;
            // Default buyer type when there is no Tomador or no IdentificacaoTomador. The branches
            // below pick 2 for CPF, 3 for a CNPJ in the same or unknown municipality, 4 for a CNPJ
            // at an address in another municipality, and 5 for a foreign CNPJ.
            dest.tomador_tipo = 1;

            if (DPS.Tomador != null)
            {
                if (DPS.Tomador.IdentificacaoTomador != null)
                {
                    if (DPS.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj)
                    {
                        // Type 4 needs a known address whose municipality differs from the
                        // provider's; without an address the buyer counts as local (3).
                        if (DPS.Tomador.Endereco != null && DPS.Tomador.Endereco.CodigoMunicipio != orig.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio)
                            dest.tomador_tipo = 4;
                        else
                            dest.tomador_tipo = 3;
                        dest.tomador_im = DPS.Tomador.IdentificacaoTomador.InscricaoMunicipal;
                        // A municipal registration of "0" is sent empty.
                        if (dest.tomador_im == "0") dest.tomador_im = "";
                    }
                    else
                        dest.tomador_tipo = 2;

                    dest.tomador_cnpj = DPS.Tomador.IdentificacaoTomador.CpfCnpj.Item;

                    if (orig.ComplementoRps != null && orig.ComplementoRps.Length > 0)
                    {
                        // The state registration comes from the first ComplementoRps entry only.
                        dest.tomador_ie = orig.ComplementoRps[0].InscricaoEstadualTomador;
                    }
                }
                dest.tomador_razao = DPS.Tomador.RazaoSocial;
                // The trade name is the company name, since the source has no separate field.
                dest.tomador_fantasia = dest.tomador_razao;
                if (DPS.Tomador.Endereco != null)
                {
                    dest.tomador_endereco = DPS.Tomador.Endereco.Endereco;
                    dest.tomador_numero = DPS.Tomador.Endereco.Numero;
                    dest.tomador_complemento = DPS.Tomador.Endereco.Complemento;
                    dest.tomador_bairro = DPS.Tomador.Endereco.Bairro;
                    dest.tomador_CEP = DPS.Tomador.Endereco.Cep;
                    dest.tomador_cod_cidade = DPS.Tomador.Endereco.CodigoMunicipio.ToString();
                    // A foreign buyer (Uf "EX") has city and document cleared, and the type is
                    // reset to 5 for a CNPJ or 2 otherwise, replacing the value chosen above.
                    if (DPS.Tomador.Endereco.Uf.Equals("EX"))
                    {
                        dest.tomador_cod_cidade = "";
                        dest.tomador_cnpj = "";
                        dest.tomador_tipo = (DPS.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj) ? 5 : 2;
                    }
                }
                if (DPS.Tomador.Contato != null)
                {
                    dest.tomador_email = DPS.Tomador.Contato.Email;
                    dest.tomador_fone = DPS.Tomador.Contato.Telefone;
                }
            }

            // Placeholders that must stay exactly 0 and "0": BeltaroEnviarLoteRps removes these
            // elements from the XML by matching those literal values.
            dest.rps_num = 0;
            dest.rps_serie = "0";
            dest.rps_dia = 0;
            dest.rps_mes = 0;
            dest.rps_ano = 0;

            return dest;
        }

        /// <summary>
        /// Builds the send response. Protocolo and NumeroLote both hold the lot number, and
        /// DataRecebimento is the local clock. When Resultado is 0, consultarLote receives a
        /// ConsultarLoteRpsResposta with Situacao 3 and one message per service error, which the
        /// query methods later return as is.
        /// </summary>
        private nfsetipos.EnviarLoteRpsResposta ConverteEnviarLoteRpsResposta(string NumeroLote, nfse_sigiss_mogiguacu.tcRetornoNota orig, nfse_sigiss_mogiguacu.tcEstruturaDescricaoErros[] erros, out string consultarLote)
        {
            nfsetipos.EnviarLoteRpsResposta dest = new nfsetipos.EnviarLoteRpsResposta();
            consultarLote = "";

            // The Items and ItemsElementName arrays must stay the same length and in matching
            // order, since each name tells the serializer which element its item becomes.
            dest.Items = new object[3];
            dest.ItemsElementName = new nfsetipos.ItemsChoiceType3[3];

            // 2. Protocolo
            dest.ItemsElementName[0] = nfsetipos.ItemsChoiceType3.Protocolo;
            dest.Items[0] = NumeroLote;

            // 0.DataRecebimento
            dest.ItemsElementName[1] = nfsetipos.ItemsChoiceType3.DataRecebimento;
            dest.Items[1] = System.DateTime.Now;

            // 3.NumeroLote
            dest.ItemsElementName[2] = nfsetipos.ItemsChoiceType3.NumeroLote;
            dest.Items[2] = NumeroLote;

            // Only Resultado 0 builds the error document; any other value not equal to 1 leaves
            // consultarLote empty.
            if (orig.Resultado == 0)
            { // Ocorreu algum erro

                consultarLote = "<?xml version=\"1.0\"?><ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                    + "<Situacao>3</Situacao><ListaMensagemRetorno>";
                for (int i = 0; i < erros.Length; i++)
                {
                    nfse_sigiss_mogiguacu.tcEstruturaDescricaoErros Erro = erros[i];
                    // The correction text is DescricaoProcesso when it is present and non-empty,
                    // otherwise the error text again.
                    string correcao = (Erro.DescricaoProcesso != null && !Erro.DescricaoProcesso.Equals("")) ? Erro.DescricaoProcesso : Erro.DescricaoErro;
                    // Each code is "E" plus the service id, so id 12 becomes
                    // "<Codigo>E12</Codigo>". SecurityElement.Escape encodes &, <, >, quotes and
                    // apostrophes so service text cannot break the hand-built XML.
                    consultarLote = consultarLote + "<MensagemRetorno><Codigo>E" + Erro.id + "</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(Erro.DescricaoErro) + "</Mensagem><Correcao>" + System.Security.SecurityElement.Escape(correcao) + "</Correcao></MensagemRetorno>";
                }

                consultarLote = consultarLote + "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }

            return dest;
        }

        #region ConverteCancelarNfseEnvio e ConverteCancelarNfseResposta

        /// <summary>
        /// Maps a cancellation request to the service format. Parse failures for the municipal
        /// registration and the note number are logged, and the members keep their defaults.
        /// </summary>
        public nfse_sigiss_mogiguacu.tcDadosCancelaNota ConverteCancelarNfseEnvio(nfsetipos.BeltaroCancelarNfseEnvio orig)
        {
            nfse_sigiss_mogiguacu.tcDadosCancelaNota dest = new nfse_sigiss_mogiguacu.tcDadosCancelaNota();

            try
            {
                dest.ccm = int.Parse(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal);
            }
            catch
            {
                nfsecomum.Log.WriteLine("ERRO: Inscrição Municipal do Prestador não informado!");
            }
            dest.cnpj = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.senha = orig.Credenciais.Senha;

            string nota = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            // Same rule as BeltaroConsultarNfse: numbers longer than 11 characters lose their
            // first four. For example, "123400000305" becomes "00000305", parsed to 305.
            if (nota.Length > 11) nota = nota.Substring(4);

            try
            {
                // Parsed as int, so a number above int.MaxValue fails here and is only logged.
                dest.nota = int.Parse(nota);
            }
            catch
            {
                nfsecomum.Log.WriteLine("ERRO(tcDadosCancelaNota): Erro na conversão do Número da Nota!");
            }

            // The cancellation code is sent as its decimal text.
            dest.motivo = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento.ToString();

            return dest; // Converteu com sucesso!
        }

        /// <summary>
        /// Turns the cancellation result into a CancelarNfseResposta. Resultado 1 gives a
        /// confirmation that echoes the request and stamps the local time; any other value gives
        /// one message per service error, with no correction text. It also sets gsNumeroNota, which
        /// BeltaroCancelarNfse checks afterwards.
        /// </summary>
        public nfsetipos.CancelarNfseResposta ConverteCancelarNfseResposta(nfsetipos.BeltaroCancelarNfseEnvio envio, nfse_sigiss_mogiguacu.tcRetornoNota orig, nfse_sigiss_mogiguacu.tcEstruturaDescricaoErros[] erros)
        {
            // Cleared first so a failed cancellation never leaves the number from an earlier call.
            this.gsNumeroNota = "";

            nfsetipos.CancelarNfseResposta dest = new nfsetipos.CancelarNfseResposta();

            if (orig.Resultado == 1)
            {
                // Montar o RetCancelamento (XML)
                nfsetipos.RetCancelamento respCancelamento = new nfsetipos.RetCancelamento();
                respCancelamento.NfseCancelamento = new nfsetipos.tcCancelamentoNfse[1];
                respCancelamento.NfseCancelamento[0] = new nfsetipos.tcCancelamentoNfse();
                respCancelamento.NfseCancelamento[0].versao = "2.00";
                nfsetipos.tcConfirmacaoCancelamento confirmacaoCancelamento = new nfsetipos.tcConfirmacaoCancelamento();
                confirmacaoCancelamento.Pedido = new nfsetipos.tcPedidoCancelamento();
                confirmacaoCancelamento.Pedido.InfPedidoCancelamento = new nfsetipos.tcInfPedidoCancelamento();
                nfsetipos.tcInfPedidoCancelamento infPedidoCancelamento = confirmacaoCancelamento.Pedido.InfPedidoCancelamento;

                // NotaBeltaro > respCancelamento
                infPedidoCancelamento.Id = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.Id;
                infPedidoCancelamento.CodigoCancelamento = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento;
                infPedidoCancelamento.CodigoCancelamentoSpecified = true;
                infPedidoCancelamento.IdentificacaoNfse = new nfsetipos.tcIdentificacaoNfse();
                if (envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj != null)
                {
                    infPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new nfsetipos.tcCpfCnpj();
                    // Always marked as Cnpj, whatever kind of document the request carried.
                    infPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
                    infPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
                }
                infPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
                infPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
                infPedidoCancelamento.IdentificacaoNfse.Numero = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
                // The full number as requested, including any prefix that
                // ConverteCancelarNfseEnvio dropped before calling the service.
                this.gsNumeroNota = infPedidoCancelamento.IdentificacaoNfse.Numero;

                confirmacaoCancelamento.DataHora = System.DateTime.Now;
                respCancelamento.NfseCancelamento[0].Confirmacao = confirmacaoCancelamento;
                dest.Item = respCancelamento;
            }
            else
            {
                // Montar o "ListaMensagemRetorno"
                nfsetipos.ListaMensagemRetorno RetornoBeltaro = new nfsetipos.ListaMensagemRetorno();
                // Sized to the error count; an empty erros array yields an empty message list.
                RetornoBeltaro.MensagemRetorno = new nfsetipos.tcMensagemRetorno[erros.Length];

                int index = 0;
                foreach (nfse_sigiss_mogiguacu.tcEstruturaDescricaoErros erro in erros)
                {
                    RetornoBeltaro.MensagemRetorno[index] = new nfsetipos.tcMensagemRetorno();
                    RetornoBeltaro.MensagemRetorno[index].Codigo = "E" + erro.id;
                    RetornoBeltaro.MensagemRetorno[index].Mensagem = erro.DescricaoErro;
                    index = index + 1;
                }

                dest.Item = RetornoBeltaro;
            }

            return dest;
        }

        #endregion
    }
}
