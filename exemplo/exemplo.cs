// Faz o papel do gateway com este plug-in: cria plugins.plugin_sigiss_mogiguacu, o usa como
// nfsecomum.IPluginSolucao, le o pedido Beltaro de um arquivo XML, chama a operacao e mostra a resposta.

namespace exemplo
{
    public static class Programa
    {
        private const string USO = "Uso: mono exemplo.exe <Operacao> <arquivo.xml> <url>\r\n"
            + "Operacoes: EnviarLoteRps, EnviarLoteRpsSincrono, ConsultarLoteRps, ConsultarNfseRps, ConsultarNfse, CancelarNfse";

        public static int Main(string[] args)
        {
            nfsecomum.IPluginSolucao plugin = new plugins.plugin_sigiss_mogiguacu();

            if (args.Length == 0)
            {
                string versao = "";
                string producao = "";
                string homologacao = "";
                plugin.Versao(ref versao);
                plugin.RetornaURLs(ref producao, ref homologacao);
                System.Console.WriteLine("Versao: " + versao);
                System.Console.WriteLine("URL de producao: " + producao);
                System.Console.WriteLine("URL de homologacao: " + homologacao);
                System.Console.WriteLine(USO);
                return 0;
            }
            if (args.Length != 3)
            {
                System.Console.Error.WriteLine(USO);
                return 1;
            }

            string resposta = "";
            string url = args[2];
            switch (args[0])
            {
                case "EnviarLoteRps":
                    // resposta starts empty and holds whatever text the plug-in writes back
                    // through ref. Every call here passes null as the certificate, so the plug-in
                    // gets no client certificate.
                    plugin.BeltaroEnviarLoteRps(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(args[1]), url, null, ref resposta);
                    break;
                case "EnviarLoteRpsSincrono":
                    // The synchronous variant takes two extra arguments, here 3 as tentativas and
                    // 1000 as intervalo. How the plug-in uses them is decided inside the plug-in.
                    plugin.BeltaroEnviarLoteRpsSincrono(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(args[1]), url, null, 3, 1000, ref resposta);
                    break;
                case "ConsultarLoteRps":
                    plugin.BeltaroConsultarLoteRps(Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>(args[1]), url, null, ref resposta);
                    break;
                case "ConsultarNfseRps":
                    plugin.BeltaroConsultarNfseRps(Le<nfsetipos.BeltaroConsultarNfseRpsEnvio>(args[1]), url, null, ref resposta);
                    break;
                case "ConsultarNfse":
                    plugin.BeltaroConsultarNfse(Le<nfsetipos.BeltaroConsultarNfseEnvio>(args[1]), url, null, ref resposta);
                    break;
                case "CancelarNfse":
                    plugin.BeltaroCancelarNfse(Le<nfsetipos.BeltaroCancelarNfseEnvio>(args[1]), url, null, ref resposta);
                    break;
                default:
                    System.Console.Error.WriteLine("Operacao desconhecida: " + args[0] + "\r\n" + USO);
                    return 1;
            }
            // Reached only after a known operation returned without throwing. An exception from
            // the plug-in or from Le is not caught, so it ends the program instead of printing.
            System.Console.WriteLine(resposta);
            return 0;
        }

        /// <summary>
        /// Reads the whole file into T with XmlSerializer. The root element must be named like T
        /// and sit in the ABRASF namespace given by T's XmlRoot, or Deserialize throws
        /// InvalidOperationException. A missing file makes the StreamReader constructor throw
        /// FileNotFoundException. The using block closes the file even when deserialization fails.
        /// </summary>
        private static T Le<T>(string arquivo)
        {
            using (System.IO.StreamReader leitor = new System.IO.StreamReader(arquivo))
            {
                return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(leitor);
            }
        }
    }
}
