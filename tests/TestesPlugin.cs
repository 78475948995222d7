/*
 * Runs each plug-in operation against a SigISS substitute process started by the constructor and
 * checks both the XML reply and the line the substitute prints for each request. xUnit builds a
 * new instance for every test, so each test gets its own temporary working folder, free port and
 * substitute process, and note numbers restart at 1. Tests read example requests with Le,
 * optionally change them, call the plug-in, then consume the substitute's output in order with
 * LinhaDoSigiss and inspect the reply with Texto. Dispose stops the process, restores the current
 * directory and deletes the folder.
 */
using Xunit;

// Cada operacao do plug-in chamada como o gateway (e o exemplo) a chama, por nfsecomum.IPluginSolucao, com os
// pedidos de exemplo/, contra o substituto do SigISS (stubs/sigiss) iniciado numa porta livre de 127.0.0.1,
// numa pasta de trabalho temporaria (o plug-in grava lotes\..., o log e o XML da prefeitura onde roda).
namespace tests
{
    public class TestesPlugin : System.IDisposable
    {
        /// <summary>
        /// Texto looks elements up in this namespace only, so a reply element outside it counts as
        /// missing.
        /// </summary>
        private const string NS = "http://www.abrasf.org.br/nfse.xsd";
        /// <summary>
        /// Static and fixed at load, so it still points at the folder holding sigiss.exe and
        /// exemplo/ after the constructor changes the current directory.
        /// </summary>
        private static readonly string pastaTestes = System.AppDomain.CurrentDomain.BaseDirectory;

        private readonly nfsecomum.IPluginSolucao plugin = new plugins.plugin_sigiss_mogiguacu();
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the directory
        /// before it is switched to pastaTrabalho, and Dispose can put it back.
        /// </summary>
        private readonly string pastaOriginal = System.Environment.CurrentDirectory;
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets its own folder
        /// name.
        /// </summary>
        private readonly string pastaTrabalho = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "plugin_sigiss_" + System.Guid.NewGuid().ToString("N"));
        private readonly System.Diagnostics.Process sigiss;
        private readonly string url;

        public TestesPlugin()
        {
            System.IO.Directory.CreateDirectory(pastaTrabalho);
            // The current directory applies to the whole process, and the plug-in writes its
            // relative paths here.
            System.Environment.CurrentDirectory = pastaTrabalho;

            // Port 0 lets the system choose a free port; the listener is stopped right after so
            // the substitute can bind that port itself.
            System.Net.Sockets.TcpListener livre = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            livre.Start();
            url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)livre.LocalEndpoint).Port + "/";
            livre.Stop();

            // Runs the substitute under mono with the URL followed by the other arguments exactly
            // as written; no WorkingDirectory is set, so it starts in pastaTrabalho.
            System.Diagnostics.ProcessStartInfo inicio = new System.Diagnostics.ProcessStartInfo("mono",
                "\"" + System.IO.Path.Combine(pastaTestes, "sigiss.exe") + "\" " + url + " 12345 11222333000181 segredo");
            inicio.UseShellExecute = false;
            // Needed so LinhaDoSigiss can read the one line the substitute prints per request.
            inicio.RedirectStandardOutput = true;
            sigiss = System.Diagnostics.Process.Start(inicio);
            // The first line is the start banner; waiting for it means the server is listening
            // before any test sends a request.
            Assert.StartsWith("SigISS (substituto) atendendo", LinhaDoSigiss());
        }

        public void Dispose()
        {
            // WaitForExit makes sure the process has really ended before its starting folder is
            // removed.
            sigiss.Kill();
            sigiss.WaitForExit();
            // Restored before the delete so the test process no longer sits inside the folder
            // being removed.
            System.Environment.CurrentDirectory = pastaOriginal;
            // Recursive, so the lotes folder, log and XML files written by the plug-in go with it.
            System.IO.Directory.Delete(pastaTrabalho, true);
        }

        // O substituto mostra uma linha por pedido: a nota emitida ou cancelada, ou a recusa
        private string LinhaDoSigiss()
        {
            // ReadLineAsync plus Wait(20000) gives a 20-second limit where a plain ReadLine could
            // block forever; at end of stream the result is null and the callers' asserts fail.
            // Lines must be read in request order, one per request.
            System.Threading.Tasks.Task<string> linha = sigiss.StandardOutput.ReadLineAsync();
            Assert.True(linha.Wait(20000), "o substituto do SigISS nao respondeu");
            return linha.Result;
        }

        /// <summary>
        /// Deserializes a request from exemplo/ under the test folder; each call returns a fresh
        /// object, so a test may change it freely.
        /// </summary>
        private static T Le<T>(string arquivo)
        {
            using (System.IO.StreamReader leitor = new System.IO.StreamReader(System.IO.Path.Combine(pastaTestes, "exemplo", arquivo)))
            {
                return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(leitor);
            }
        }

        private static string Texto(string resposta, string elemento)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.LoadXml(resposta);
            // Takes the first match in document order, so when a name such as Numero occurs more
            // than once, only the first counts; an empty match list yields null, which the next
            // assert reports with the whole reply.
            System.Xml.XmlNode no = xml.GetElementsByTagName(elemento, NS)[0];
            Assert.True(no != null, "sem <" + elemento + "> na resposta:\n" + resposta);
            return no.InnerText;
        }

        // Envia o lote pelo plug-in e devolve o numero e a autenticidade da nota que o SigISS emitiu
        private string[] EmiteNota(nfsetipos.BeltaroEnviarLoteRpsEnvio envio)
        {
            string resposta = "";
            plugin.BeltaroEnviarLoteRps(envio, url, null, ref resposta);
            // Group 1 is the digits of the note number and group 2 the authenticity word; e.g.
            // "GerarNota: nota 1 emitida, autenticidade X9" gives {"1","X9"}.
            System.Text.RegularExpressions.Match emitida = System.Text.RegularExpressions.Regex.Match(LinhaDoSigiss(), "^GerarNota: nota (\\d+) emitida, autenticidade (\\w+)$");
            Assert.True(emitida.Success, "o SigISS nao emitiu a nota");
            return new string[] { emitida.Groups[1].Value, emitida.Groups[2].Value };
        }

        private static nfsetipos.BeltaroCancelarNfseEnvio CancelamentoDaNota(string numero)
        {
            nfsetipos.BeltaroCancelarNfseEnvio cancelamento = Le<nfsetipos.BeltaroCancelarNfseEnvio>("CancelarNfse.xml");
            // Overwrites the example's number so the request cancels the note this test just
            // issued.
            cancelamento.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = numero;
            return cancelamento;
        }

        [Fact]
        public void Versao_e_URLs()
        {
            string versao = "";
            string producao = "";
            string homologacao = "";
            plugin.Versao(ref versao);
            plugin.RetornaURLs(ref producao, ref homologacao);
            Assert.Equal("5", versao);
            Assert.StartsWith("https://mogiguacu.sigiss.com.br/", producao);
            Assert.StartsWith("https://testemogiguacu.sigiss.com.br", homologacao);
        }

        [Fact]
        public void EnviarLoteRps_devolve_o_protocolo_e_o_SigISS_emite_a_nota()
        {
            string resposta = "";
            // A fresh substitute has issued nothing yet, so this first lot gets protocol 1 and
            // note 1.
            plugin.BeltaroEnviarLoteRps(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml"), url, null, ref resposta);
            Assert.Equal("1", Texto(resposta, "Protocolo"));
            Assert.Matches("^GerarNota: nota 1 emitida", LinhaDoSigiss());
        }

        [Fact]
        public void EnviarLoteRpsSincrono_devolve_situacao_4_com_a_nota()
        {
            nfsetipos.BeltaroEnviarLoteRpsEnvio envio = Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml");
            string resposta = "";
            plugin.BeltaroEnviarLoteRpsSincrono(envio, url, null, 3, 1000, ref resposta);
            Assert.Matches("^GerarNota: nota 1 emitida", LinhaDoSigiss());
            Assert.Equal("4", Texto(resposta, "Situacao"));
            Assert.Equal("1", Texto(resposta, "Numero"));

            // Numero do lote com zeros a esquerda
            envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote = "0002";
            plugin.BeltaroEnviarLoteRpsSincrono(envio, url, null, 3, 1000, ref resposta);
            Assert.Matches("^GerarNota: nota 2 emitida", LinhaDoSigiss());
            Assert.Equal("2", Texto(resposta, "Numero"));
        }

        [Fact]
        public void ConsultarLoteRps_devolve_a_nota_do_lote()
        {
            // Numa cultura cujas datas nao usam "/": o arquivo do lote guarda as datas
            System.Globalization.CultureInfo cultura = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The note is issued inside this culture too, so the lot file is both written and read
            // under it; the finally block restores the culture for later tests on the thread.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                string[] nota = EmiteNota(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml"));
                string resposta = "";
                plugin.BeltaroConsultarLoteRps(Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>("ConsultarLoteRps.xml"), url, null, ref resposta);
                Assert.Equal("4", Texto(resposta, "Situacao"));
                Assert.Equal(nota[0], Texto(resposta, "Numero"));
                Assert.Equal(nota[1], Texto(resposta, "CodigoVerificacao"));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = cultura;
            }
        }

        [Fact]
        public void ConsultarNfseRps_devolve_a_nota_do_rps()
        {
            string[] nota = EmiteNota(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml"));
            string resposta = "";
            plugin.BeltaroConsultarNfseRps(Le<nfsetipos.BeltaroConsultarNfseRpsEnvio>("ConsultarNfseRps.xml"), url, null, ref resposta);
            Assert.Equal(nota[0], Texto(resposta, "Numero"));
            Assert.Equal(nota[1], Texto(resposta, "CodigoVerificacao"));
        }

        [Fact]
        public void ConsultarNfse_devolve_o_InfNfse_com_o_valor_liquido_sem_o_INSS()
        {
            // INSS informado e ISS nao informado
            nfsetipos.BeltaroEnviarLoteRpsEnvio envio = Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml");
            // Keeps a reference to the values actually sent, so the expected net value below is
            // computed from the same numbers.
            nfsetipos.tcValoresDeclaracaoServico valores = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores;
            valores.ValorIss = 0;
            valores.ValorIssSpecified = false;
            // Discriminacao em mais de uma linha
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Discriminacao = "Suporte tecnico\nem informatica";
            string[] nota = EmiteNota(envio);

            nfsetipos.BeltaroConsultarNfseEnvio consulta = Le<nfsetipos.BeltaroConsultarNfseEnvio>("ConsultarNfse.xml");
            consulta.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial = nota[0];
            string resposta = "";
            plugin.BeltaroConsultarNfse(consulta, url, null, ref resposta);

            Assert.Equal(nota[0], Texto(resposta, "Numero"));
            Assert.Equal(nota[1], Texto(resposta, "CodigoVerificacao"));
            Assert.Equal("Suporte tecnico\nem informatica", Texto(resposta, "Discriminacao"));
            // Expected net value subtracts INSS and the unconditional discount but no ISS; e.g.
            // services 1000, INSS 110, discount 0 gives 890. Parsed with the invariant culture
            // because the reply uses "." as decimal point.
            Assert.Equal(valores.ValorServicos - valores.ValorInss - valores.DescontoIncondicionado,
                decimal.Parse(Texto(resposta, "ValorLiquidoNfse"), System.Globalization.CultureInfo.InvariantCulture));
        }

        [Fact]
        public void CancelarNfse_devolve_o_RetCancelamento_da_nota()
        {
            string[] nota = EmiteNota(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml"));
            nfsetipos.BeltaroCancelarNfseEnvio cancelamento = CancelamentoDaNota(nota[0]);
            string resposta = "";
            plugin.BeltaroCancelarNfse(cancelamento, url, null, ref resposta);
            Assert.Equal("CancelarNota: nota " + nota[0] + " cancelada", LinhaDoSigiss());
            Assert.Equal(nota[0], Texto(resposta, "Numero"));
            // Plain text search for the unprefixed tag, since Texto only finds elements in the NS
            // namespace.
            Assert.Contains("<RetCancelamento>", resposta);
        }

        [Fact]
        public void Lote_recusado_responde_situacao_3_e_as_mensagens_do_SigISS()
        {
            nfsetipos.BeltaroEnviarLoteRpsEnvio envio = Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml");
            // An empty service item makes the substitute refuse the note with the message checked
            // on the next line.
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.ItemListaServico = "";
            string resposta = "";
            plugin.BeltaroEnviarLoteRps(envio, url, null, ref resposta);
            Assert.Equal("GerarNota: recusada: Serviço não informado", LinhaDoSigiss());

            plugin.BeltaroConsultarLoteRps(Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>("ConsultarLoteRps.xml"), url, null, ref resposta);
            // The refusal shows up later as situation 3, carrying the substitute's code E2 and its
            // message.
            Assert.Equal("3", Texto(resposta, "Situacao"));
            Assert.Equal("E2", Texto(resposta, "Codigo"));
            Assert.Equal("Serviço não informado", Texto(resposta, "Mensagem"));

            plugin.BeltaroConsultarNfseRps(Le<nfsetipos.BeltaroConsultarNfseRpsEnvio>("ConsultarNfseRps.xml"), url, null, ref resposta);
            // For the RPS query the refusal comes back as a reply with no Situacao element but
            // still with code E2.
            Assert.StartsWith("<?xml version=\"1.0\"?><ConsultarNfseRpsResposta ", resposta);
            Assert.DoesNotContain("<Situacao>", resposta);
            Assert.Equal("E2", Texto(resposta, "Codigo"));
        }

        [Fact]
        public void Segundo_cancelamento_responde_ListaMensagemRetorno()
        {
            string[] nota = EmiteNota(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml"));
            nfsetipos.BeltaroCancelarNfseEnvio cancelamento = CancelamentoDaNota(nota[0]);
            string resposta = "";
            plugin.BeltaroCancelarNfse(cancelamento, url, null, ref resposta);
            // resposta keeps only this second reply; the substitute printed one line per call, so
            // the success line is read before the refusal line.
            plugin.BeltaroCancelarNfse(cancelamento, url, null, ref resposta);
            Assert.Equal("CancelarNota: nota " + nota[0] + " cancelada", LinhaDoSigiss());
            Assert.StartsWith("CancelarNota: recusada:", LinhaDoSigiss());
            Assert.DoesNotContain("<RetCancelamento>", resposta);
            Assert.Equal("E5", Texto(resposta, "Codigo"));
        }
    }
}
